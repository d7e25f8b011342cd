/*
 * Incoming data for creating or changing a contact default. Its fields are the same as the info
 * shape of the same name, minus the joined branch fields and the manual-contact flags.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.PriceLists.Requests
{
    [Serializable]
    public class ContactDefault : BaseRequest
    {
        #region Properties
        public long ContactDefaultId { get; set; }
        public long ContactId { get; set; }
        public long LobId { get; set; }
        public long PaymentTermId { get; set; }
        public long PriceCodeId { get; set; }
        public long OrderApprovalId { get; set; }
        public string PaymentTermPortalId { get; set; }
        public string PriceCodePortalId { get; set; }
        /// <summary>
        /// Unlike the info shape, the payment-term and price-code rule ids are plain long here.
        /// When no rule is given, they read as 0 rather than null.
        /// </summary>
        public long PaymentTermRuleId { get; set; }
        public long PriceCodeRuleId { get; set; }
        public long OrderApprovalRuleId { get; set; }
        public bool ManualPaymentTerm { get; set; }
        public bool ManualPriceCode { get; set; }
        public bool ManualOrderApproval { get; set; }
        /// <summary>
        /// As in the info shape, the Is…Automated flags are long and the Is…Excluded flags are
        /// bool.
        /// </summary>
        public long IsOrderApprovalAutomated { get; set; }
        public bool IsOrderApprovalExcluded { get; set; }
        public long IsPaymentTermAutomated { get; set; }
        public bool IsPaymentTermExcluded { get; set; }
        public long IsPriceCodeAutomated { get; set; }
        public bool IsPriceCodeExcluded { get; set; }
        /// <summary>
        /// Each of these strings can hold several contact or LOB ids.
        /// </summary>
        public string ContactIds { get; set; }
        public string LobIds { get; set; }
        #endregion

        #region Constructors
        #endregion
    }

}
