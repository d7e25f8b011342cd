/*
 * Request holding the payment side of a subscription order: order id and token, invoice, reference
 * date, business order id, tenure id and the total amount.
 */
using Unibase.Data.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Requests
{
    public class SubscriptionPaymentDetails : BaseRequest
    {
        #region Properties
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        public string RefDate { get; set; }
        public long BizOrderId { get; set; }
        public int TenureId { get; set; }
        public decimal TotalAmount { get; set; }    
        #endregion
    }
}
