/*
 * Holds one subscription payment record as a request object, pairing subscription, order and
 * invoice identifiers with the gateway's payment result and the payer's card or UPI details. It
 * derives from BaseRequest, so it can be passed wherever the platform expects a request. Every
 * member is a plain auto-property with no validation, so unset values keep their type defaults.
 */
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Requests
{
    public class SubcribtionsPaymentData : BaseRequest
    {
        public long SubscriptionPaymentId { get; set; }

        public string OrderId { get; set; }

        public string OrderToken { get; set; }

        public long InvoiceId { get; set; }

        public string RefDate { get; set; }

        public long BizOrderId { get; set; }

        public int TenureId { get; set; }

        public long SubscriptionOrderId { get; set; }

        /// <summary>
        /// Decimal keeps currency amounts free of binary floating-point rounding.
        /// </summary>
        public decimal TotalAmount { get; set; }

        public string BankReference { get; set; }

        public string CFPaymentId { get; set; }

        public string Entity { get; set; }

        public bool IsCaptured { get; set; }

        public System.DateTime PaymentCompletiontime { get; set; }

        public string PaymentCurrency { get; set; }

        public string PaymentGroup { get; set; }

        public string PaymentMessage { get; set; }

        public string PaymentMethod { get; set; }

        public string Channel { get; set; }

        public string CardNumber { get; set; }

        public string CardNetwork { get; set; }

        public string CardType { get; set; }

        public string CardCountry { get; set; }

        public string CardbankName { get; set; }

        public string PaymentStatus { get; set; }

        /// <summary>
        /// Kept as a string alongside the DateTime PaymentCompletiontime; nothing here parses or
        /// reconciles the two.
        /// </summary>
        public string PaymentTime { get; set; }

        public string UpiId { get; set; }

        public string Phone { get; set; }
        public System.DateTime DueDate { get; set; }

    }
}
