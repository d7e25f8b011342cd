/*
 * Describes one sales estimate as a row object and builds the SQL that reads estimates in two
 * shapes. GetQuery joins the estimates table to its lookups for lists and detail screens, adding a
 * per-estimate item quantity total through a correlated subquery. PrintQuery joins a much wider
 * set of contact, address, GST, bank, currency, stage and lead tables into one flat, preformatted
 * row for printing. Both read the roundoff setting from the request identity first, and PrintQuery
 * splices it into its numeric casts. None of the methods runs SQL; each returns a Select (or a
 * SortList) for the caller to execute, and the Property enum and constants supply the column names
 * that other code filters and writes on.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Infos;
using System;
using System.Collections.Generic;
using System.Linq;

using Galmelio.Transact.Automation.Infos;
namespace Galmelio.Transact.Estimates.Infos
{
	/// <summary>
	/// Implements IInfo on top of BaseInfo. GetQuery overrides a base member, while PrintQuery,
	/// ScopeofWork and GetDefaultSort are plain public methods. Most properties have a GetQuery
	/// column with the same name in lowercase, but several of those columns are derived in SQL
	/// rather than read straight from the estimate row. Those derivations are noted on the
	/// properties below.
	/// </summary>
	public class Estimate : BaseInfo, IInfo
	{
		/// <summary>
		/// GetQuery returns an estimate only when this id matches an ordertypeid, and it reports
		/// that order type's name as estimatetypename. In PrintQuery the values 7 and 12 change
		/// which address is printed as the seller.
		/// </summary>
		public int EstimateTypeId { get; set; }
		/// <summary>
		/// A contact address id. GetQuery resolves it to shipfromaddressname through the
		/// shipfromaddress join, and it is null when no address row matches.
		/// </summary>
		public long ShipFromAddressId { get; set; }
		public long OrgContactId { get; set; }
		public long BillingAddressId { get; set; }
		public long ShippingAddressId { get; set; }
		/// <summary>
		/// GetQuery reads the branchid column in two ways: as a branch id to find the company, and
		/// as a contact address id to produce both branchname and billfromaddressname. It also
		/// returns the same value again as billfromaddressid, so all three columns change together.
		/// </summary>
		public long BranchId { get; set; }
		public long SalesPersonId { get; set; }
		/// <summary>
		/// GetQuery fills this from the salesperson contact's contactname and uses the alias only
		/// when contactname is null. This is the reverse of the address columns, which prefer a
		/// non-empty alias.
		/// </summary>
		public string SalesPersonName { get; set; }
		/// <summary>
		/// PrintQuery renders this value as DD/MM/YYYY text rather than as a date, so a printed
		/// template receives a plain string.
		/// </summary>
		public DateTime EstimateValidDate { get; set; }

		public long LobId { get; set; }

		/// <summary>
		/// When no series row matches, GetQuery returns a null seriesname and a seriesstatusid of 0
		/// rather than null.
		/// </summary>
		public long SeriesId { get; set; }
		public string Notes { get; set; }					
		public string SeriesName { get; set; }
		public string LeadName { get; set; }
		public string AddressName1 { get; set; }
		public bool IsMultipleLobs { get; set; }
		public bool IsSeperateExcise { get; set; }

		public long AdvancePriceCodeId { get; set; }

		public int InventoryApplyType { get; set; }
		public Orders.Enums.CompositePriceType CompositePriceType { get; set; }

		public bool CalculateTax { get; set; }
		public Dictionary<string, string> Permissions { get; set; }
		public decimal LeveragePercent { get; set; }

		public string LobName { get; set; }
		public long TagGroupId { get; set; }

		public List<SeriesSetting> SeriesSettings { get; set; }
		public List<Series> SeriesList { get; set; }
		/// <summary>
		/// Read through the payment-term join on paymenttermid, so it is null when the id matches
		/// no payment term.
		/// </summary>
		public string PaymentTermName { get; set; }
		public decimal SuccessProbability { get; set; }
		public long OpportunityId { get; set; }
		/// <summary>
		/// GetQuery fills both orderstatusid and refstatusid from the same refstatusid, reached
		/// through the estimate's stage and then that stage's stage status. An estimate with no
		/// matching stage gets null for both.
		/// </summary>
		public long OrderStatusId { get; set; }
		public long EstimateStatusId { get; set; }
		public bool AdvanceOrder { get; set; }
		public bool IsDraft { get; set; }
		public bool FutureOrder { get; set; }
		public DateTime FutureOrderDate { get; set; }
		public DateTime AdvanceOrderDate { get; set; }
		public DateTime ExpiryDate { get; set; }
		/// <summary>
		/// GetQuery takes the name of the contact that orgcontactid points to. PrintQuery's
		/// orgcontactname falls back to the organization contact's name when that contact is
		/// missing.
		/// </summary>
		public string OrgContactName { get; set; }
		public DateTime StageUpdatedDate { get; set; }
		/// <summary>
		/// In PrintQuery the printed total is this value cast to numeric(18,n), where n is the
		/// roundoff, plus the scrap discount. For example, with n = 2, a total of 1000.456 and a
		/// scrap discount of 20 give 1000.46 + 20 = 1020.46. A value with more than 18 − n integer
		/// digits makes the cast fail, which fails the whole print query.
		/// </summary>
		public decimal TotalAmount { get; set; }
		/// <summary>
		/// PrintQuery splits this tax by comparing the states of the bill-from and billing
		/// addresses. When the states are equal, sgst and cgst each get half of the tax, truncated
		/// to the roundoff scale, and igst is null. For example, tax 181.25 gives 90.62 and 90.62,
		/// which together are 0.01 less than the tax. When the states differ, igst gets the full
		/// tax and both halves are 0. When either state is unknown, all three are 0 or null.
		/// </summary>
		public decimal TaxAmount { get; set; }
		/// <summary>
		/// PrintQuery subtracts this in assessableamount (total − discount + scrap) and in nettotal
		/// (total + tax − discount). For example, a total of 1000, tax of 180, discount of 50 and
		/// scrap of 0 give an assessable amount of 950 and a net total of 1130.
		/// </summary>
		public decimal DiscountAmount { get; set; }
		/// <summary>
		/// PrintQuery adds this back to totalamount, totalwithouttax, assessableamount and
		/// itemamountinwords, but not to nettotal or totalamountinwords. Printed figures built from
		/// different columns can therefore differ by this amount.
		/// </summary>
		public decimal ScrapDiscountAmount { get; set; }
		public int EstimateModeId { get; set; }
		public long OrganizationId { get; set; }

		/// <summary>
		/// GetQuery also returns this id as pk_id, and GetDefaultSort orders by it.
		/// </summary>
		public long EstimateId { get; set; }
		public long InstalledAppId { get; set; }
		public long PriceCodeId { get; set; }

		public long PaymentTermId { get; set; }
		public long ConsultantId { get; set; }
		public long CompanyId { get; set; }
		public int RefStatusId { get; set; }
		public bool IsTaxInclusive { get; set; }

		/// <summary>
		/// GetQuery reads terms from the estimate row, while the terms column in PrintQuery comes
		/// from the joined payment term. The printed terms therefore follow the payment term, not
		/// this value.
		/// </summary>
		public string Terms { get; set; }
		public string SystemNotes { get; set; }
		public DateTime EstimateDate { get; set; }
		public DateTime DueDate { get; set; }
		public DateTime RefDate { get; set; }
		public DateTime InvoicedDate { get; set; }
		/// <summary>
		/// Like the estimate date and the valid date, PrintQuery turns this into DD/MM/YYYY text.
		/// </summary>
		public DateTime ExpectedDeliveryDate { get; set; }
		public string Description { get; set; }
		public string RefNo { get; set; }
		/// <summary>
		/// GetQuery takes the company of the branch named by branchid and falls back to the company
		/// of the branch whose id equals billingaddressid. PrintQuery instead joins the company
		/// directly on the estimate's companyid.
		/// </summary>
		public string CompanyName { get; set; }


		/// <summary>
		/// In GetQuery this is the alias-or-name of the contact address whose id is branchid. In
		/// PrintQuery branchname is the alias of the bill-from address alone, with no fallback to
		/// the address name, and that address is chosen by the estimate-type rule.
		/// </summary>
		public string BranchName { get; set; }
		public string BranchShortCode { get; set; }

		public string BillingAddressName { get; set; }
		public string BillFromAddressName { get; set; }
		public string ShippingAddressName { get; set; }
		public string ShipFromAddressName { get; set; }
		/// <summary>
		/// PrintQuery replaces this with the lead's organization name whenever leadid is not 0.
		/// </summary>
		public string OrganizationName { get; set; }
		/// <summary>
		/// PrintQuery chooses the billing block by this value. At 0 it prints the organization and
		/// billing address, with city, state and state code. At any other value it prints the
		/// lead's first address fields and the city reached through the lead's cityid1. A null
		/// leadid does not equal 0 in SQL, so it also takes the lead branch, and those columns come
		/// out null.
		/// </summary>
		public long LeadId { get; set; }
		public long RefOpportunityId { get; set; }
		/// <summary>
		/// These ids and their text forms are read as plain strings exactly as the branchids,
		/// companyids, branchids_text and companyids_text columns hold them; nothing here splits or
		/// checks them.
		/// </summary>
		public string BranchIds { get; set; }
		public string CompanyIds { get; set; }
		public string BranchIds_Text { get; set; }
		public string CompanyIds_Text { get; set; }
		public bool IsGenerateForAllBranches { get; set; }
		public string EstimateNo { get; set; }
		public long ReasonId { get; set; }
		public long IndentId { get; set; }

		public DateTime CloseDate { get; set; }
		/// <summary>
		/// In PrintQuery the currency short code comes from this currency, or from the company
		/// contact's currency when it is missing. The currency id is also passed as the second
		/// argument of the cash_words call that builds totalamountinwords_currency.
		/// </summary>
		public	long CurrencyId { get; set; }
		public decimal	ConversionRate { get; set; }
		public string OperatorType { get; set; }
		public long TemplateId { get; set; }
		public int PaymentMethodId { get; set; }

		public string EstimateName { get; set; }
		/// <summary>
		/// GetQuery replaces a null stage with 0, so a missing stage and stage 0 look the same. The
		/// stage name, short code, colour, index and status are joined through this id and are null
		/// when no stage matches.
		/// </summary>
		public long StageId { get; set; }
		public decimal Tax { get; set; } // header totals that EstimateManager's RefreshTotalsAsync compares
		public decimal OtherTax { get; set; }
		public decimal Charges { get; set; }
		public const string TableName = "galmeliotransact_estimates"; // the table and columns EstimateManager writes by name
		public const string Property_EstimateId = "estimateid";
		/// <summary>
		/// This is the same text as the negotiation column that GetQuery selects.
		/// </summary>
		public const string Property_IsNegotiate = "negotiation";
		/// <summary>
		/// TableName - Name of the estimates view
		/// </summary>
		public string __TableName { get { return "vw_GalmelioTransact_EstimatesInfo"; } }

		/// <summary>
		/// These names are used as column names in sorting and filtering. GetDefaultSort uses
		/// EstimateId.ToString(), so renaming a member changes the SQL column it refers to.
		/// </summary>
		public enum Property
		{
			EstimateId,
			/// <summary>
			/// GetQuery reads its tenantid column from the lob row rather than from the estimate,
			/// so an estimate whose lobid matches no lob shows a null tenantid there.
			/// </summary>
			TenantId,
			EstimateNo,
			RefNo,
			OrgContactId,
			RemoteId,
			RefEstimateId,
			EstimateTypeId,
			RefOpportunityId,
			ReasonId,
			EstimateName,
			EstimateValidDate,
			ExpiryDate, // EstimateManager filters on it
			StageId
		}


		/// <summary>
		/// GetDefaultSort - Sort list
		/// </summary>
		/// <returns></returns>
		public SortList GetDefaultSort()
		{
			// A new list is built on each call, so a caller may add further sorts without
			// affecting other callers.
			SortList sort = new SortList();
			// Orders by the highest id first, so ids 5, 12 and 9 list as 12, 9, 5.
			sort.Add(new Sort(Property.EstimateId.ToString(), Unibase.Data.Enums.SortOrder.DESC));

			return sort;
		}

		/// <summary>
		/// GetQuery - Holds the select query
		/// </summary>
		public override Select GetQuery(SelectRequest srequest)
		{
			// The roundoff setting follows the same 0-to-2 rule as in PrintQuery, even though no
			// column in this query uses it.
			int settingRoundoff = srequest.Identity.GetSetting<int>("roundoff");
			// Only an exact 0 is replaced. A value of 3 stays 3, and a negative value passes
			// through unchanged.
			settingRoundoff = settingRoundoff == 0 ? 2 : settingRoundoff;

			// Columns such as shippingaddressname use the alias when it is non-empty and fall back
			// to the address name otherwise. A null alias and an empty alias are treated the same
			// because of the COALESCE to an empty string. The branchname and billfromaddressname
			// columns apply the same rule to the branchid address.
			string[] columns = { "galmeliotransact_estimates.estimateid", "galmeliotransact_estimates.estimateno", "galmeliotransact_estimates.refno", "galmeliocmn_lobs.lobname", "galmeliotransact_ordertypes.ordertypename as estimatetypename", "galmeliotransact_estimates.estimatedate", "galmeliotransact_ordertypes.ordertypeid", "galmeliotransact_estimates.statusid", "galmeliotransact_estimates.estimatestatusid", "galmeliotransact_estimates.notes", "galmeliotransact_estimates.duedate", "galmeliotransact_estimates.billingaddressid", "galmeliotransact_estimates.totalamount", "galmeliotransact_estimates.lobid", "galmeliotransact_estimates.estimatename", "galmeliotransact_estimates.successprobability", "galmeliotransact_estimates.closedate", "galmeliotransact_estimates.versionguid", "galmeliotransact_estimates.refdate", "galmeliotransact_estimates.volume", "galmeliotransact_estimates.opportunityid", "galmeliotransact_estimates.description", "galmeliotransact_estimates.branchid", "galmeliotransact_estimates.estimatevaliddate", "galmeliocmn_lobs.tenantid", "galmeliotransact_estimates.shippingaddressid", "galmeliotransact_estimates.salespersonid", "COALESCE(salesperson.contactname, salesperson.aliasname) AS salespersonname", "galmeliotransact_estimates.discountamount", "galmeliotransact_estimates.taxamount", "galmeliotransact_estimates.orgcontactid", "orgcontact.contactname as orgcontactname", "galmeliotransact_estimates.advanceorder", "galmeliotransact_estimates.futureorder", "galmeliotransact_estimates.proposeddeliverydate", "galmeliotransact_estimates.expecteddeliverydate", "galmeliotransact_estimates.templateid", "galmeliotransact_estimates.paymentmethodid", "galmeliotransact_estimates.paymenttermid", "galmeliotransact_estimates.istaxinclusive", "galmeliotransact_paymentterms_1.code", "galmeliotransact_paymentterms_1.paymenttermname", "galmeliotransact_estimates.refguid", "galmeliotransact_estimates.systemnotes", "galmeliotransact_estimates.isexciseseperate", "galmeliotransact_estimates.estimatetypeid", "galmeliotransact_estimates.companyid", "galmeliotransact_estimates.futureorderdate", "galmeliotransact_estimates.advanceorderdate", "galmeliocrm_employees.managerid", "galmeliotransact_estimates.inventoryapplytype", "galmeliotransact_estimates.proposeddelivery", "galmeliotransact_estimates.proposeddeliverytype", "galmeliotransact_estimates.decideddate", "(SELECT sum(galmeliotransact_estimateitems.quantity) AS expr1 FROM galmeliotransact_estimateitems WHERE galmeliotransact_estimateitems.estimateid = galmeliotransact_estimates.estimateid) AS totalqty", "galmeliotransact_estimates.discountpercent", "galmeliotransact_estimates.discountvalue", "galmeliotransact_estimates.pricelistid", "galmeliotransact_estimates.consultantid", "galmeliocrm_contacts.contactname::text AS consultantname", "galmeliotransact_estimates.statusid", "galmeliotransact_estimates.createddate", "galmeliotransact_estimates.lastupdateddate", "galmeliotransact_estimates.lastupdatedby", "galmeliotransact_estimates.latid", "galmeliotransact_estimates.lngid", "galmeliotransact_estimates.sourceid", "galmeliotransact_estimates.ownerid", "galmeliotransact_estimates.remoteid", "COALESCE(galmeliotransact_estimates.stageid, 0::bigint) AS stageid", "galmeliotransact_estimates.stageupdateddate", "galmeliotransact_estimates.reasonid", "unibase_stages.stagename", "unibasecmn_users.username::character varying(256) AS createdbyname", "galmeliotransact_estimates.createdby", "unibase_stages.shortcode AS stageshortcode", "unibase_stages.colorcode AS stagecolorcode", "galmeliotransact_estimates.negotiation", "galmeliotransact_estimates.expirydate", "unibase_stages.stagestatusid", "galmeliocmn_lobs.shortcode as lobshortcode", "galmeliotransact_estimates.shipfromaddressid", "unibase_series.seriesname", "galmeliotransact_estimates.seriesid", "COALESCE(galmeliocrm_companies.companyname, cmpny_po.companyname) AS companyname", "galmeliotransact_estimates.terms", "galmeliotransact_estimates.deviceid", "galmeliotransact_estimates.installedappid", "galmeliotransact_estimates.estimateid AS pk_id", "COALESCE(unibase_series.statusid, 0) AS seriesstatusid", "galmeliotransact_estimates.organizationid", "galmeliotransact_estimates.organizationid AS accountid", "organization.contactname AS organizationname", "CASE WHEN COALESCE(shippingaddress.aliasname, ''::character varying)::text = ''::text THEN shippingaddress.addressname ELSE shippingaddress.aliasname END AS shippingaddressname", "CASE WHEN COALESCE(billingaddress.aliasname, ''::character varying)::text = ''::text THEN billingaddress.addressname ELSE billingaddress.aliasname END AS billingaddressname", "CASE WHEN COALESCE(shipfromaddress.aliasname, ''::character varying)::text = ''::text THEN shipfromaddress.addressname ELSE shipfromaddress.aliasname END AS shipfromaddressname", "CASE WHEN COALESCE(billfromaddress.aliasname, ''::character varying)::text = ''::text THEN billfromaddress.addressname ELSE billfromaddress.aliasname END AS branchname", "unibase_stagestatus.refstatusid AS orderstatusid", "unibase_stagestatus.refstatusid", "galmeliotransact_estimates.branchid AS billfromaddressid", "CASE WHEN COALESCE(billfromaddress.aliasname, ''::character varying)::text = ''::text THEN billfromaddress.addressname ELSE billfromaddress.aliasname END AS billfromaddressname", "unibase_stages.stageindex", "galmeliotransact_estimates.leadid,galmeliotransact_estimates.refopportunityid", "galmeliotransact_estimates.branchids", "galmeliotransact_estimates.companyids", "galmeliotransact_estimates.branchids_text", "galmeliotransact_estimates.companyids_text", "galmeliotransact_estimates.isgenerateforallbranches", "galmeliotransact_estimates.reasonid", "galmeliotransact_estimates.indentid", "galmeliotransact_estimates.currencyid", "galmeliotransact_estimates.conversionrate", "galmeliotransact_estimates.operatortype" };
		
			// Only the order-type join is an inner join. An estimate whose estimatetypeid has no
			// matching order type is left out of the list, while every other lookup may be missing
			// and then yields nulls.
			return new Select(tableName: "galmeliotransact_estimates")
				.Columns(columns)
				.InnerJoin("galmeliotransact_ordertypes", Exp.EqColumns("galmeliotransact_estimates.estimatetypeid", "galmeliotransact_ordertypes.ordertypeid"))
				.LeftOuterJoin("unibase_series", Exp.EqColumns("unibase_series.seriesid", "galmeliotransact_estimates.seriesid"))
				.LeftOuterJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_estimates.lobid", "galmeliocmn_lobs.lobid"))
				.LeftOuterJoin("galmeliocrm_contacts salesperson", Exp.EqColumns("galmeliotransact_estimates.salespersonid", "salesperson.contactid"))
				.LeftOuterJoin("galmeliocrm_employees", Exp.EqColumns("galmeliotransact_estimates.salespersonid", "galmeliocrm_employees.employeeid"))
				.LeftOuterJoin("galmeliocrm_branches branches", Exp.EqColumns("branches.branchid", "galmeliotransact_estimates.branchid"))
				.LeftOuterJoin("galmeliocrm_branches branches_po", Exp.EqColumns("branches_po.branchid", "galmeliotransact_estimates.billingaddressid"))
				.LeftOuterJoin("galmeliocrm_companies", Exp.EqColumns("branches.companyid", "galmeliocrm_companies.companyid"))
				.LeftOuterJoin("galmeliocrm_companies cmpny_po", Exp.EqColumns("branches_po.companyid", "cmpny_po.companyid"))
				.LeftOuterJoin("unibasecmn_users", Exp.EqColumns("galmeliotransact_estimates.createdby", "unibasecmn_users.userid"))
				.LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliotransact_estimates.stageid", "unibase_stages.stageid"))
				.LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
				.LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_estimates.consultantid", "galmeliocrm_contacts.contactid"))
				.LeftOuterJoin("galmeliocrm_contacts orgcontact", Exp.EqColumns("galmeliotransact_estimates.orgcontactid", "orgcontact.contactid"))
				.LeftOuterJoin("galmeliotransact_paymentterms galmeliotransact_paymentterms_1", Exp.EqColumns("galmeliotransact_estimates.paymenttermid", "galmeliotransact_paymentterms_1.paymenttermid"))
				.LeftOuterJoin("galmeliocrm_contacts organization", Exp.EqColumns("organization.contactid", "galmeliotransact_estimates.organizationid"))
				.LeftOuterJoin("galmeliocrm_contactaddress shippingaddress", Exp.EqColumns("galmeliotransact_estimates.shippingaddressid", "shippingaddress.contactaddressid"))
				.LeftOuterJoin("galmeliocrm_contactaddress shipfromaddress", Exp.EqColumns("galmeliotransact_estimates.shipfromaddressid", "shipfromaddress.contactaddressid"))
				.LeftOuterJoin("galmeliocrm_contactaddress billingaddress", Exp.EqColumns("galmeliotransact_estimates.billingaddressid", "billingaddress.contactaddressid"))
				.LeftOuterJoin("galmeliocrm_contactaddress billfromaddress", Exp.EqColumns("galmeliotransact_estimates.branchid", "billfromaddress.contactaddressid"))

				;
		}
       

		/// <summary>
		/// Builds one wide row per estimate for printing, with values already formatted: dates as
		/// DD/MM/YYYY text, amounts at the roundoff scale, and amounts in words. Item quantities
		/// enter through a subquery that sums them per estimate, so many items never multiply the
		/// row. The join to orders on refestimateid, however, yields one row for each order that
		/// references the estimate, and the join from lead to contacts on refid can repeat rows in
		/// the same way. Every join is a left join, so an estimate with missing lookups still
		/// prints, with nulls in those columns. In itemamountinwords, replace is case-sensitive, so
		/// only the lowercase words dollars and cents that cash_words writes become rupees and
		/// paise. Across the GST number columns, an empty or null GSTIN prints as UnRegistered in
		/// fromgst and shipping_gstno but as Un Registered in billfrom_gstno and billto_gstno. The
		/// company image comes from the template when its URL is non-empty, otherwise from the
		/// company, with every tilde removed.
		/// </summary>
		public Select PrintQuery(SelectRequest srequest)
		{
			// A stored roundoff of 0 is replaced with 2 before use. For example, with roundoff 2,
			// a total of 1234.5678 prints as 1234.57.
			int settingRoundoff = srequest.Identity.GetSetting<int>("roundoff");
			settingRoundoff = settingRoundoff == 0 ? 2 : settingRoundoff;
			// The roundoff setting is spliced into numeric(18,n) casts and trunc calls as text, so
			// it must be a non-negative integer the database accepts as a scale. A stored 0 is
			// read as "unset" and becomes 2, so a real scale of zero cannot be chosen through this
			// setting.
			string[] columns = { "e.estimateno", "e.estimatename", "e.refno", "e.templateid", "lob.lobname",
"to_char(e.estimatedate, 'DD/MM/YYYY'::text) AS estimatedate", "e.description AS estimatedescription",

"e.totalamount::numeric(18," + settingRoundoff  + ") + e.scrapdiscountamount AS totalamount", "(e.totalamount-e.taxamount)::numeric(18," + settingRoundoff  + ") + e.scrapdiscountamount AS totalwithouttax",

"e.discountamount", "e.taxamount::numeric(18," + settingRoundoff  + ") AS taxamount", "e.advanceorder", "e.istaxinclusive",

"COALESCE(orgc.contactname,org.contactname) AS orgcontactname", "case when e.leadid=0 then org.contactname else conlead.contactname end as organizationname1", "case when e.leadid=0 then org.contactname else lead.organizationname end as organizationname",
"case when e.leadid=0 then ba.addressname else lead.addressname1 end AS billing_addressname",
"case when e.leadid=0 then ba.addressline1 else lead.addressline11 end AS billing_addressline1",
"case when e.leadid=0 then ba.addressline2 else lead.addressline12 end  AS billing_addressline2",
"case when e.leadid=0 then ba_c.cityname else lead_c.cityname end AS billing_cityname",
"case when e.leadid=0 then ba_s.statename else lead_s.statename end AS billing_statename",
"case when e.leadid=0 then ba_s.statecode else lead_s.statecode end AS billing_statecode",

"bfa_c.cityname AS billfrom_cityname", "bfa_s.statename AS billfrom_statename", "bfa_s.statecode AS billfrom_statecode", "ba_cn.phonenumber as billing_phone", "ba_ce.emailaddress AS billing_email", "sp.contactname AS salesperson_name",
"COALESCE(ce.emailaddress,''::character varying) AS salesperson_email",
"COALESCE(cn.phonenumber,'NA'::character varying) AS salesperson_phone",
"bfa.addressline1 as billfrom_addressline1", "bfa.addressline2 as billfrom_addressline2", "COALESCE(orgce.emailaddress,'NA'::character varying)  as spoc_emailaddress", "comp.companyname", "bfa.aliasname as branchname",
"case when (bfafromgst.gstinno = '' or bfafromgst.gstinno is null) then 'UnRegistered' else bfafromgst.gstinno end as fromgst",
"to_char(e.estimatevaliddate, 'DD/MM/YYYY'::text) AS estimatevaliddate",
"COALESCE(orgcph.phonenumber, 'NA'::character varying) as spoc_phone",
"CASE WHEN COALESCE(bfafromgst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE bfafromgst.gstinno END AS billfrom_gstno",
"CASE WHEN COALESCE(fromgst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE fromgst.gstinno END AS billto_gstno",
"galmeliotransact_contactdetails.panno AS contact_panno",
"galmeliotransact_contactdetails.gstno AS contact_gstno",
"CASE WHEN bfa_d.stateid = ba_d.stateid THEN trunc(e.taxamount / 2::numeric, " + settingRoundoff + ") ELSE 0::numeric END AS sgst",
"CASE WHEN bfa_d.stateid = ba_d.stateid THEN trunc(e.taxamount / 2::numeric, " + settingRoundoff + ") ELSE 0::numeric END AS cgst",
"CASE WHEN bfa_d.stateid <> ba_d.stateid THEN e.taxamount ELSE NULL::numeric END AS igst",
"e.totalamount - e.discountamount + e.scrapdiscountamount as assessableamount",
" e.totalamount+e.taxamount-e.discountamount as nettotal",
"replace(replace(cash_words(case when e.scrapdiscountamount <> 0 then e.totalamount + e.scrapdiscountamount  else e.totalamount end::money),'dollars','rupees'), 'cents', 'paise') as itemamountinwords",
"bnch.accountno", "cash_words((e.totalamount+e.taxamount-e.discountamount)::decimal) as totalamountinwords", "cash_words((e.totalamount+e.taxamount-e.discountamount)::decimal,e.currencyid) as totalamountinwords_currency", "bnch.ifsccode", "bnch.branchname as bankbranchname", "banks.bankname", "pt.paymenttermid", "pt.paymenttermname",
"ord.orderno", "ord.orderdate", "ba.zipcode as billingzipcode", "bfa.zipcode as branchzipcode", "e.branchid",
"case when templates.templateimageurl isnull or templates.templateimageurl ='' then regexp_replace(comp.imageurl, '~', '')  else regexp_replace(templates.templateimageurl,'~','') end as companyimageurl",
"quantity AS totalqty",
"coalesce(bnch.email, '') as branch_emailaddress", "coalesce(bnch.phone, '') as branch_phonenumber",
"e.proposeddelivery", "e.proposeddeliverytype",
"e.refdate", "e.description", "bfa.zipcode as billfrom_zipcode",
"e.scrapdiscountamount",
"to_char(e.expecteddeliverydate, 'DD/MM/YYYY'::text) AS expecteddeliverydate", "pt.terms",
"sa.addressname AS shipping_addressname", "sa.addressline1 AS shipping_addressline1", "sa.addressline2 AS shipping_addressline2", "sa.zipcode AS shipping_zipcode",
"sa_c.cityname AS shipping_cityname", "sa_s.statename AS shipping_statename",
"case when (sa_gst.gstinno = '' or sa_gst.gstinno is null) then 'UnRegistered' else sa_gst.gstinno end as shipping_gstno",
"sa_ce.emailaddress AS shipping_email", "sa_cn.phonenumber AS shipping_phone", "sa_s.statecode AS shipping_statecode",
"curr.currencyname", "coalesce(curr.shortcode, cmpny_curr.shortcode) as currency_shortcode", "created.contactname AS createdby_name", "COALESCE(createdemail.emailaddress,''::character varying) AS createdby_email", "COALESCE(createdphone.phonenumber,'NA'::character varying) AS createdby_phone", "ss.refstatusid", "s.stagename", "e.isnegotiate" };
		

			// The derived column bnchid picks the address used as bill-from and as bank branch:
			// for estimate types 7 and 12 it is the estimate's branchid, for every other type it
			// is the shipping address id. Both bfa (address, GST, state) and bnch (bank details,
			// branch email and phone) join on it, so changing this rule changes the seller block
			// and the bank block together.
			return new Select(tableName: "(select case when  estimatetypeid = 7 or estimatetypeid = 12 then branchid else  shippingaddressid end as bnchid, * from galmeliotransact_estimates) e")
				.Columns(columns)
				.LeftOuterJoin("galmeliocrm_contacts org", Exp.EqColumns("e.organizationid", "org.contactid"))
				.LeftOuterJoin("galmeliocrm_contacts orgc", Exp.EqColumns("e.orgcontactid", "orgc.contactid"))
				.LeftOuterJoin("(select sum(quantity) as quantity,estimateid from galmeliotransact_estimateitems group by estimateid) ei ", Exp.EqColumns("e.estimateid", "ei.estimateid"))
				.LeftOuterJoin("galmeliocrm_contacts sp", Exp.EqColumns("e.salespersonid", "sp.contactid"))
				.LeftOuterJoin("galmeliocrm_contactemails ce", Exp.EqColumns("sp.defaultemailid", "ce.contactemailid"))
				.LeftOuterJoin("galmeliocrm_contactemails orgce", Exp.EqColumns("orgc.defaultemailid", "orgce.contactemailid"))
				.LeftOuterJoin("galmeliocrm_contactnumbers orgcph", Exp.EqColumns("orgc.defaultnumberid", "orgcph.contactnumberid"))
				.LeftOuterJoin("galmeliocrm_contactnumbers cn", Exp.EqColumns("cn.contactnumberid", "sp.defaultnumberid"))
				.LeftOuterJoin("galmeliocrm_contactaddress ba", Exp.EqColumns("e.billingaddressid", "ba.contactaddressid"))
				.LeftOuterJoin("galmeliocrm_gstindetails  fromgst", Exp.EqColumns("fromgst.gstindetailid", "ba.gstindetailid"))
				.LeftOuterJoin("galmeliocrm_cities ba_c", Exp.EqColumns("ba_c.cityid", "ba.cityid"))
				.LeftOuterJoin("galmeliocrm_contacts ba_cnct", Exp.EqColumns("ba.contactid", "ba_cnct.contactid"))
				.LeftOuterJoin("galmeliocrm_contactemails ba_ce", Exp.EqColumns("ba_cnct.defaultemailid", "ba_ce.contactemailid"))
				.LeftOuterJoin("galmeliocrm_contactnumbers ba_cn", Exp.EqColumns("ba_cnct.defaultnumberid", "ba_cn.contactnumberid"))
				.LeftOuterJoin("galmeliocrm_districts ba_d", Exp.EqColumns("ba_d.districtid", "ba_c.districtid"))
				.LeftOuterJoin("galmeliocrm_states ba_s", Exp.EqColumns("ba_s.stateid", "ba_d.stateid"))
				.LeftOuterJoin("galmeliocrm_contactaddress bfa", Exp.EqColumns("e.bnchid", "bfa.contactaddressid"))
				.LeftOuterJoin("galmeliocrm_gstindetails  bfafromgst", Exp.EqColumns("bfafromgst.gstindetailid", "bfa.gstindetailid"))
				.LeftOuterJoin("galmeliocrm_cities bfa_c", Exp.EqColumns("bfa_c.cityid", "bfa.cityid"))
				.LeftOuterJoin("galmeliocrm_districts bfa_d", Exp.EqColumns("bfa_d.districtid", "bfa_c.districtid"))
				.LeftOuterJoin("galmeliocrm_states bfa_s", Exp.EqColumns("bfa_s.stateid", "bfa_d.stateid"))
				.LeftOuterJoin("galmeliocrm_branches bnch", Exp.EqColumns("e.bnchid", "bnch.branchid"))
				.LeftOuterJoin("galmeliocrm_companies comp", Exp.EqColumns("e.companyid", "comp.companyid"))
				.LeftOuterJoin("galmeliocommunications_templates templates", Exp.EqColumns("e.templateid", "templates.templateid"))
				.LeftOuterJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "bnch.branchid"))
                .LeftOuterJoin("galmeliotransact_contactdetails", Exp.EqColumns("org.contactid", "galmeliotransact_contactdetails.contactid"))
                .LeftOuterJoin("galmeliotransact_banks banks", Exp.EqColumns("bnch.bankid", "banks.bankid"))
				.LeftOuterJoin("galmeliotransact_paymentterms pt", Exp.EqColumns("e.paymenttermid", "pt.paymenttermid"))
				.LeftOuterJoin("galmeliotransact_orders ord", Exp.EqColumns("ord.refestimateid", "e.estimateid"))
				.LeftOuterJoin("galmeliocrm_contactaddress sa", Exp.EqColumns("e.shippingaddressid", "sa.contactaddressid"))
				.LeftOuterJoin("galmeliocrm_cities sa_c", Exp.EqColumns("sa_c.cityid", "sa.cityid"))
				.LeftOuterJoin("galmeliocrm_districts sa_d", Exp.EqColumns("sa_d.districtid", "sa_c.districtid"))
				.LeftOuterJoin("galmeliocrm_states sa_s", Exp.EqColumns("sa_s.stateid", "sa_d.stateid"))
				.LeftOuterJoin("galmeliocrm_contacts sa_cnct", Exp.EqColumns("sa.contactid", "sa_cnct.contactid"))
				.LeftOuterJoin("galmeliocrm_contactemails sa_ce", Exp.EqColumns("sa_cnct.defaultemailid", "sa_ce.contactemailid"))
				.LeftOuterJoin("galmeliocrm_contactnumbers sa_cn", Exp.EqColumns("sa_cnct.defaultnumberid", "sa_cn.contactnumberid"))
				.LeftOuterJoin("galmeliocrm_gstindetails sa_gst", Exp.EqColumns("sa.gstindetailid", "sa_gst.gstindetailid"))
				.LeftOuterJoin("unibase_currency curr", Exp.EqColumns("e.currencyid", "curr.currencyid"))
				.LeftOuterJoin("galmeliocmn_lobs lob", Exp.EqColumns("e.lobid", "lob.lobid"))
				.LeftOuterJoin("galmeliocrm_contacts created", Exp.EqColumns("e.createdby", "created.contactid"))
				.LeftOuterJoin("galmeliocrm_contactemails createdemail", Exp.EqColumns("created.defaultemailid", "createdemail.contactemailid"))
				.LeftOuterJoin("galmeliocrm_contactnumbers createdphone", Exp.EqColumns("created.defaultnumberid", "createdphone.contactnumberid"))
				.LeftOuterJoin("galmeliocrm_contacts cmpny_cnct", Exp.EqColumns("cmpny_cnct.contactid", "e.companyid"))
				.LeftOuterJoin("unibase_currency cmpny_curr", Exp.EqColumns("cmpny_curr.currencyid", "cmpny_cnct.currencyid"))

				.LeftOuterJoin("unibase_stages s", Exp.EqColumns("e.stageid", "s.stageid"))
				.LeftOuterJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
				.LeftOuterJoin("galmeliocrm_leads lead", Exp.EqColumns("lead.leadid", "e.leadid"))
				.LeftOuterJoin("galmeliocrm_cities lead_c", Exp.EqColumns("lead_c.cityid", "lead.cityid1"))
				.LeftOuterJoin("galmeliocrm_districts lead_d", Exp.EqColumns("lead_d.districtid", "lead_c.districtid"))
				.LeftOuterJoin("galmeliocrm_states lead_s", Exp.EqColumns("lead_s.stateid", "lead_d.stateid"))
				.LeftOuterJoin("galmeliocrm_contacts conlead", Exp.EqColumns("conlead.refid", "lead.leadid"))

				;
		}

		/// <summary>
		/// Returns every scope-of-work row without any filter or join. Narrowing the rows, such as
		/// by refid, is left to the request.
		/// </summary>
		public Select ScopeofWork(SelectRequest srequest)
		{
			// The column names are unqualified because only one table is read. Adding a join here
			// would require prefixing any names the joined table shares.
			string[] columns = { "groupname", "description1", "description2",  "description3", "description4", "refid", "scopeofworkid"};
			return new Select("galmeliotransact_scopeofwork").Columns(columns);
		}
	}

}	
