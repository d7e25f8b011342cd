/*
 * Request describing a subscription order with its branch, organization, plan item, tenure and
 * user, plus a nested SubscriptionPaymentDetails. Order id, token, invoice, reference date,
 * business order id and tenure id appear at both levels.
 */
using Unibase.Data.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Requests
{
    public class SubscriptionOrderDetails : BaseRequest
    {
        #region Properties
        public long BranchId { get; set; }
        public long OrganizationId { get; set; }
        public long SubscriptionOrderId { get; set; }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        public string RefDate { get; set; }
        public long BizOrderId { get; set; }
        public int TenureId { get; set; }
        public int TenurePeriod { get; set; }
        public long PlanItemId { get; set; }
        public long SubscriptionsUserId { get; set; }
        /// <summary>
        /// No initializer creates this object, so it is null until a caller assigns it.
        /// </summary>
        public SubscriptionPaymentDetails PaymentDetails { get; set; }
        #endregion
    }
}
