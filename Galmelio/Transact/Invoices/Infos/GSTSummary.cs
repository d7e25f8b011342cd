/*
 * Describes one invoice's GST tax summary as a row object and builds the SQL query that fills it.
 * GetQuery selects from the invoices table and joins the journal, salesperson, organization,
 * stage, invoice type, address, location and GSTIN tables. Column aliases give each result column
 * the name of a property, for example journalno AS invoiceno. The query splits the invoice tax
 * into CGST and SGST halves or a full IGST by comparing the bill-from and bill-to address states.
 * GetDefaultSort orders rows by InvoiceId ascending.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Invoices.Infos
{
	[Serializable]
	public class GSTSummary : BaseInfo, IInfo
	{
		/// <summary>
		/// Also the key of the default sort. The journal row is matched on journalid equal to this
		/// id, so an invoice and its journal share one id.
		/// </summary>
		public long InvoiceId { get; set; }
		/// <summary>
		/// Comes from the journal's journalno, not from the invoices table, so it is empty when the
		/// left join finds no journal.
		/// </summary>
		public string InvoiceNo { get; set; }
		public string SystemNotes { get; set; }
		public string AdditionInfo { get; set; }
		public int InvoiceTypeId { get; set; }
		public decimal Adjustment { get; set; }
		public bool IsTaxInclusive { get; set; }
		public long BillFromAddressId { get; set; }
		public long BillToAddressId { get; set; }
		public long SalesPersonId { get; set; }
		public long PaymentTermItemId { get; set; }
		public long LobId { get; set; }
		/// <summary>
		/// The query wraps this column in COALESCE, so a null stored amount arrives as 0.
		/// </summary>
		public decimal AssessableAmount { get; set; }
		public long CurrencyId { get; set; }
		public decimal ExchangeRate { get; set; }
		public int InvoiceMode { get; set; }
		public DateTime IssueDate { get; set; }
		public bool IncludeInCampaign { get; set; }
		public string CFormNo { get; set; }
		public long OrderId { get; set; }
		public decimal ConsumedWallet { get; set; }
		public decimal PaidAmount { get; set; }
		public decimal ClearanceAmount { get; set; }
		/// <summary>
		/// Aliased from the journal date, which also decides whether ToGSTNo is filled.
		/// </summary>
		public DateTime InvoiceDate { get; set; }
		public int JournalTypeId { get; set; }
		public string RefId { get; set; }
		public string RefNo { get; set; }
		public int IntegerPart { get; set; }
		public string OrgContactName { get; set; }
		public string OrganizationName { get; set; }
		public long OrganizationId { get; set; }
		public string SalespersonName { get; set; }
		public DateTime DueDate { get; set; }
		public decimal DiscountAmount { get; set; }
		public decimal ExpenseAmount { get; set; }
		/// <summary>
		/// Coalesced to 0 in the select list, but the CGST, SGST and IGST cases divide the raw
		/// taxamount column.
		/// </summary>
		public decimal TaxAmount { get; set; }
		public long DcId { get; set; }
		public long TemplateId { get; set; }
		public DateTime CFormDate { get; set; }
		public decimal AssessableAdjustment { get; set; }
		public decimal TaxAdjustment { get; set; }
		public decimal AfterTaxDiscount { get; set; }
		public decimal AfterTaxExpense { get; set; }
		public long BranchId { get; set; }
		/// <summary>
		/// Taken from the journal's totalamount rather than from the invoice row.
		/// </summary>
		public decimal TotalAmount { get; set; }
		public long RefInvoiceId { get; set; }
		public long ContactId { get; set; }
		public bool IsSeperateExcise { get; set; }
		public long SeriesId { get; set; }
		public bool IsSeperateDiscountAccount { get; set; }
		public int InventoryApplyType { get; set; }
		public long TaxClassificationId { get; set; }
		/// <summary>
		/// Reached through the bill-from address's city, then district, then state, while the tax
		/// split compares the stateid column on the address itself.
		/// </summary>
		public long FromStateId { get; set; }
		public long ToStateId { get; set; }
		/// <summary>
		/// With a tax amount of 180 and equal bill-from and bill-to states, CGST and SGsT are 90
		/// each and IGST is 0.
		/// </summary>
		public decimal CGST { get; set; }
		public decimal SGsT { get; set; }
		/// <summary>
		/// Holds the whole tax amount only when the two address states differ. With tax 180 and
		/// different states, IGST is 180 and the other two are 0.
		/// </summary>
		public decimal IGST { get; set; }
		public string InvoiceTypeName { get; set; }
		/// <summary>
		/// Read from the bill-from address's GSTIN details with no date check.
		/// </summary>
		public string FromGSTNo { get; set; }
		/// <summary>
		/// Filled only when the journal date falls between the GSTIN's valid-from and valid-to
		/// dates, both ends included. Otherwise it is an empty string. For validity from one
		/// month's 1st to its 30th, a journal dated the 30th gets the number and one dated the 31st
		/// gets ''.
		/// </summary>
		public string ToGSTNo { get; set; }
		public string ToStateName { get; set; }
		public string FromStateName { get; set; }
		public long OrgContactId { get; set; }
		public string StageStatusName { get; set; }
		/// <summary>
		/// Names eight of the properties.
		/// </summary>
		public enum Property
		{
			 InvoiceId,FromGSTNo,ToGSTNo,TaxAmount,InvoiceDate,TotalAmount,InvoiceTypeId,TaxClassificationId}


		/// <summary>
		/// Names a view, while GetQuery builds its own select over the base invoices table.
		/// </summary>
		public  string __TableName { get { return "vw_GalmelioTransact_GstSummary"; } } 

		/// <summary>
		/// Builds a new list on every call, so callers may add to it without changing later
		/// defaults.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sorts = new SortList();
			sorts.Add(new Sort("InvoiceId",Unibase.Data.Enums.SortOrder.Ascending));
			return sorts;
		}

		public override Select GetQuery()
		{
			// Each entry is a raw SQL expression. The AS aliases must match property names for the
			// values to land on the right members, and a changed alias changes which property a
			// column fills.
			string[] selectCols = new string[] {"galmeliotransact_invoices.invoiceid","galmeliotransact_invoices.duedate","galmeliotransact_invoices.systemnotes","galmeliotransact_invoices.invoicetypeid","galmeliotransact_invoices.additionalinfo","galmeliotransact_invoices.adjustment","galmeliotransact_invoices.istaxinclusive","galmeliotransact_invoices.billfromaddressid","galmeliotransact_invoices.billtoaddressid","galmeliotransact_invoices.salespersonid","galmeliotransact_invoices.paymenttermitemid","galmeliotransact_invoices.lobid","COALESCE(galmeliotransact_invoices.assessableamount,0) as assessableamount","galmeliotransact_invoices.currencyid","galmeliotransact_invoices.exchangerate","galmeliotransact_invoices.invoicemodeid","galmeliotransact_invoices.issuedate","galmeliotransact_invoices.includeincampaign","galmeliotransact_invoices.cformno","galmeliotransact_invoices.orderid","galmeliotransact_invoices.consumedwallet","COALESCE(galmeliotransact_invoices.paidamount,0) as paidamount","COALESCE(galmeliotransact_invoices.clearanceamount,0) as clearanceamount","galmeliotransact_journals.journaldate AS invoicedate","galmeliotransact_journals.journaltypeid","galmeliotransact_journals.refid","galmeliotransact_journals.refno","galmeliotransact_journals.journalno AS invoiceno","galmeliotransact_journals.integerpart","galmeliotransact_journals.refdate","galmeliocrm_contacts.aliasname AS salespersonname","COALESCE(galmeliotransact_invoices.discountamount,0) as discountamount","COALESCE(galmeliotransact_invoices.expenseamount,0) as expenseamount","COALESCE(galmeliotransact_invoices.taxamount,0) as taxamount","galmeliotransact_invoices.versionguid","galmeliotransact_invoices.dcid","galmeliotransact_invoices.templateid","galmeliotransact_invoices.cformdate","COALESCE(galmeliotransact_invoices.assessableadjustment,0) as assessableadjustment","COALESCE(galmeliotransact_invoices.taxadjustment,0) as taxadjustment","galmeliotransact_invoices.aftertaxdiscount","galmeliotransact_invoices.aftertaxexpense","galmeliotransact_invoices.branchid","galmeliotransact_invoices.refinvoiceid","galmeliocrm_contacts.contactid","galmeliotransact_invoices.isseperateexcise","galmeliotransact_invoices.excisetotal","galmeliotransact_journals.seriesid","galmeliotransact_invoices.isseperatediscountaccount","galmeliotransact_invoices.inventoryapplytype","galmeliotransact_journals.taxclassificationid","fromdistricts.stateid AS fromstateid","todistricts.stateid AS tostateid","galmeliotransact_invoicetypes.invoicetypename","case when galmeliotransact_journals.journaldate between billtogst.gstvalidfromdate and billtogst.gstvalidtodate then billtogst.gstinno else '' end as togstno"," fromgst.gstinno as fromgstno","fromstate.statename as fromstatename","tostate.statename as tostatename","galmeliotransact_invoices.orgcontactid","galmeliotransact_invoices.isoverridetaxclassification","galmeliotransact_journals.totalamount","galmeliotransact_invoices.organizationid","CASE WHEN billfrom.stateid = billto.stateid THEN galmeliotransact_invoices.taxamount / 2::numeric ELSE 0::numeric END AS sgst","CASE WHEN billfrom.stateid = billto.stateid THEN galmeliotransact_invoices.taxamount / 2::numeric ELSE 0::numeric END AS cgst","CASE WHEN billfrom.stateid <> billto.stateid THEN galmeliotransact_invoices.taxamount ELSE 0::numeric END AS igst","Spoc.contactname as orgcontactname","organization.contactname as organizationname","unibase_stagestatus.stagestatusname"};
			// Inner joins drop any invoice with no matching salesperson contact, stage, stage
			// status, organization contact or invoice type. The left outer joins keep the invoice
			// and leave the joined columns null. The address chains run address to city to
			// district to state, separately for bill-from and bill-to, with aliases that keep the
			// four contactaddress joins apart.
			Select query = new Select("galmeliotransact_invoices").Columns(selectCols)
			.InnerJoin("galmeliocrm_contacts",Exp.EqColumns("galmeliotransact_invoices.salespersonid","galmeliocrm_contacts.contactid"))
			.InnerJoin("unibase_stages",Exp.EqColumns("galmeliotransact_invoices.stageid","unibase_stages.stageid"))
			.InnerJoin("unibase_stagestatus",Exp.EqColumns("unibase_stages.stagestatusid","unibase_stagestatus.stagestatusid"))
			.LeftOuterJoin("galmeliocrm_contacts as Spoc",Exp.EqColumns("galmeliotransact_invoices.orgcontactid","Spoc.ContactId"))
			.InnerJoin("galmeliocrm_contacts as organization",Exp.EqColumns("organization.contactid","galmeliotransact_invoices.organizationid"))
			.InnerJoin("galmeliotransact_invoicetypes",Exp.EqColumns("galmeliotransact_invoices.invoicetypeid","galmeliotransact_invoicetypes.invoicetypeid"))
			.LeftOuterJoin("galmeliotransact_journals",Exp.EqColumns("galmeliotransact_invoices.invoiceid","galmeliotransact_journals.journalid"))
			.LeftOuterJoin("galmeliocrm_contactaddress shipto",Exp.EqColumns("galmeliotransact_invoices.shiptoaddressid","shipto.contactaddressid"))
			.LeftOuterJoin("galmeliocrm_contactaddress shipfrom",Exp.EqColumns("galmeliotransact_invoices.shipfromaddressid","shipfrom.contactaddressid"))
			.LeftOuterJoin("galmeliocrm_contactaddress billto",Exp.EqColumns("galmeliotransact_invoices.billtoaddressid","billto.contactaddressid"))
			.LeftOuterJoin("galmeliocrm_contactaddress billfrom",Exp.EqColumns("galmeliotransact_invoices.billfromaddressid","billfrom.contactaddressid"))
			.LeftOuterJoin("galmeliocrm_cities fromcity",Exp.EqColumns("fromcity.cityid","billfrom.cityid"))
			.LeftOuterJoin("galmeliocrm_districts fromdistricts",Exp.EqColumns("fromcity.districtid","fromdistricts.districtid"))
			.LeftOuterJoin("galmeliocrm_states fromstate",Exp.EqColumns("fromdistricts.stateid","fromstate.stateid"))
			.LeftOuterJoin("galmeliocrm_cities tocity",Exp.EqColumns("tocity.cityid","billto.cityid"))
			.LeftOuterJoin("galmeliocrm_districts todistricts",Exp.EqColumns("tocity.districtid","todistricts.districtid"))
			.LeftOuterJoin("galmeliocrm_states tostate",Exp.EqColumns("todistricts.stateid","tostate.stateid"))
			.LeftOuterJoin("galmeliocrm_gstindetails billtogst",Exp.EqColumns("billto.gstindetailid","billtogst.gstindetailid"))
			.LeftOuterJoin("galmeliocrm_gstindetails fromgst",Exp.EqColumns("billfrom.gstindetailid","fromgst.gstindetailid"))
			.LeftOuterJoin("galmeliotransact_dcs",Exp.EqColumns("galmeliotransact_invoices.dcid","galmeliotransact_dcs.dcid::numeric"));
			// Returns the unexecuted query description, with no filter or ordering added here.
			return query;
		}

	}
}
