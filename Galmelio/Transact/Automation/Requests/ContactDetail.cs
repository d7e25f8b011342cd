/*
 * Holds the input fields for a contact detail, mirroring most of the info class of the same name
 * but deriving from BaseRequest.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Automation.Requests
{
    /// <detail>
    /// <general name="ContactDetail" prefix="Contactdetail" icon="transact/contactdetail.png" />
    /// </detail>
    public class ContactDetail : BaseRequest
    {

        public long ContactDetailId { get; set; }
        public long ContactId { get; set; }
        /// <summary>
        /// CreditLimit and CreditRuleId are nullable here, whereas the info class reads them as
        /// non-nullable values that the SQL defaults to 0.
        /// </summary>
        public decimal? CreditLimit { get; set; }
        public bool OverrideLimit { get; set; }
        public long PaymentTermId { get; set; }
        public long TaxTypeId { get; set; }
        public long LedgerId { get; set; }
        public string TinNo { get; set; }
        public DateTime? TinDate { get; set; }
        public DateTime? ITDate { get; set; }
        public string ITNo { get; set; }
        public string CSTNo { get; set; }
        public DateTime? CSTDate { get; set; }
        public long? CreditRuleId { get; set; }
        public string GstNo { get; set; }
        public string PanNo { get; set; }
        /// <summary>
        /// ContactIds is a string held beside the numeric ContactId; nothing in this class parses
        /// it.
        /// </summary>
        public string ContactIds { get; set; }
        public int IsAutomated { get; set; }
        public bool IsExcluded { get; set; }
        public long IsOverrideCreditLimit { get; set; }
        public long Average { get; set; }
        
    }
}
