/*
 * Builds the SQL for a per-line invoice detail listing and maps each row onto the properties
 * below. GetQuery right-joins invoices to an aliased journal through RefInvoiceId. It then
 * inner-joins the bill-from and bill-to addresses down through city, district and state, plus the
 * journal entries, their tax groups, the journal items, the invoice's own journal, the
 * organization and the tax classification. The remaining lookups are left-joined. There is no
 * WHERE, GROUP BY or HAVING, so invoices of every tax classification appear, each once per joined
 * journal item.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class GSTInvoiceDetails : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceId,
            InvoiceTypeId,
            FromGSTNo,
            InvoiceDate,
            InvoiceNo,
            TaxClassificationId,
            Rate
        }

        /// <summary>
        /// Filled from the invoice journal's JournalDate, which is selected under the lowercase
        /// alias invoicedate.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        public string ApplicableofTaxRate { get; set; }
        /// <summary>
        /// The organization contact's name. When that is null, the order contact's name followed by
        /// (walk-In) is used instead.
        /// </summary>
        public string ReceiverName { get; set; }
        public string FromStateName { get; set; }
        /// <summary>
        /// Holds the bill-to state code, a hyphen and the name, so 27 and S give 27-S. The state
        /// chain is inner-joined here, so an invoice whose bill-to address has no city, district or
        /// state match is dropped instead of being given null.
        /// </summary>
        public string PlaceOfSupply { get; set; }
        /// <summary>
        /// The rate of the tax group on this row's journal entry. An invoice whose entries use
        /// different tax groups therefore appears in rows with different rates.
        /// </summary>
        public decimal Rate { get; set; }
        public int InvoiceTypeId { get; set; }
        public string InvoiceNo { get; set; }
        public string InvoiceTypeName { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal TaxAmount { get; set; }
        public string GSTIN { get; set; }
        public string FromGSTNo { get; set; }
        public string ReverseCharge { get; set; }
        public string CessAmount { get; set; }
        /// <summary>
        /// AssessableAmount plus TaxAmount cast to numeric(18,2), so 500.00 and 90.00 give 590.00.
        /// The sum is null if either part is null.
        /// </summary>
        public decimal InvoiceValue { get; set; }
        public long Branchid { get; set; }
        public long InvoiceId { get; set; }
        /// <summary>
        /// The same sum as InvoiceValue, left uncast and coalesced, so a null part yields 0.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public string BillFromAddressname { get; set; }
        /// <summary>
        /// Holds the bare state codes, selected separately from the code-and-name strings in
        /// FromStateName and PlaceOfSupply.
        /// </summary>
        public string FromStateCode { get; set; }
        public string ToStateCode { get; set; }
        public decimal IGST { get; set; }

        public string __TableName { get { return ""; } }

        public SortList GetDefaultSort() { return new SortList(); }

        /// <summary>
        /// Chains the columns and all the joins on one Select builder and returns it without any
        /// filter or grouping.
        /// </summary>
        public override Select GetQuery()
        {
            // Along with the invoice-level amounts, this list returns city names, address names
            // and zip codes for both the bill-from and bill-to addresses. Aliases such as
            // tocityname and tozipcode have no property of the same name in this class.
            string[] InvoiceColumns = new string[]
            {
                "galmeliotransact_Journals.JournalDate as invoicedate",
                "galmeliotransact_TaxGroups_1.Rate",
                "'' as ApplicableofTaxRate",
                "coalesce(organization.contactname, orgcontact.contactname ||'(walk-In)' ) as ReceiverName",
                "fromstate.StateCode ||'-'|| fromstate.StateName AS FromStateName",
                "tostate.StateCode ||'-'|| tostate.StateName as PlaceOfSupply",
                "galmeliotransact_Invoices.InvoiceTypeId",
                "galmeliotransact_Journals.JournalNo AS InvoiceNo",
                "galmeliotransact_InvoiceTypes.InvoiceTypeName",
                "CAST(galmeliotransact_Invoices.AssessableAmount as numeric(18,2)) TaxableValue",
                "CAST(galmeliotransact_Invoices.taxamount as numeric(18,2)) as TaxAmount",
                "BillToGst.GSTinNo as GSTIN",
                "FromGSt.GSTinNo as FromGSTNo",
                "'N' AS ReverseCharge",
                "'' as CessAmount",
                "CAST((galmeliotransact_Invoices.AssessableAmount + galmeliotransact_Invoices.TaxAmount) as numeric(18,2)) as InvoiceValue",
                "galmeliotransact_Invoices.InvoiceId",
                "galmeliotransact_journals.TaxClassificationId",
                "galmeliotransact_Journals.JournalDate as invoicefromdate",
                "galmeliotransact_Journals.JournalDate as invoicetodate",
                "coalesce(galmeliotransact_Invoices.AssessableAmount + galmeliotransact_Invoices.TaxAmount, 0) AS TotalAmount",
                "fromcity.cityname as fromcityname",
                "tocity.cityname as tocityname",
                "tostate.statecode as tostatecode",
                "fromstate.statecode as fromstatecode",
                "BillFrom.addressname as billfromaddressname",
                "Billto.addressname as billtoaddressname",
                "Billto.zipcode as tozipcode",
                "Billfrom.zipcode as fromzipcode"
            };

            // Every row repeats the invoice-level columns once per journal item reached through
            // the entry and item joins. The inner joins on the city, district and state chains
            // drop any invoice whose address cannot be resolved all the way to a state.
            return new Select("galmeliotransact_Journals AS galmeliotransact_Journals_1")
                .Columns(InvoiceColumns)
                .RightOuterJoin("galmeliotransact_Invoices", Exp.EqColumns("galmeliotransact_Journals_1.JournalId", "galmeliotransact_Invoices.RefInvoiceId"))
                .InnerJoin("galmeliocrm_contactaddress AS BillFrom", Exp.EqColumns("galmeliotransact_Invoices.BillFromAddressId", "BillFrom.ContactAddressId"))
                .InnerJoin("galmeliocrm_cities as fromcity", Exp.EqColumns("fromcity.cityid", "BillFrom.cityid"))
                .InnerJoin("galmeliocrm_districts as fromdistrict", Exp.EqColumns("fromdistrict.districtid", "fromcity.districtid"))
                .InnerJoin("galmeliocrm_states as fromstate", Exp.EqColumns("fromstate.stateid", "fromdistrict.stateid"))
                .InnerJoin("galmeliocrm_contactaddress AS BillTo", Exp.EqColumns("galmeliotransact_Invoices.BillToAddressId", "BillTo.ContactAddressId"))
                .InnerJoin("galmeliocrm_cities as tocity", Exp.EqColumns("tocity.cityid", "BillTo.cityid"))
                .InnerJoin("galmeliocrm_districts as todistrict", Exp.EqColumns("todistrict.districtid", "tocity.districtid"))
                .InnerJoin("galmeliocrm_states as tostate", Exp.EqColumns("tostate.stateid", "todistrict.stateid"))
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
                .LeftOuterJoin("galmeliotransact_InvoiceTypes", Exp.EqColumns("galmeliotransact_Invoices.InvoiceTypeId", "galmeliotransact_InvoiceTypes.InvoiceTypeId"));
        }
    }
}
