/*
 * Describes one per-contact default record: the payment term, price code and order-approval
 * settings that apply to a contact. GetQuery builds the read as a select on the contact-default
 * table, left-joined to payment terms, and lists each column explicitly so the result columns line
 * up with the properties here by name. Callers sort by ContactDefaultId unless they supply another
 * sort. __TableName returns a view name that is separate from the table GetQuery reads. The
 * Property enum gives numeric keys that callers can use to refer to fields.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.PriceLists.Infos
{
    [Serializable]
    public class ContactDefault : BaseInfo, IInfo
    {
        #region Properties
        public long ContactDefaultId { get; set; }
        public long ContactId { get; set; }
        public long LobId { get; set; }
        public long PaymentTermId { get; set; }
        public long PriceCodeId { get; set; }
        public long OrderApprovalId { get; set; }
        public string PaymentTermPortalId { get; set; }
        public string PaymentTermBranchId { get; set; }
        public string PaymentTermBranch { get; set; }
        public string PriceCodePortalId { get; set; }
        /// <summary>
        /// These two rule ids are nullable, so a row with no rule reads as null rather than 0.
        /// OrderApprovalRuleId below is a plain long, so a missing approval rule reads as 0.
        /// </summary>
        public long? PaymentTermRuleId { get; set; }
        public long? PriceCodeRuleId { get; set; }
        public long OrderApprovalRuleId { get; set; }
        public bool ManualPaymentTerm { get; set; }
        public bool ManualPriceCode { get; set; }
        public bool ManualOrderApproval { get; set; }
        /// <summary>
        /// The three Is…Automated flags are long, not bool, so they can hold values other than 0
        /// and 1. The matching Is…Excluded flags are bool.
        /// </summary>
        public long IsOrderApprovalAutomated { get; set; }
        public bool IsOrderApprovalExcluded { get; set; }
        public long IsPaymentTermAutomated { get; set; }
        public bool IsPaymentTermExcluded { get; set; }
        public long IsPriceCodeAutomated { get; set; }
        public bool IsPriceCodeExcluded { get; set; }
        /// <summary>
        /// ContactIds and LobIds each hold several ids in a single string. The select list has no
        /// columns for them, so GetQuery never fills them.
        /// </summary>
        public string ContactIds { get; set; }
        public string LobIds { get; set; }
        public long TagGroupId { get; set; }
        public bool IsPriceCodeManualContact { get; set; }
        public bool IsPaymentTermManualContact { get; set; }
        public bool IsOrderApprovalManualContact { get; set; }
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_ContactDefaultinfo";
            }
        }

        /// <summary>
        /// Orders results by ContactDefaultId ascending, so the lowest id comes first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("ContactDefaultId", SortOrder.Ascending));
            return sortList;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the select as the contact-default table left-outer-joined to payment terms on
        /// paymenttermid, using the explicit column list below.
        /// </summary>
        public override Select GetQuery()
        {
            // Each of the three coalesce expressions reads paymenttermportalid under a different
            // alias. For a row where that column is NULL, paymenttermportalid, paymenttermbranchid
            // and paymenttermbranch all come back as an empty string, never null.
            string[] arrColumns = new string[] { "galmeliotransact_paymentterms.paymenttermname", "galmeliotransact_contactdefault.ispricecodeautomated", "galmeliotransact_contactdefault.ispricecodeexcluded", "galmeliotransact_contactdefault.ispaymenttermexcluded", "galmeliotransact_contactdefault.ispaymenttermautomated", "galmeliotransact_contactdefault.isorderapprovalexcluded", "galmeliotransact_contactdefault.isorderapprovalautomated", "galmeliotransact_contactdefault.orderapprovalid", "galmeliotransact_contactdefault.manualorderapproval", "galmeliotransact_contactdefault.manualpricecode", "galmeliotransact_contactdefault.manualpaymentterm", "galmeliotransact_contactdefault.orderapprovalruleid", "galmeliotransact_contactdefault.pricecoderuleid", "galmeliotransact_contactdefault.paymenttermruleid", "galmeliotransact_contactdefault.pricecodeportalid", "coalesce(galmeliotransact_contactdefault.paymenttermportalid, '') as paymenttermportalid", "coalesce(galmeliotransact_contactdefault.paymenttermportalid, '') as paymenttermbranchid", "coalesce(galmeliotransact_contactdefault.paymenttermportalid, '') as paymenttermbranch", "galmeliotransact_contactdefault.pricecodeid", "galmeliotransact_contactdefault.paymenttermid", "galmeliotransact_contactdefault.lobid", "galmeliotransact_contactdefault.contactid", "galmeliotransact_contactdefault.contactdefaultid", "galmeliotransact_contactdefault.tenantid", "galmeliotransact_contactdefault.versionguid", "galmeliotransact_contactdefault.statusid", "galmeliotransact_contactdefault.createddate", "galmeliotransact_contactdefault.createdby", "galmeliotransact_contactdefault.lastupdateddate", "galmeliotransact_contactdefault.lastupdatedby", "galmeliotransact_contactdefault.latid", "galmeliotransact_contactdefault.lngid", "galmeliotransact_contactdefault.ownerid", "galmeliotransact_contactdefault.remoteid", "galmeliotransact_contactdefault.sourceid", "galmeliotransact_contactdefault.ipaddress", "galmeliotransact_contactdefault.deviceid", "galmeliotransact_contactdefault.installedappid", "galmeliotransact_contactdefault.ispricecodemanualcontact", "galmeliotransact_contactdefault.ispaymenttermmanualcontact", "galmeliotransact_contactdefault.isorderapprovalmanualcontact" };

            // A left outer join keeps every contact-default row. When paymenttermid matches no
            // payment term, the row is still returned and paymenttermname is null.
            return (new Select("galmeliotransact_contactdefault").Columns(arrColumns)
                 .LeftOuterJoin("galmeliotransact_paymentterms", Exp.EqColumns("galmeliotransact_contactdefault.paymenttermid", "galmeliotransact_paymentterms.paymenttermid")));
        }

        /// <summary>
        /// Keys 0 to 17 are set explicitly. Under C# rules BranchIds takes 18 and IsDeleted takes
        /// 19, one more than the value before each. Inserting a member before them shifts both
        /// numbers.
        /// </summary>
        public enum Property
        {
            ContactDefaultId = 0,
            IsPaymentTermExcluded = 1,
            PriceCodeRuleId = 2,
            IsPriceCodeExcluded = 3,
            PaymentTermStatus =4,
            LobId = 5,
            ContactId=6,
            OrderApprovalRuleId=7,
            PaymentTermRuleId=8,         
            IsOrderApprovalExcluded=9,
            PaymentTermPortalId=10,
            PaymentTermBranchId = 11,
            PaymentTermBranch =12,
            PriceCodeId =13, Lock = 14, IsProspect = 15, LastUpdatedDate = 16, IsPrimary = 17, BranchIds, IsDeleted



        }
        #endregion
    }

}
