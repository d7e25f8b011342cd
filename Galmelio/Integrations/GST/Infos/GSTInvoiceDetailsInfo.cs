/*
 * Builds the invoice listing for a GST return. A single Select starts from journals, right-joins
 * invoices, and then pulls in bill-from and bill-to addresses with their city, district and state,
 * journal entries and items, tax groups, the organization and walk-in contacts, and GSTIN details.
 * The query filters on tax classification, groups by party, state, invoice and rate columns, and
 * then removes journal numbers that start with '#'. Some output columns are fixed literals or
 * built by concatenation rather than read from a table, and the properties receive values through
 * the column names and aliases.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    /// <summary>
    /// One row per sales invoice and tax rate for the monthly return, with parties, states, rate
    /// and rounded amounts.
    /// </summary>
    public class GSTInvoiceDetailsInfo : BaseInfo, IInfo
    {
        #region Enum

        /// <summary>
        /// Member names refer to columns in GetQuery: Rate is the tax group rate and
        /// TaxClassificationId is the journal's classification.
        /// </summary>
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
        #endregion Enum 

        /// <summary>
        /// Journal date, selected under the alias invoicedate. The same date is also selected as
        /// invoicefromdate and invoicetodate.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        /// <summary>
        /// The query selects an empty string literal here for every row.
        /// </summary>
        public string ApplicableofTaxRate { get; set; }
        /// <summary>
        /// Organization name if it is non-null, otherwise the walk-in contact's name with
        /// "(walk-In)" appended, e.g. "A" becomes "A(walk-In)". It is null when both names are null
        /// or when no walk-in contact row matches.
        /// </summary>
        public string ReceiverName { get; set; }
        /// <summary>
        /// Built as state code, '-', state name, e.g. code "AA" and name "Alpha" give "AA-Alpha".
        /// The state is reached through left joins, and || with a null operand yields null in
        /// standard SQL, so a missing city, district or state makes this null.
        /// </summary>
        public string FromStateName { get; set; }
        /// <summary>
        /// Same format as FromStateName, but taken from the bill-to address chain.
        /// </summary>
        public string PlaceOfSupply { get; set; }
        /// <summary>
        /// The tax group rate. It is a grouping column, so each distinct rate on an invoice's
        /// entries gives its own row.
        /// </summary>
        public decimal Rate { get; set; }
        public int InvoiceTypeId { get; set; }
        public string InvoiceNo { get; set; }
        public string InvoiceTypeName { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal TaxAmount { get; set; }
        public string GSTIN { get; set; }
        public string FromGSTNo { get; set; }
        /// <summary>
        /// The query selects the literal 'N' here for every row.
        /// </summary>
        public string ReverseCharge { get; set; }
        /// <summary>
        /// A string, not a decimal. The query selects an empty string literal for it.
        /// </summary>
        public string CessAmount { get; set; }
        public decimal InvoiceValue { get; set; }
        public long Branchid { get; set; }
        public long InvoiceId { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Selected as billfromaddressname, the address name of the bill-from contact address.
        /// </summary>
        public string BillFromAddressname { get; set; }
        /// <summary>
        /// Selected as fromstatecode, the bare state code without the name; ToStateCode is the
        /// bill-to counterpart.
        /// </summary>
        public string FromStateCode { get; set; }
        public string ToStateCode { get; set; }
        public decimal IGST { get; set; }
        /// <summary>
        /// Returns an empty string; the tables are named only inside GetQuery.
        /// </summary>
        public string __TableName => "";
        /// <summary>
        /// Returns a new, empty SortList on each call, so this query has no default ordering.
        /// </summary>
        public SortList GetDefaultSort() => new SortList();
        /// <summary>
        /// The BillFrom, BillTo, journal entry, journal item, tax group, journal, organization and
        /// tax classification joins are inner joins. An invoice missing any of these matches drops
        /// out. City, district, state, walk-in contact, GSTIN and invoice type are left joins, so a
        /// missing link only nulls their columns.
        /// </summary>
        public override Select GetQuery()
        {
            // Amounts are cast to numeric(18,2). InvoiceValue is assessable plus tax, e.g. 1000.00
            // + 180.00 gives 1180.00. TotalAmount is the same sum, but coalesce turns it into 0
            // when either part is null, where InvoiceValue stays null.
            string[] f = {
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
            // A row is produced per distinct combination of these columns. This collapses the
            // copies made by joining journal entries and items. An invoice whose entries carry two
            // different tax group rates still yields two rows, one for each rate.
            string[] g = {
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
                "galmeliotransact_Invoices.invoiceid",
                "galmeliotransact_TaxGroups_1.Rate",
                "fromcity.cityname",
                "tocity.cityname",
                "BillFrom.addressname",
                "Billto.addressname",
                "Billto.zipcode",
                "Billfrom.zipcode"
            };
            // Keeps only journals with TaxClassificationId 1.
            Exp righttaxassociation = Exp.EqColumns("galmeliotransact_journals.TaxClassificationId", "1");
            // Applied as HAVING, after grouping: journal numbers starting with '#' are left out of
            // the result.
            Exp gstorvatindicator = Exp.EqColumns("(CASE WHEN galmeliotransact_Journals.JournalNo LIKE N'#%' THEN 1 ELSE 0 END)", "0");


            // Journals are joined twice. The alias _1 is matched on RefInvoiceId, and the
            // unaliased join is matched on InvoiceId. The selected columns read the unaliased one.
            return new Select("galmeliotransact_Journals AS galmeliotransact_Journals_1")
                .Columns(f)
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
                 .InnerJoin("galmeliotransact_TaxClassifications",Exp.EqColumns("galmeliotransact_Journals.TaxClassificationId", "galmeliotransact_TaxClassifications.TaxClassificationId"))
                 .LeftOuterJoin("galmeliotransact_Orders ",Exp.EqColumns("galmeliotransact_Invoices.OrderId", "galmeliotransact_Orders.OrderId"))
                 .LeftOuterJoin("galmeliocrm_States", Exp.EqColumns("BillTo.StateId", "galmeliocrm_States.StateId"))
                 .LeftOuterJoin("galmeliocrm_gstinDetails AS BillToGst", Exp.EqColumns("BillTo.gstindetailid", "BillToGst.gstindetailid"))
                 .LeftOuterJoin("galmeliocrm_gstinDetails AS FromGSt", Exp.EqColumns("BillFrom.gstindetailid", "FromGSt.gstindetailid"))
                 .LeftOuterJoin("galmeliotransact_InvoiceTypes",Exp.EqColumns("galmeliotransact_Invoices.InvoiceTypeId", "galmeliotransact_InvoiceTypes.InvoiceTypeId"))
                 .Where(righttaxassociation)
                 .GroupBy(g)
                 .Having(gstorvatindicator);
        }
    }
}
