/*
 * Builds the SQL for invoice rows whose own journal has TaxClassificationId 1, and maps each
 * result row onto the properties below. GetQuery starts from an aliased journals table and
 * right-joins invoices, so no invoice is lost at that first join. It then inner-joins the
 * addresses, journal entries, tax groups, journal items, the invoice's own journal, the
 * organization contact and the tax classifications, and left-joins the state, GSTIN, order and
 * invoice-type lookups. The entry and item joins repeat each invoice many times, so the query
 * groups rows and then filters the groups with a HAVING on the journal number.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class B2BInvoices : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceId,
            InvoiceTypeId,
            FromGSTNo,
            InvoiceDate,
            InvoiceNo,
            TaxClassificationId,
            Rate,
            POS,
            TaxableValue,
        }

        /// <summary>
        /// Filled from the JournalDate of the invoice's own journal. The query also returns that
        /// same date as invoicefromdate and invoicetodate.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        public string ApplicableofTaxRate { get; set; }
        /// <summary>
        /// Comes from the organization contact's name. When that name is null, the order contact's
        /// name is used with the suffix (walk-In), so a contact named X gives X(walk-In).
        /// </summary>
        public string ReceiverName { get; set; }
        public string FromStateName { get; set; }
        /// <summary>
        /// Holds the bill-to state code, a hyphen and the state name, so code 27 and name S give
        /// 27-S. The state chain is left-joined and || yields null on a null operand, so an address
        /// with no resolvable state gives null.
        /// </summary>
        public string POS { get; set; } //Place of Supply
        public decimal Rate { get; set; }
        public int InvoiceTypeId { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// The query fills this with the constant 'R'. The invoice-type table's own name leaves the
        /// query under the alias Type.
        /// </summary>
        public string InvoiceTypeName { get; set; }
        /// <summary>
        /// AssessableAmount cast to numeric(18,2), so the value carries two decimal places.
        /// </summary>
        public decimal TaxableValue { get; set; }
        public decimal TaxAmount { get; set; }
        public string GSTIN { get; set; }
        public string FromGSTNo { get; set; }
        /// <summary>
        /// The query sets this to the constant 'N' for every row.
        /// </summary>
        public string ReverseCharge { get; set; }
        public string CessAmount { get; set; }
        /// <summary>
        /// AssessableAmount plus TaxAmount cast to numeric(18,2), so 1000.00 and 180.00 give
        /// 1180.00. If either part is null the sum is null.
        /// </summary>
        public decimal InvoiceValue { get; set; }
        public long Branchid { get; set; }
        public long InvoiceId { get; set; }
        /// <summary>
        /// The same sum as InvoiceValue, but uncast and wrapped in coalesce, so a null
        /// AssessableAmount or TaxAmount yields 0 instead of null.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public int TaxClassificationId { get; set; }
        public string GSTR1Type { get; set; }
        public string Flag { get; set; }

        public string __TableName { get { return ""; } }

        public SortList GetDefaultSort() { return new SortList(); }

        /// <summary>
        /// Adds the columns, joins, WHERE, GROUP BY and HAVING in that order to one Select builder
        /// and returns the builder.
        /// </summary>
        public override Select GetQuery()
        {
            // Each entry is raw SQL, and its alias must match a property name for the value to
            // land there. The unaliased galmeliotransact_Journals prefix here means the invoice's
            // own journal, which is joined later, not the galmeliotransact_Journals_1 alias.
            string[] InvoiceColumns = new string[]
            {
                "galmeliotransact_journals.journaldate as invoicefromdate",
                "galmeliotransact_journals.journaldate as invoicetodate",
                "galmeliotransact_Journals.JournalDate as InvoiceDate",
                "'' as ApplicableofTaxRate",
                "coalesce(organization.contactname, orgcontact.contactname ||'(walk-In)' ) as ReceiverName",
                "fromstate.StateCode ||'-'|| fromstate.StateName AS FromStateName",
                "tostate.StateCode ||'-'|| tostate.StateName as POS", // Place of Supply
                 "galmeliotransact_Invoices.InvoiceTypeId",
                "galmeliotransact_Journals.JournalNo AS InvoiceNo",
                "galmeliotransact_InvoiceTypes.InvoiceTypeName as Type",
                "CAST(galmeliotransact_Invoices.AssessableAmount as numeric(18,2)) as TaxableValue",
                 "CAST( galmeliotransact_Invoices.taxamount as numeric(18,2)) as TaxAmount",
                "BillToGst.GSTinNo as GSTIN",
                "FromGSt.GSTinNo as FromGSTNo",
                "'N' AS ReverseCharge",
                "'' as CessAmount",
                "'R' AS InvoiceTypeName",
                "CAST((galmeliotransact_Invoices.AssessableAmount + galmeliotransact_Invoices.TaxAmount) as numeric(18,2)) as InvoiceValue",
                "galmeliotransact_Invoices.InvoiceId",
                "galmeliotransact_journals.TaxClassificationId",
                "coalesce(galmeliotransact_Invoices.AssessableAmount + galmeliotransact_Invoices.TaxAmount, 0) AS TotalAmount"
            };
            // Filters rows before grouping, keeping only journals whose TaxClassificationId equals
            // 1. The literal is passed as the second operand of EqColumns.
            Exp FilterExp = Exp.EqColumns("galmeliotransact_journals.TaxClassificationId", "1");
            // The HAVING compares the NOT LIKE expression with TRUE, so a group whose
            // JournalNo starts with '#' is removed from the result.
            Exp Condition = Exp.EqColumns("NOT (galmeliotransact_Journals.JournalNo LIKE N'#%')", "TRUE");
            // Grouping on invoiceid together with the other non-aggregate source columns folds the
            // rows repeated by the entry and item joins back into one per distinct combination. A
            // new non-aggregate column in InvoiceColumns generally needs its source column added
            // here too.
            string[] GroupByColumns = new string[]
                {
                "galmeliotransact_journals.journaldate",
                "organization.contactname",
                "orgcontact.contactname",
                "fromstate.statecode",
                "fromstate.statename",
                "tostate.statecode",
                "tostate.statename",
                "galmeliotransact_invoices.invoicetypeid",
                "galmeliotransact_journals.journalno",
                "galmeliotransact_invoicetypes.invoicetypename",
                "billtogst.gstinno",
                "fromgst.gstinno",
                "galmeliotransact_journals.TaxClassificationId",
                "galmeliotransact_Invoices.invoiceid"
                };
            // The aliased journal appears only in the right outer join through RefInvoiceId, and
            // none of its columns are selected. The right outer join keeps every invoice,
            // including those that no journal references.
            return new Select("galmeliotransact_Journals AS galmeliotransact_Journals_1")
                .Columns(InvoiceColumns)
                .RightOuterJoin("galmeliotransact_Invoices", Exp.EqColumns("galmeliotransact_Journals_1.JournalId", "galmeliotransact_Invoices.RefInvoiceId"))
                .InnerJoin("galmeliocrm_contactaddress AS BillFrom", Exp.EqColumns("galmeliotransact_Invoices.BillFromAddressId", "BillFrom.ContactAddressId"))
                .LeftOuterJoin("galmeliocrm_cities as fromcity", Exp.EqColumns("fromcity.cityid", "BillFrom.cityid"))
                .LeftOuterJoin("galmeliocrm_districts as fromdistrict", Exp.EqColumns("fromdistrict.districtid", "fromcity.districtid"))
                .LeftOuterJoin("galmeliocrm_states as fromstate", Exp.EqColumns("fromstate.stateid", "fromdistrict.stateid"))
                .InnerJoin("galmeliocrm_contactaddress AS BillTo", Exp.EqColumns("galmeliotransact_Invoices.BillToAddressId", "BillTo.ContactAddressId"))
                .LeftOuterJoin("galmeliocrm_cities as tocity", Exp.EqColumns("tocity.cityid", "BillTo.cityid"))
                .LeftOuterJoin("galmeliocrm_districts as todistrict", Exp.EqColumns("todistrict.districtid", "tocity.districtid"))
                .LeftOuterJoin("galmeliocrm_states as tostate", Exp.EqColumns("tostate.stateid", "todistrict.stateid"))
                .InnerJoin("galmeliotransact_JournalEntries", Exp.EqColumns("galmeliotransact_Invoices.InvoiceId", "galmeliotransact_JournalEntries.JournalId"))
                .InnerJoin("galmeliotransact_TaxGroups AS galmeliotransact_TaxGroups_1", Exp.EqColumns("galmeliotransact_JournalEntries.TaxGroupId", "galmeliotransact_TaxGroups_1.TaxGroupId"))
                .InnerJoin("galmeliotransact_JournalItems", Exp.EqColumns("galmeliotransact_JournalEntries.JournalEntryId", "galmeliotransact_JournalItems.JournalEntryId"))
                .InnerJoin("galmeliotransact_Journals", Exp.EqColumns("galmeliotransact_Invoices.InvoiceId", "galmeliotransact_Journals.journalid"))
                .InnerJoin("galmeliocrm_contacts as organization", Exp.EqColumns("galmeliotransact_Invoices.organizationid", "organization.contactid"))
                .LeftOuterJoin("galmeliocrm_contacts as orgcontact", Exp.EqColumns("galmeliotransact_Invoices.orgcontactid", "orgcontact.contactid"))
                .InnerJoin("galmeliotransact_TaxClassifications", Exp.EqColumns("galmeliotransact_Journals.TaxClassificationId", "galmeliotransact_TaxClassifications.TaxClassificationId"))
                .LeftOuterJoin("galmeliotransact_Orders ", Exp.EqColumns("galmeliotransact_Invoices.OrderId", "galmeliotransact_Orders.OrderId"))
                .LeftOuterJoin("galmeliocrm_States", Exp.EqColumns("BillTo.StateId", "galmeliocrm_States.StateId"))
                .LeftOuterJoin("galmeliocrm_gstinDetails AS BillToGst", Exp.EqColumns("BillTo.gstindetailid", "BillToGst.gstindetailid"))
                .LeftOuterJoin("galmeliocrm_gstinDetails AS FromGSt", Exp.EqColumns("BillFrom.gstindetailid", "FromGSt.gstindetailid"))
                .LeftOuterJoin("galmeliotransact_InvoiceTypes", Exp.EqColumns("galmeliotransact_Invoices.InvoiceTypeId", "galmeliotransact_InvoiceTypes.InvoiceTypeId"))
                .Where(FilterExp).GroupBy(GroupByColumns).Having(Condition);
        }
    }
}
