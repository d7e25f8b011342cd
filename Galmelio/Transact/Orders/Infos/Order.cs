/*
 * Holds one order's header values and builds the two SQL SELECTs that read orders from the
 * database. GetQuery returns one row per order with names resolved for display. PrintQuery returns
 * one row per order with every address, contact, company and amount already formatted as text for
 * a printed document. Both start from the orders table, read the caller's roundoff setting from
 * srequest.Identity and write that integer straight into the SQL as a decimal scale. Most
 * list-query column names match a property name here, ignoring case. GetDefaultSort and the
 * Property enum give the default order and the field names callers may sort and filter by.
 */
using System;
using System.Collections.Generic;

using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Infos;

using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Opportunities.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Automation.Infos;

namespace Galmelio.Transact.Orders.Infos
{
    /// <summary>
    /// Order extends BaseInfo and overrides its GetQuery. The properties below are plain
    /// auto-properties with no validation, so ids default to 0, strings and lists to null, and
    /// DateTime values to DateTime.MinValue until set.
    /// </summary>
    public class Order : BaseInfo, IInfo
    {
        /// <summary>
        /// GetQuery reads the type name through an inner join on this id, and its gstinno column
        /// depends on it. An order type id of 1 takes the shipping address's GST number, and any
        /// other id takes the ship-from address's.
        /// </summary>
        public int OrderTypeId { get; set; }
        public string OrderTypeName { get; set; }
        public long ShipFromAddressId { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        /// <summary>
        /// Uses the same bill-from-then-billing fallback as CompanyId, but applied to the name on
        /// its own. If the bill-from branch's company has no name, the name can come from the
        /// billing branch's company while CompanyId still points at the first.
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// GetQuery takes the company of the branch whose id equals the bill-from address id. Only
        /// when no such branch exists, or its company id is null, does it take the company of the
        /// branch whose id equals the billing address id. Example: bill-from id 7 matches branch 7
        /// with company 3, so CompanyId is 3 whatever the billing address is. With no branch 7 the
        /// billing-side branch decides, and with neither the column is null.
        /// </summary>
        public long CompanyId { get; set; }
        public long InstalledAppId { get; set; }
        /// <summary>
        /// Filled through an outer join, so it is null when OrgContactId matches no contact row.
        /// </summary>
        public string OrgContactName { get; set; }
        public string BranchName { get; set; }
        /// <summary>
        /// GetQuery fills this from the bill-from address (alias bfa), not from the branches table,
        /// using the same rule as BillFromAddressName: the alias when it is non-empty, otherwise
        /// the address name. With an alias '' and address name 'Head Office', both properties read
        /// 'Head Office'.
        /// </summary>
        public string ShipFromAddressName { get; set; }
        public long OrderId { get; set; }
        public string OrderNo { get; set; }
        public string RefNo { get; set; }
        public long OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public long OrgContactId { get; set; }
        public string LobName { get; set; }
        public string Lobs { get; set; }
        public DateTime OrderDate { get; set; }
        public string Notes { get; set; }
        public DateTime DueDate { get; set; }
        public long BillingAddressId { get; set; }
        /// <summary>
        /// GetQuery derives NetTotal from this together with TaxAmount, DiscountAmount and
        /// ScrapDiscountAmount. The raw value itself is selected unrounded.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public long LobId { get; set; }
        public DateTime CloseDate { get; set; }
        public DateTime RefDate { get; set; }
        public decimal Volume { get; set; }
        public long RefOrderId { get; set; }
        public long RefOpportunityId { get; set; }

        /// <summary>
        /// Selected raw by GetQuery. PrintQuery returns an HTML-escaped copy named orderdescription
        /// instead.
        /// </summary>
        public string Description { get; set; }
        public long BranchId { get; set; }
        public long InvoicedBy { get; set; }
        public DateTime InvoicedDate { get; set; }
        public int OrderStatusId { get; set; }
        public long SalesPersonId { get; set; }
        /// <summary>
        /// GetQuery uses the sales person's contact name and falls back to the alias name only when
        /// the contact name is null. An empty contact name is kept as is.
        /// </summary>
        public string SalesPersonName { get; set; }
        public string SystemNotes { get; set; }
        /// <summary>
        /// ShippingAddressName follows the alias-first rule in GetQuery; the ShippingAddress text
        /// property is not selected by either query.
        /// </summary>
        public long ShippingAddressId { get; set; }
        public string ShippingAddressName { get; set; }
        public string ShippingAddress { get; set; }
        public string BillingAddressName { get; set; }

        public int OrderModeId { get; set; }
        /// <summary>
        /// GetQuery turns a null RefId into an empty string.
        /// </summary>
        public string RefId { get; set; }
        public long PriceCodeId { get; set; }
        public string PriceCodeName { get; set; }
        public long DecidedBy { get; set; }
        public bool PriorityOrder { get; set; }
        public bool AdvanceOrder { get; set; }
        public bool FutureOrder { get; set; }
        /// <summary>
        /// GetQuery reads a null stored value as false.
        /// </summary>
        public bool CFormNoRequired { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public string StageName { get; set; }
        /// <summary>
        /// GetQuery turns a null template id into 0. PrintQuery uses the template's image in place
        /// of the company image when the template has a non-empty one.
        /// </summary>
        public long TemplateId { get; set; }
        public DateTime ProposedDeliveryDate { get; set; }
        public DateTime ExpectedDeliveryDate { get; set; }
        public long PaymentTermId { get; set; }
        public string PaymentTermName { get; set; }
        public bool IsTaxInclusive { get; set; }
        public long ConsultantId { get; set; }
        public string RefGuid { get; set; }
        public DateTime FutureOrderDate { get; set; }
        public DateTime AdvanceOrderDate { get; set; }
        public int PaymentMethodId { get; set; }

        public int InventoryApplyType { get; set; }

        public int ProposedDelivery { get; set; }

        public int ProposedDeliveryType { get; set; }
        /// <summary>
        /// GetQuery turns a null scrap discount into 0, and every total built from it adds the
        /// amount. Example: total 100, tax 18, discount 10 and scrap 5 give a NetTotal of 113.00 at
        /// the default scale.
        /// </summary>
        public decimal ScrapDiscountAmount { get; set; }
        public long PriceListId { get; set; }
        public string Terms { get; set; }
        public long BillFromAddressId { get; set; }
        public string BillFromAddressName { get; set; }

        /// <summary>
        /// These typed values sit beside the integer OrderTypeId and OrderModeId. GetQuery selects
        /// no column named ordertype or ordermode.
        /// </summary>
        public OrderType OrderType { get; set; }
        public InvoiceMode OrderMode { get; set; }

        /// <summary>
        /// GetQuery selects a stageid column and no orderstageid column.
        /// </summary>
        public long OrderStageId { get; set; }
        /// <summary>The order's stage (column stageid, Property.StageId).</summary>
        public long StageId { get; set; }
        public bool IsSeperateExcise { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// Comes from the stage status of the order's stage. Both joins are outer, so an order
        /// without a stage, or a status without a ref status id, reads 0.
        /// </summary>
        public int RefStatusId { get; set; }
        /// <summary>
        /// Permission entries are keyed by name. Nothing in this class fills them.
        /// </summary>
        public Dictionary<string, string> Permissions { get; set; }

        public bool IsMultipleLobs { get; set; }
        public long TagGroupId { get; set; }
        public long OrganizationTypeId { get; set; }
        /// <summary>
        /// Prices and tax settings such as CompositePriceType and CalculateTax are carried for the
        /// caller; GetQuery does not select them.
        /// </summary>
        public CompositePriceType CompositePriceType { get; set; }
        public bool CalculateTax { get; set; }
        public bool ExpandItemSettings { get; set; }
        public bool OrderDateConfiguration { get; set; }
        public bool CategoryItemSettings { get; set; }
        public long AdvancePriceCodeId { get; set; }
        public long OrganizationAddressId { get; set; }

        /// <summary>
        /// Neither query selects series settings or series lists; only SeriesId and SeriesName are
        /// loaded.
        /// </summary>
        public List<SeriesSetting> SeriesSettings { get; set; }

        public List<Series> SeriesList { get; set; }
        public string BranchShortCode { get; set; }
        public string WarehouseShortCode { get; set; }
        public long CountryId { get; set; }
        /// <summary>
        /// GetQuery loads IsPointsOrder, but neither query selects IsCashCustomer, LoyaltyPoints or
        /// the leverage fields.
        /// </summary>
        public bool IsCashCustomer { get; set; }
        public decimal LoyaltyPoints { get; set; }
        public bool IsPointsOrder { get; set; }
        public decimal LeveragePercent { get; set; }
        public bool IsLeverageApplied { get; set; }
        /// <summary>
        /// Item lists are not loaded by either query and stay null until a caller fills them.
        /// </summary>
        public List<OrderItem> OrderItems { get; set; }
        public List<EstimateItem> EstimateItems { get; set; }
        public List<OpportunityItem> OpportunityItems { get; set; }

        /// <summary>
        /// SourceName comes through an outer join on this id, so it is null for an order whose
        /// source id matches no source row.
        /// </summary>
        public long RefSourceId { get; set; }
        public string SourceName { get; set; }
        public long AddressId { get; set; }
        public long OpportunityType { get; set; }
        public bool ManualNumbering { get; set; }
        public string Name { get; set; }
        public bool IsIndent { get; set; }

        /// <summary>
        /// CurrencyName comes through an outer join, so it is null when the currency id matches no
        /// currency row. The list query also selects a currency_shortcode column that defaults to
        /// an empty string and has no property declared in this class.
        /// </summary>
        public long CurrencyId { get; set; }
        public decimal FromCurrencyValue { get; set; }
        public decimal ToCurrencyValue { get; set; }
        /// <summary>
        /// ConversionRate is read straight from the order row. NetTotal is computed and rounded in
        /// SQL rather than from the C# fields, and CurrencyValue defaults to 'INR' when the order
        /// has no currency.
        /// </summary>
        public decimal ConversionRate { get; set; }
        public string FromCurrencyName { get; set; }
        public string ToCurrencyName { get; set; }
        /// <summary>
        /// Only the scrap amount is wrapped in COALESCE in the SQL sum, so a null TotalAmount,
        /// TaxAmount or DiscountAmount makes the whole NetTotal null. Example: total 99.999 with no
        /// tax, discount or scrap gives round(99.999, 2) = 100.00 at the default scale.
        /// </summary>
        public decimal NetTotal { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyValue { get; set; }

        public string OperatorType { get; set; }

        /// <summary>
        /// GetQuery returns the text 'UnRegistered' when the shipping address has no GST detail row
        /// or its number is empty. A value loaded by that query is therefore never null or empty.
        /// </summary>
        public string Shipping_GSTNo { get; set; }

        /// <summary>
        /// Same rule as Shipping_GSTNo, applied to the ship-from address.
        /// </summary>
        public string ShipFrom_GSTNo { get; set; }

        /// <summary>
        /// This value gets no 'UnRegistered' substitute and can be null or empty. Which address
        /// supplies it depends on OrderTypeId.
        /// </summary>
        public string GSTInNo { get; set; }

        public long OrganizationInstalledAppId { get; set; }

        /// <summary>
        /// 0 when the order has no stage, since the stage join is outer and the index is coalesced.
        /// </summary>
        public int StageIndex { get; set; }

        /// <summary>
        /// Read from the organization contact joined on OrganizationId.
        /// </summary>
        public string GlobalCIN { get; set; }

        public bool IsFullyDispatch { get; set; }

        public bool IsVerified { get; set; }

        /// <summary>
        /// Null when the order has no stage or the stage has no matching status row.
        /// </summary>
        public string StageStatusName { get; set; }
        
        /// <summary>
        /// StageReasonName is the reason text of the joined stage reason row, while Reason is the
        /// order's own reason column. The two are loaded separately and need not agree.
        /// </summary>
        public long StageReasonId { get; set; }
        public string StageReasonName { get; set; }
        
        public string Reason { get; set; }

        /// <summary>
        /// Selected without a table prefix in GetQuery; PrintQuery reads it as o.ordername.
        /// </summary>
        public string OrderName { get; set; }

        /// <summary>
        /// Name of the view the framework reads orders from. The list and print queries below build
        /// their own SELECTs against the base orders table instead.
        /// </summary>
        public virtual string __TableName
        {
            get
            {
                // Because the property is virtual, a derived class can point the framework at a
                // different view by overriding this getter.
                return "vw_GalmelioTransact_OrdersInfo";
            }
        }

        /// <summary>
        /// Builds the list query: one row per order, with names resolved for its type, series, line
        /// of business, stage, parties, addresses, tax numbers and currency.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery(SelectRequest srequest)
        {
            // A roundoff setting of 0, which is also what an unset integer setting reads as, is
            // replaced by 2 decimal places. Any other value, including a negative one, is passed
            // to round() as it is.
            var orderCurRounding = srequest.Identity.GetSetting<int>("roundoff");
            // Example: a setting of 3 puts round(..., 3) into the SQL, and a setting of 0 puts
            // round(..., 2).
            orderCurRounding = (orderCurRounding == 0) ? 2 : orderCurRounding;
            // Address names in the list prefer the alias. COALESCE turns a null alias into an
            // empty string, and an empty alias falls back to the address name. Example: alias null
            // with name 'Depot' gives 'Depot', while alias 'North' with name 'Depot' gives
            // 'North'. The branches joined as bnch and bnch_po are matched on the bill-from and
            // billing address ids, not on o.branchid.
            var cols = new string[] { "o.orderid", "o.orderno", "o.ispointsorder", "o.refno", "l.lobname", "ot.ordertypename", "o.orderdate", "ot.ordertypeid",
                "o.orderstatusid", "o.notes", "o.duedate", "o.billingaddressid", "o.totalamount", "o.lobid", "o.closedate", "o.refdate", "o.volume", "o.reforderid",
                "o.description", "o.branchid", "o.shippingaddressid", "o.salespersonid", "COALESCE(sp.contactname, sp.aliasname) AS salespersonname" , "o.discountamount"
                , "o.taxamount", "o.orgcontactid", "orgc.contactname as orgcontactname", "o.priorityorder", "o.advanceorder", "o.futureorder", "o.proposeddeliverydate",
                "o.expecteddeliverydate", "coalesce(o.templateid, 0) as templateid" , "o.paymenttermid", "o.istaxinclusive", "pt.paymenttermname", "o.refguid", "COALESCE(o.cformnorequired, false) AS cformnorequired", "o.ordermodeid",
                "o.systemnotes", "COALESCE(bnch.companyid, bnch_po.companyid) AS companyid", "o.futureorderdate", "o.advanceorderdate", "o.paymentmethodid", "o.proposeddelivery", "o.proposeddeliverytype",
                "COALESCE(o.scrapdiscountamount, 0::numeric) AS scrapdiscountamount", "o.pricelistid", "o.consultantid", "COALESCE(o.stageid, 0::bigint) AS stageid", "st.stagename", "o.createdby",
                "o.expirydate", "st.stagestatusid", "ss.stagestatusname", "l.shortcode", "o.shipfromaddressid", "s.seriesname", "o.seriesid", "COALESCE(cmp.companyname, cmp_po.companyname) AS companyname",
                "o.refopportunityid", "o.refestimateid", "o.terms", "o.deviceid", "o.installedappid","o.organizationid","o.organizationid AS accountid", "org.contactname AS organizationname", "CASE WHEN COALESCE(sa.aliasname, ''::character varying)::text = ''::text THEN sa.addressname ELSE sa.aliasname END AS shippingaddressname",
                "CASE WHEN COALESCE(ba.aliasname, ''::character varying)::text = ''::text THEN ba.addressname ELSE ba.aliasname END AS billingaddressname",
                "CASE WHEN COALESCE(sfa.aliasname, ''::character varying)::text = ''::text THEN sfa.addressname ELSE sfa.aliasname END AS shipfromaddressname",
                "CASE WHEN COALESCE(bfa.aliasname, ''::character varying)::text = ''::text THEN bfa.addressname ELSE bfa.aliasname END AS branchname", "o.division",
                "COALESCE(ss.refstatusid, 0) as refstatusid", "o.billfromaddressid AS billfromaddressid",
                "CASE WHEN COALESCE(bfa.aliasname, ''::character varying)::text = ''::text THEN bfa.addressname ELSE bfa.aliasname END AS billfromaddressname",
                "COALESCE(st.stageindex, 0) as stageindex", "COALESCE(o.refid, '') AS refid" , "o.versionguid", "o.refsourceid", "src.sourcename", "o.name", "o.isindent" ,
                "o.createddate", "o.lastupdateddate", "o.currencyid", "o.conversionrate", "o.operatortype", "curr.currencyname" ,"coalesce(curr.shortcode,'') as currency_shortcode", "coalesce(curr.currencyvalue, 'INR') as currencyvalue"
                ,"round(TotalAmount + TaxAmount - DiscountAmount + COALESCE(ScrapDiscountAmount, 0), " + orderCurRounding.ToString() + "):: decimal as nettotal" , "case when o.ordertypeid=1 then sa_gst.gstinno else sfa_gst.gstinno end as gstinno"
                ,"case when (sa_gst.gstinno = '' or sa_gst.gstinno is null) then 'UnRegistered' else sa_gst.gstinno end as shipping_gstno"
                ,"case when (sfa_gst.gstinno = '' or sfa_gst.gstinno is null) then 'UnRegistered' else sfa_gst.gstinno end as shipfrom_gstno"
                , "org.globalcin", "o.isfullydispatch", "o.stagereasonid", "o.reason", "sr.reason as stagereasonname", "ordername"};
            // Inner joins (order type, series, line of business, sales person, organization and
            // all four addresses) drop any order whose row is missing a match, so an order with an
            // address id of zero never appears in this list. Stage and stage status are outer
            // joins. The COALESCE on stageid in the column list only affects the selected value,
            // not the join.
            return new Unibase.Data.Sql.Select("galmeliotransact_orders o").Columns(cols)
                .InnerJoin("galmeliotransact_ordertypes ot", Exp.EqColumns("o.ordertypeid", "ot.ordertypeid"))
                .InnerJoin("unibase_series s", Exp.EqColumns("s.seriesid", "o.seriesid"))
                .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("o.lobid", "l.lobid"))
                .InnerJoin("galmeliocrm_contacts sp", Exp.EqColumns("o.salespersonid", "sp.contactid"))
                .LeftOuterJoin("unibase_stages st", Exp.EqColumns("o.stageid", "st.stageid"))
                .LeftOuterJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "st.stagestatusid"))
                .LeftOuterJoin("galmeliotransact_paymentterms pt", Exp.EqColumns("o.paymenttermid", "pt.paymenttermid"))
                .InnerJoin("galmeliocrm_contacts org", Exp.EqColumns("org.contactid", "o.organizationid"))
                .InnerJoin("galmeliocrm_contactaddress sa", Exp.EqColumns("o.shippingaddressid", "sa.contactaddressid"))
                .InnerJoin("galmeliocrm_contactaddress sfa", Exp.EqColumns("o.shipfromaddressid", "sfa.contactaddressid"))
                .InnerJoin("galmeliocrm_contactaddress ba", Exp.EqColumns("o.billingaddressid", "ba.contactaddressid"))
                .InnerJoin("galmeliocrm_contactaddress bfa", Exp.EqColumns("o.billfromaddressid", "bfa.contactaddressid"))
                .LeftOuterJoin("unibase_sources src", Exp.EqColumns("o.refsourceid", "src.sourceid"))
                .LeftOuterJoin("galmeliocrm_contacts orgc", Exp.EqColumns("o.orgcontactid", "orgc.contactid"))
                .LeftOuterJoin("galmeliocrm_branches bnch", Exp.EqColumns("bnch.branchid", "o.billfromaddressid"))
                .LeftOuterJoin("galmeliocrm_branches bnch_po", Exp.EqColumns("bnch_po.branchid", "o.billingaddressid"))
                .LeftOuterJoin("galmeliocrm_companies cmp", Exp.EqColumns("bnch.companyid", "cmp.companyid"))
                .LeftOuterJoin("galmeliocrm_companies cmp_po", Exp.EqColumns("bnch_po.companyid", "cmp_po.companyid"))
                .LeftOuterJoin("galmeliocrm_contacts cnslt", Exp.EqColumns("o.consultantid", "cnslt.contactid"))
                .LeftOuterJoin("galmeliotransact_paymentterms ivs", Exp.EqColumns("o.invoicescheduleid", "ivs.paymenttermid"))
                .LeftOuterJoin("unibase_currency curr", Exp.EqColumns("o.currencyid", "curr.currencyid"))
                .LeftOuterJoin("galmeliocrm_gstindetails sa_gst", Exp.EqColumns("sa.gstindetailid" , "sa_gst.gstindetailid"))
                .LeftOuterJoin("galmeliocrm_gstindetails sfa_gst", Exp.EqColumns("sfa.gstindetailid", "sfa_gst.gstindetailid"))
                .LeftOuterJoin("unibase_stagereasons sr", Exp.EqColumns("sr.stagereasonid", "o.stagereasonid"));
        }

        /// <summary>
        /// Builds the print query. It is separate from GetQuery and joins the branch through
        /// o.branchid, so branch and company details can differ from the ones shown in the list.
        /// </summary>
        public Unibase.Data.Sql.Select PrintQuery(SelectRequest srequest)
        {
            // PrintQuery repeats the roundoff rule, and here the value is also the scale of the
            // numeric(18, n) casts on totalamount and taxamount. Example: at scale 2, 1234.567
            // prints as 1234.57, and a value with more than 16 digits before the point makes the
            // cast fail. The net amount in words uses the same formula as the list query's
            // nettotal. itemamountinwords spells the scrap-adjusted total after casting it to
            // money and replacing 'dollars' with 'rupees' and 'cents' with 'paise'.
            var orderCurRounding = srequest.Identity.GetSetting<int>("roundoff");
            // The description escapes '&' first, so the '&lt;' and '&gt;' produced next are not
            // escaped again: 'a<b', a newline and 'c' print as 'a&lt;b<br/>c'. When
            // ScrapDiscountAmount is null, 'ScrapDiscountAmount <> 0' is not true, so
            // TotalAmountWithScrap and assessableamount take their non-scrap branch.
            // regexp_replace without a flag removes only the first '~', so '~/img/logo.png'
            // becomes '/img/logo.png'. The creator contact and the company's contact row are inner
            // joins, so an order lacking either is left out of the print result.
            orderCurRounding = (orderCurRounding == 0) ? 2 : orderCurRounding;
            // Dates are printed as DD/MM/YYYY text, so callers get strings rather than date
            // values. Newlines in the description become <br/> so the description renders as HTML
            // line breaks.
            var cols = new string[] { "o.orderno", "o.ordername", "o.refno", "o.terms", "to_char(o.orderdate, 'DD/MM/YYYY'::text) AS orderdate", "to_char(o.expecteddeliverydate, 'DD/MM/YYYY'::text) AS expecteddeliverydate",
                "replace(replace(replace(replace(o.description, '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), chr(10), '<br/>') AS orderdescription", "o.scrapdiscountamount", "o.totalamount::numeric(18," + orderCurRounding.ToString() + ") AS totalamount", "o.discountamount", "o.taxamount::numeric(18," + orderCurRounding.ToString() + ") AS taxamount",
                "o.advanceorder", "orgc.contactname AS orgcontactname", "COALESCE(org.contactname, orgc.contactname) AS organizationname", "ba.addressname AS billing_addressname", "ba.addressline1 AS billing_addressline1", "ba.addressline2 AS billing_addressline2",
                "ba.zipcode AS billing_zipcode", "ba_c.cityname AS billing_cityname", "ba_s.statename AS billing_statename", "case when (ba_gst.gstinno = '' or ba_gst.gstinno is null) then 'UnRegistered' else ba_gst.gstinno end as billing_gstno", "ba_ce.emailaddress AS billing_email", "ba_cn.phonenumber AS billing_phone", "ba_s.statecode AS billing_statecode", "bfa.addressname AS billfrom_addressname",
                "bfa.addressline1 AS billfrom_addressline1", "bfa.addressline2 AS billfrom_addressline2",
                "bfa.zipcode AS billfrom_zipcode", "bfa_c.cityname AS billfrom_cityname", "bfa_s.statename AS billfrom_statename", "case when (bfa_gst.gstinno = '' or bfa_gst.gstinno is null) then 'UnRegistered' else bfa_gst.gstinno end as billfrom_gstno", "bfa_ce.emailaddress AS billfrom_email", "bfa_cn.phonenumber AS billfrom_phone",
                "bfa_s.statecode AS billfrom_statecode", "sa.addressname AS shipping_addressname", "sa.addressline1 AS shipping_addressline1", "sa.addressline2 AS shipping_addressline2", "sa.zipcode AS shipping_zipcode",
                "sa_c.cityname AS shipping_cityname", "sa_s.statename AS shipping_statename", "case when (sa_gst.gstinno = '' or sa_gst.gstinno is null) then 'UnRegistered' else sa_gst.gstinno end as shipping_gstno", "sa_ce.emailaddress AS shipping_email", "sa_cn.phonenumber AS shipping_phone", "sa_s.statecode AS shipping_statecode",
                "sfa.addressname AS shipfrom_addressname", "sfa.addressline1 AS shipfrom_addressline1", "sfa.addressline2 AS shipfrom_addressline2", "sfa.zipcode AS shipfrom_zipcode",
                "sfa_c.cityname AS shipfrom_cityname", "sfa_s.statename AS shipfrom_statename", "case when (sfa_gst.gstinno = '' or sfa_gst.gstinno is null) then 'UnRegistered' else sfa_gst.gstinno end as shipfrom_gstno", "sfa_ce.emailaddress AS shipfrom_email", "sfa_cn.phonenumber AS shipfrom_phone",
                "sfa_s.statecode AS shipfrom_statecode", "sp.contactname AS salesperson_name", "ce.emailaddress AS salesperson_email", "cn.phonenumber AS salesperson_phone", "cb.contactname AS createdby_name",
                "cb_ce.emailaddress AS createdby_email", "cb_cn.phonenumber AS createdby_phone", "COALESCE(orgc_phnno.phonenumber, ''::text) AS orgcontact_phonenumber", "comp.companyname",
                "case when (comp_ce.emailaddress = '' or comp_ce.emailaddress is null) then 'NA' else comp_ce.emailaddress end as companyemail", "ca.gstno AS fromgst", "o.istaxinclusive", "o.ordermodeid",
                "case when ScrapDiscountAmount <> 0 then TotalAmount + ScrapDiscountAmount  else TotalAmount end  as TotalAmountWithScrap", "case when ScrapDiscountAmount <> 0 then TotalAmount - DiscountAmount + ScrapDiscountAmount else TotalAmount - DiscountAmount end as assessableamount",
                "TotalAmount - DiscountAmount as amountwithdiscount", "TotalAmount - DiscountAmount + TaxAmount as amountwithdiscountandtax", "TotalAmount - DiscountAmount + TaxAmount + COALESCE(ScrapDiscountAmount, 0) as amountwithdiscount_tax_scrap", "replace(replace(cash_words(case when ScrapDiscountAmount <> 0 then TotalAmount + ScrapDiscountAmount  else TotalAmount end::money),'dollars','rupees'), 'cents', 'paise') as itemamountinwords", "cash_words(round(TotalAmount + TaxAmount - DiscountAmount + COALESCE(ScrapDiscountAmount, 0)," + orderCurRounding.ToString() + "):: decimal) as itemamountinwords_ind", "cash_words(round(TotalAmount + TaxAmount - DiscountAmount + COALESCE(ScrapDiscountAmount, 0)," + orderCurRounding.ToString() + "):: decimal, o.currencyid) as itemamountinwords_currency",
                "COALESCE(ls.logoimageurl,'') as logoimageurl", "case when tmpl.templateimageurl is null or tmpl.templateimageurl ='' then regexp_replace(comp.imageurl, '~', '')  else regexp_replace(tmpl.templateimageurl,'~','') end as companyimageurl", "org.globalcin", "pt.paymenttermname", "o.paymenttermid",
                "coalesce(bnch.email, '') as branch_emailaddress", "coalesce(bnch.phone, '') as branch_phonenumber", "coalesce(ca.aliasname, ca.addressname) as branchname", "o.currencyid", "o.conversionrate","to_char(o.refdate, 'DD/MM/YYYY'::text) as refdate", "o.operatortype", "curr.currencyname",  "coalesce(curr.shortcode, cmpny_curr.shortcode) as currency_shortcode" , "l.lobname"
            };
            // In print, the city join for each of the four addresses is an inner join, while
            // district and state are outer joins. An address without a city therefore drops the
            // whole order from the print result, and a city without a district leaves only the
            // state name and code empty.
            return new Unibase.Data.Sql.Select("galmeliotransact_orders o").Columns(cols)
                .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("o.lobid", "l.lobid"))
                .InnerJoin("galmeliocrm_contacts org", Exp.EqColumns("o.organizationid", "org.contactid"))
                .LeftOuterJoin("galmeliocommunications_templates tmpl", Exp.EqColumns("o.templateid", "tmpl.templateid"))
                .LeftOuterJoin("galmeliotransact_paymentterms pt", Exp.EqColumns("pt.paymenttermid", "o.paymenttermid"))
                .LeftOuterJoin("galmeliocrm_contacts orgc", Exp.EqColumns("o.orgcontactid", "orgc.contactid"))
                .InnerJoin("galmeliocrm_contacts sp", Exp.EqColumns("o.salespersonid", "sp.contactid"))
                .LeftOuterJoin("galmeliocrm_contactemails ce", Exp.EqColumns("sp.defaultemailid", "ce.contactemailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers cn", Exp.EqColumns("cn.contactnumberid", "sp.defaultnumberid"))
                .InnerJoin("galmeliocrm_contacts cb", Exp.EqColumns("o.createdby", "cb.contactid"))
                .LeftOuterJoin("galmeliocrm_contactemails cb_ce", Exp.EqColumns("cb_ce.contactemailid", "cb.defaultemailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers cb_cn", Exp.EqColumns("cb_cn.contactnumberid", "cb.defaultnumberid"))
                .InnerJoin("galmeliocrm_contactaddress ba", Exp.EqColumns("o.billingaddressid", "ba.contactaddressid"))
                .InnerJoin("galmeliocrm_cities ba_c", Exp.EqColumns("ba_c.cityid", "ba.cityid"))
                .LeftOuterJoin("galmeliocrm_districts ba_d", Exp.EqColumns("ba_d.districtid", "ba_c.districtid"))
                .LeftOuterJoin("galmeliocrm_states ba_s", Exp.EqColumns("ba_s.stateid", "ba_d.stateid"))
                .LeftOuterJoin("galmeliocrm_contacts ba_cnct", Exp.EqColumns("ba.contactid", "ba_cnct.contactid"))
                .LeftOuterJoin("galmeliocrm_contactemails ba_ce", Exp.EqColumns("ba_cnct.defaultemailid", "ba_ce.contactemailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers ba_cn", Exp.EqColumns("ba_cnct.defaultnumberid", "ba_cn.contactnumberid"))
                .InnerJoin("galmeliocrm_contactaddress bfa", Exp.EqColumns("o.billfromaddressid", "bfa.contactaddressid"))
                .InnerJoin("galmeliocrm_cities bfa_c", Exp.EqColumns("bfa_c.cityid", "bfa.cityid"))
                .LeftOuterJoin("galmeliocrm_districts bfa_d", Exp.EqColumns("bfa_d.districtid", "bfa_c.districtid"))
                .LeftOuterJoin("galmeliocrm_states bfa_s", Exp.EqColumns("bfa_s.stateid", "bfa_d.stateid"))
                .LeftOuterJoin("galmeliocrm_contacts bfa_cnct", Exp.EqColumns("bfa.contactid", "bfa_cnct.contactid"))
                .LeftOuterJoin("galmeliocrm_contactemails bfa_ce", Exp.EqColumns("bfa_cnct.defaultemailid", "bfa_ce.contactemailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers bfa_cn", Exp.EqColumns("bfa_cnct.defaultnumberid", "bfa_cn.contactnumberid"))
                .InnerJoin("galmeliocrm_contactaddress sa", Exp.EqColumns("o.shippingaddressid", "sa.contactaddressid"))
                .InnerJoin("galmeliocrm_cities sa_c", Exp.EqColumns("sa_c.cityid", "sa.cityid"))
                .LeftOuterJoin("galmeliocrm_districts sa_d", Exp.EqColumns("sa_d.districtid", "sa_c.districtid"))
                .LeftOuterJoin("galmeliocrm_states sa_s", Exp.EqColumns("sa_s.stateid", "sa_d.stateid"))
                .LeftOuterJoin("galmeliocrm_contacts sa_cnct", Exp.EqColumns("sa.contactid", "sa_cnct.contactid"))
                .LeftOuterJoin("galmeliocrm_contactemails sa_ce", Exp.EqColumns("sa_cnct.defaultemailid", "sa_ce.contactemailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers sa_cn", Exp.EqColumns("sa_cnct.defaultnumberid", "sa_cn.contactnumberid"))
                .InnerJoin("galmeliocrm_contactaddress sfa", Exp.EqColumns("o.shipfromaddressid", "sfa.contactaddressid"))
                .InnerJoin("galmeliocrm_cities sfa_c", Exp.EqColumns("sfa_c.cityid", "sfa.cityid"))
                .LeftOuterJoin("galmeliocrm_districts sfa_d", Exp.EqColumns("sfa_d.districtid", "sfa_c.districtid"))
                .LeftOuterJoin("galmeliocrm_states sfa_s", Exp.EqColumns("sfa_s.stateid", "sfa_d.stateid"))
                .LeftOuterJoin("galmeliocrm_contacts sfa_cnct", Exp.EqColumns("sfa.contactid", "sfa_cnct.contactid"))
                .LeftOuterJoin("galmeliocrm_contactemails sfa_ce", Exp.EqColumns("sfa_cnct.defaultemailid", "sfa_ce.contactemailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers sfa_cn", Exp.EqColumns("sfa_cnct.defaultnumberid", "sfa_cn.contactnumberid"))
                .InnerJoin("galmeliocrm_branches bnch", Exp.EqColumns("o.branchid", "bnch.branchid"))
                .InnerJoin("galmeliocrm_companies comp", Exp.EqColumns("bnch.companyid", "comp.companyid"))
                .InnerJoin("galmeliocrm_contacts comp_c", Exp.EqColumns("comp.companyid", "comp_c.contactid"))
                .LeftOuterJoin("galmeliocrm_contactemails comp_ce", Exp.EqColumns("comp_c.defaultemailid", "comp_ce.contactemailid"))
                .LeftOuterJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "bnch.branchid"))
                .LeftOuterJoin("galmeliocrm_gstindetails ba_gst", Exp.EqColumns("ba.gstindetailid", "ba_gst.gstindetailid"))
                .LeftOuterJoin("galmeliocrm_gstindetails bfa_gst", Exp.EqColumns("bfa.gstindetailid", "bfa_gst.gstindetailid"))
                .LeftOuterJoin("galmeliocrm_gstindetails sa_gst", Exp.EqColumns("sa.gstindetailid", "sa_gst.gstindetailid"))
                .LeftOuterJoin("galmeliocrm_gstindetails sfa_gst", Exp.EqColumns("sfa.gstindetailid", "sfa_gst.gstindetailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers orgc_phnno", Exp.EqColumns("orgc.defaultnumberid", "orgc_phnno.contactnumberid"))
                .LeftOuterJoin("unibasecmn_users u", Exp.EqColumns("o.createdby", "u.userid"))
                .LeftOuterJoin("unibasethemes_themes t", Exp.EqColumns("u.themeid", "t.themeid"))
                .LeftOuterJoin("unibasethemes_layoutsettings ls", Exp.EqColumns("ls.layoutid", "t.layoutid"))
                .LeftOuterJoin("unibase_currency curr", Exp.EqColumns("o.currencyid", "curr.currencyid"))
                .LeftOuterJoin("galmeliocrm_contacts cmpny_cnct", Exp.EqColumns("cmpny_cnct.contactid", "o.companyid"))
                .LeftOuterJoin("unibase_currency cmpny_curr", Exp.EqColumns("cmpny_curr.currencyid", "cmpny_cnct.currencyid"));
        }

        /// <summary>
        /// By default the newest orders come first, since a higher OrderId means a later insert
        /// only if ids are assigned in increasing order.
        /// </summary>
        public virtual SortList GetDefaultSort() { return new SortList { new Sort("OrderId", Unibase.Data.Enums.SortOrder.Descending) }; }
        /// <summary>
        /// These names identify sortable and filterable properties and are matched by name. Some
        /// entries, such as TenantId, StageColorCode and RecurringOpportunity, have no matching
        /// property on this class.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// Members are numbered by position, so inserting a name in the middle changes the
            /// numeric value of every later member. Any stored or compared integer value would then
            /// name a different field, while appending keeps existing values.
            /// </summary>
            OrderId, OrderNo, RefNo, OrganizationId, OrganizationName, OrgContactId, LobName, OrderTypeName, OrderDate, OrderTypeId, Notes, DueDate,
            BillingAddressId, TotalAmount, LobId, CloseDate, StageId,
            RefDate, Volume, RefOrderId, Description, BranchId, TenantId, InvoicedBy, InvoicedDate, OrderStatusId, SalesPersonId, SystemNotes, ShippingAddressId, ShippingAddressName, OrderModeId, RefId,
            PriceCodeId, DecidedBy, PriorityOrder, AdvanceOrder, FutureOrder, DiscountAmount, TaxAmount, StageName, StageColorCode, StageShortCode, TemplateId,
            ProposedDeliveryDate, ExpectedDeliveryDate, PaymentTermId, PaymentTermName, IsTaxInclusive, RefGuid, FutureOrderDate, AdvanceOrderDate, PaymentMethodId, ProposedDelivery, ProposedDeliveryType,
            ScrapDiscountAmount, PriceListId, Terms, RecurringOpportunity, RefEstimateId, RefOpportunityId, SeriesId, IsPointsOrder,VersionGuid,OrderName,
            /// <summary>
            /// C# enum names are case-sensitive, so these upper-case names are separate members
            /// from OrderStatusId, OrderTypeId, OrderDate and LobName, each with its own value.
            /// </summary>
            SalesAgentVersionGuid, // OrderManager
            ORDERSTATUSID, // OrderManager
            ORDERTYPEID, // OrderManager
            ORDERDATE, // OrderManager
            LOBNAME // OrderManager
        }
    }
}
