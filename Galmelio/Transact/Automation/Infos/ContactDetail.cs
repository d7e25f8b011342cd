/*
 * Describes a contact's transaction settings record and how to read it. GetQuery selects from
 * galmeliotransact_contactdetails, inner-joins galmeliocrm_contacts for name, cin and tenant, and
 * left-joins galmeliotransact_creditrules for the rule name. __TableName points at a view rather
 * than at those base tables, and GetDefaultSort orders by ContactId. GetContactColumns builds on
 * the inherited default user columns by adding a contactid entry. A null credit limit or credit
 * rule is replaced by zero in the SQL before it reaches the properties.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Automation.Infos
{
    /// <detail>
    /// <general name="Contact Detail" prefix="Contact Detail" icon="transact/contactdetail.png" />
    /// </detail>
    public class ContactDetail : BaseInfo, IInfo
    {
        /// <summary>
        /// Members take implicit values 0, 1, 2 and so on in declaration order, so inserting a
        /// member before others shifts the number of every later one.
        /// </summary>
        public enum Property
        {
            ContactDetailId,
            ContactId,
            CreditLimit,
            OverrideLimit,
            PaymentTermId,
            TaxTypeId,
            AccountId,
            TinNo,
            TinDate,
            ITDate,
            ITNo,
            CSTNo,
            CSTDate,
            Creditruleid,
            RuleName,
            ContactName,
            IsExcluded,
            IsOverrideCreditLimit,
            IsAutomated,
            sapcin,
            PanNo, CreditRuleId, IsDeleted,
            LastUpdatedDate // the column InvoiceManager sorts contact details on
        }

        [IgnoreProperty]
        public long ContactId { get; set; }

        [IgnoreProperty]
        public long ContactDetailId { get; set; }

        [IgnoreProperty]
        public string ContactName { get; set; }

        [IgnoreProperty]
        public long SpocId { get; set; }

        [IgnoreProperty]
        public string SpocName { get; set; }

        [IgnoreProperty]
        public decimal CreditLimit { get; set; }

        [IgnoreProperty]
        public long PaymentTermId { get; set; }

        [IgnoreProperty]
        public long TaxTypeId { get; set; }

        [IgnoreProperty]
        public long LedgerId { get; set; }

        [IgnoreProperty]
        public string AccountName { get; set; }

        [IgnoreProperty]
        public string TinNo { get; set; }

        [IgnoreProperty]
        public DateTime? TinDate { get; set; }

        [IgnoreProperty]
        public DateTime? ITDate { get; set; }

        [IgnoreProperty]
        public string ITNo { get; set; }

        [IgnoreProperty]
        public string CSTNo { get; set; }

        [IgnoreProperty]
        public string GSTNo { get; set; }

        [IgnoreProperty]
        public DateTime? CSTDate { get; set; }

        [IgnoreProperty]
        public long CreditRuleId { get; set; }

        [IgnoreProperty]
        public string PanNo { get; set; }
        [IgnoreProperty]
        public string PaymentTermName { get; set; }

        [IgnoreProperty]
        public long IsOverrideCreditLimit { get; set; }

        [IgnoreProperty]
        public string AliasName { get; set; }

        [IgnoreProperty]
        public long BizContactId { get; set; }

        [IgnoreProperty]
        public int IsAutomated { get; set; }

        [IgnoreProperty]
        public bool IsExcluded { get; set; }

        [IgnoreProperty]
        public bool IsCreditLimitManualContact { get; set; }

        [IgnoreProperty]
        public long sapcin { get; set; }

        /// <summary>
        /// Returns a fixed view name, distinct from galmeliotransact_contactdetails, which is the
        /// table GetQuery selects from.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_ContactDetailInfo"; //dont change
            }
        }

        /// <summary>
        /// Takes the list from the inherited GetDefautUserColumns, appends a contactid column
        /// flagged IsEmployee = false, and returns that same list, so callers get the defaults plus
        /// one contact column at the end.
        /// </summary>
        public System.Collections.Generic.List<UserColumn> GetContactColumns()
        {
            var user = GetDefautUserColumns();
            user.Add(new UserColumn()
            {
                ColumnName = "contactid",
                IsEmployee = false
            });
            return user;
        }
        /// <summary>
        /// Sorts on ContactId alone and passes no order argument, unlike BreakupTenures, which
        /// passes SortOrder.Desc explicitly.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("ContactId"));
            return sorts;
        }

        public override Select GetQuery()
        {
            // creditlimit and creditruleid are wrapped in COALESCE so a row with no stored value
            // reads as 0 instead of null, which suits the non-nullable CreditLimit decimal and
            // CreditRuleId long; for example, a detail with a null creditruleid comes back with
            // creditruleid 0. The rule name is aliased creditrulename, and contactname, cin and
            // tenantid come from the joined contacts table.
            string[] columns = {
                "galmeliotransact_contactdetails.contactdetailid",
                "galmeliotransact_contactdetails.contactid",
                "COALESCE(galmeliotransact_contactdetails.creditlimit, '0'::numeric) AS creditlimit",
                "galmeliotransact_contactdetails.paymenttermid",
                "galmeliotransact_contactdetails.taxtypeid",
                "galmeliotransact_contactdetails.ledgerid",
                "galmeliotransact_contactdetails.tinno",
                "galmeliotransact_contactdetails.tindate",
                "galmeliotransact_contactdetails.itdate",
                "galmeliotransact_contactdetails.itno",
                "galmeliotransact_contactdetails.cstno",
                "galmeliotransact_contactdetails.cstdate",
                "COALESCE(galmeliotransact_contactdetails.creditruleid, 0::bigint) AS creditruleid",
                "galmeliotransact_creditrules.rulename AS creditrulename",
                "galmeliocrm_contacts.contactname",
                "galmeliocrm_contacts.cin",
                "galmeliocrm_contacts.tenantid",
                "galmeliotransact_contactdetails.createddate",
                "galmeliotransact_contactdetails.createdby",
                "galmeliotransact_contactdetails.lastupdateddate",
                "galmeliotransact_contactdetails.lastupdatedby",
                "galmeliotransact_contactdetails.isautomated",
                "galmeliotransact_contactdetails.isexcluded",
                "galmeliotransact_contactdetails.isoverridecreditlimit",
                "galmeliotransact_contactdetails.statusid",
                "galmeliotransact_contactdetails.panno",
                "galmeliotransact_contactdetails.iscreditlimitmanualcontact"
           
            };
            // The inner join keeps only details whose contactid matches a contact row, so a detail
            // with no matching contact is dropped; the left outer join keeps details with no
            // matching credit rule, and for those creditrulename is null.
            var query = new Select(@"galmeliotransact_contactdetails").Columns(columns)
                .InnerJoin("galmeliocrm_contacts", Unibase.Data.Expressions.Exp.EqColumns("galmeliotransact_contactdetails.contactid", "galmeliocrm_contacts.contactid"))
                    .LeftOuterJoin("galmeliotransact_creditrules", Unibase.Data.Expressions.Exp.EqColumns("galmeliotransact_contactdetails.creditruleid", "galmeliotransact_creditrules.creditruleid"));
            return query;
        }
    }
}
