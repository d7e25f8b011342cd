/*
 * Builds the read-only report query for one row type of invoice tax figures and holds its result
 * fields. GetQuery starts from journals, reaches invoices and their bill-from and bill-to
 * addresses, and resolves each address through city, district and state. It also looks up each
 * address's GSTIN record. It compares the two states and whether the buyer has a GSTIN, and puts
 * the invoice's assessable amount into one of four split columns. The properties carry names
 * matching the query's column aliases, and the Property enum lists column names used by the query.
 */
#region Using

using System;
using System.Linq;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;

#endregion

namespace Galmelio.Integrations.GST.Infos
{
    /// <summary>
    /// Row type for the query below; __TableName returns an empty string, so rows come only from
    /// GetQuery's select and not from a single table.
    /// </summary>
    public class B2CL : Unibase.Platform.Data.BaseInfo, Unibase.Platform.Data.IInfo
    {
    
          /// <summary>
          /// TaxClassificationId
          /// </summary>
          public int TaxClassificationId { get; set; }
        
          /// <summary>
          /// InvoiceNo
          /// </summary>
          public string InvoiceNo { get; set; }
        
          /// <summary>
          /// POS
          /// </summary>
          public string POS { get; set; }
        
          /// <summary>
          /// InvoiceId
          /// </summary>
          public long InvoiceId { get; set; }
        
          /// <summary>
          /// InvoiceTypeId
          /// </summary>
          public int InvoiceTypeId { get; set; }
        
          /// <summary>
          /// InvoiceDate
          /// </summary>
          public DateTime InvoiceDate { get; set; }
        
          /// <summary>
          /// INTRAB2B
          /// </summary>
          public decimal INTRAB2B { get; set; }
        
          /// <summary>
          /// INTRB2B
          /// </summary>
          public decimal INTRB2B { get; set; }
        
          /// <summary>
          /// INTRAB2C
          /// </summary>
          public decimal INTRAB2C { get; set; }
        
          /// <summary>
          /// TotalAmount
          /// </summary>
          public decimal TotalAmount { get; set; }
        
          /// <summary>
          /// GSTR1Type
          /// </summary>
          public string GSTR1Type { get; set; }
        
          /// <summary>
          /// ToGSTNo
          /// </summary>
          public string ToGSTNo { get; set; }
        

    /// <summary>
    /// Table Name
    /// </summary>
    public string __TableName { get { return ""; } }

    /// <summary>
    /// Sort on addition
    /// </summary>
    /// <returns></returns>
    public SortList GetDefaultSort()
    {
      // Returns an empty list, so the query carries no ordering of its own here.
      return new SortList();
    }


    /// <summary>
    /// Names query columns; FromGSTNo and Rate are selected by GetQuery but have no matching
    /// property on this class.
    /// </summary>
    public enum Property
    {
    
      /// <summary>
      /// InvoiceId
      /// </summary>
      InvoiceId,

      /// <summary>
      /// InvoiceTypeId
      /// </summary>
      InvoiceTypeId,

      /// <summary>
      /// FromGSTNo
      /// </summary>
      FromGSTNo,

      /// <summary>
      /// InvoiceDate
      /// </summary>
      InvoiceDate,

      /// <summary>
      /// InvoiceNo
      /// </summary>
      InvoiceNo,

      /// <summary>
      /// TaxClassificationId
      /// </summary>
      TaxClassificationId,

      /// <summary>
      /// Rate
      /// </summary>
      Rate,

      /// <summary>
      /// GSTR1Type
      /// </summary>
      GSTR1Type,

      /// <summary>
      /// ToGSTNo
      /// </summary>
      ToGSTNo,
    };



    /// <summary>
    /// Builds and returns the select without running it. The journal alias is right-outer-joined to
    /// invoices on RefInvoiceId. Invoices are then inner-joined to the unaliased journals table on
    /// InvoiceId, and most selected columns come from that table. Journal entries, items and tax
    /// groups can yield several rows per invoice. The GroupBy collapses these to one row per
    /// journal, state pair, GSTIN pair, invoice amounts and tax rate. The Where compares
    /// TaxClassificationId with 2, and the Having drops journals whose number starts with '#'.
    /// </summary>
    public override Select GetQuery() {
    // Each split column holds the assessable amount in at most one case and otherwise falls back
    // to 0 through coalesce. For example, take a bill-from state equal to the bill-to state and a
    // non-empty buyer GSTIN, with an assessable amount of 1000. Then INTRAB2B is 1000 and
    // INTRAB2C, INTRB2B and INTRB2C are 0. If either state name is null, every comparison is
    // unknown, so all four columns are 0. A null or empty GSTIN counts as no GSTIN. POS joins the
    // bill-to state code and name with '-'. TotalAmount adds the assessable, tax and adjustment
    // amounts and casts the sum to numeric(18,2), so 1000 + 180 + -0.40 gives 1179.60.
    Select Query = new Select("galmeliotransact_Journals AS galmeliotransact_Journals_1").Columns(new string[] 
            {"galmeliotransact_Journals.TaxClassificationId","galmeliotransact_Journals.journalno as InvoiceNo","galmeliotransact_Journals.journalid as InvoiceId","galmeliotransact_Invoices.invoicetypeid","galmeliotransact_taxgroups_1.rate","galmeliotransact_Journals.journaldate as invoicedate","coalesce( case when fromstate.statename = tostate.statename and BillToGst.gstinno != ''   then galmeliotransact_Invoices.AssessableAmount end,0) as INTRAB2B","coalesce(case when fromstate.statename = tostate.statename and (BillToGst.gstinno is null or BillToGst.gstinno = '')  then galmeliotransact_Invoices.AssessableAmount end,0) as INTRAB2C","coalesce(case when  fromstate.statename <> tostate.statename and BillToGst.gstinno <> '' then galmeliotransact_Invoices.AssessableAmount end,0) as INTRB2B","coalesce(case when  fromstate.statename <> tostate.statename and (BillToGst.gstinno is null or BillToGst.gstinno = '') then galmeliotransact_Invoices.AssessableAmount end ,0) as INTRB2C","FromGSt.gstinno as FromGSTNo","billtogst.gstinno as ToGstNo","tostate.StateCode ||'-'|| tostate.StateName as POS","CAST((galmeliotransact_Invoices.AssessableAmount + galmeliotransact_Invoices.TaxAmount + galmeliotransact_Invoices.Adjustment) as numeric(18,2)) as TotalAmount"})
      .RightOuterJoin("galmeliotransact_Invoices",Exp.EqColumns("galmeliotransact_Journals_1.JournalId","galmeliotransact_Invoices.RefInvoiceId"))
      .InnerJoin("galmeliocrm_contactaddress AS BillFrom",Exp.EqColumns("galmeliotransact_Invoices.BillFromAddressId","BillFrom.ContactAddressId"))
      .LeftOuterJoin("galmeliocrm_cities as fromcity",Exp.EqColumns("fromcity.cityid","BillFrom.cityid"))
      .LeftOuterJoin("galmeliocrm_districts as fromdistrict",Exp.EqColumns("fromdistrict.districtid","fromcity.districtid"))
      .LeftOuterJoin("galmeliocrm_states as fromstate",Exp.EqColumns("fromstate.stateid","fromdistrict.stateid"))
      .InnerJoin("galmeliocrm_contactaddress AS BillTo",Exp.EqColumns("galmeliotransact_Invoices.BillToAddressId","BillTo.ContactAddressId"))
      .LeftOuterJoin("galmeliocrm_cities as tocity",Exp.EqColumns("tocity.cityid","BillTo.cityid"))
      .LeftOuterJoin("galmeliocrm_districts as todistrict",Exp.EqColumns("todistrict.districtid","tocity.districtid"))
      .LeftOuterJoin("galmeliocrm_states as tostate",Exp.EqColumns("tostate.stateid","todistrict.stateid"))
      .InnerJoin("galmeliotransact_JournalEntries",Exp.EqColumns("galmeliotransact_Invoices.InvoiceId","galmeliotransact_JournalEntries.JournalId"))
      .InnerJoin("galmeliotransact_JournalItems",Exp.EqColumns("galmeliotransact_JournalEntries.JournalEntryId","galmeliotransact_JournalItems.JournalEntryId"))
      .InnerJoin("galmeliotransact_TaxGroups AS galmeliotransact_TaxGroups_1",Exp.EqColumns("galmeliotransact_JournalEntries.TaxGroupId","galmeliotransact_TaxGroups_1.TaxGroupId"))
      .InnerJoin("galmeliotransact_Journals",Exp.EqColumns("galmeliotransact_Invoices.InvoiceId","galmeliotransact_Journals.journalid"))
      .InnerJoin("galmeliocrm_contacts as organization",Exp.EqColumns("galmeliotransact_Invoices.organizationid","organization.contactid"))
      .LeftOuterJoin("galmeliocrm_contacts as orgcontact",Exp.EqColumns("galmeliotransact_Invoices.orgcontactid","orgcontact.contactid"))
      .InnerJoin("galmeliotransact_TaxClassifications",Exp.EqColumns("galmeliotransact_Journals.TaxClassificationId","galmeliotransact_TaxClassifications.TaxClassificationId"))
      .LeftOuterJoin("galmeliotransact_Orders",Exp.EqColumns("galmeliotransact_Invoices.OrderId","galmeliotransact_Orders.OrderId"))
      .LeftOuterJoin("galmeliocrm_States",Exp.EqColumns("BillTo.StateId","galmeliocrm_States.StateId"))
      .LeftOuterJoin("galmeliocrm_gstinDetails AS BillToGst",Exp.EqColumns("BillTo.gstindetailid","BillToGst.gstindetailid"))
      .LeftOuterJoin("galmeliocrm_gstinDetails AS FromGSt",Exp.EqColumns("BillFrom.gstindetailid","FromGSt.gstindetailid"))
      .LeftOuterJoin("galmeliotransact_InvoiceTypes",Exp.EqColumns("galmeliotransact_Invoices.InvoiceTypeId","galmeliotransact_InvoiceTypes.InvoiceTypeId"))

      .Where(Exp.EqColumns("galmeliotransact_journals.TaxClassificationId","2"))

.GroupBy(new string[]{"galmeliotransact_journals.journalid","fromstate.statename","tostate.StateCode","tostate.statename","billtogst.gstinno","galmeliotransact_Invoices.invoicetypeid","FromGSt.gstinno","galmeliotransact_Invoices.AssessableAmount","galmeliotransact_Invoices.TaxAmount","galmeliotransact_Invoices.Adjustment","galmeliotransact_taxgroups_1.rate"})

.Having(Exp.EqColumns("(NOT (galmeliotransact_Journals.JournalNo LIKE N'#%'))","TRUE"));
      // The caller runs the returned query; the rows come from the one join and filter chain built
      // above.
      return Query;
}


    }
}
