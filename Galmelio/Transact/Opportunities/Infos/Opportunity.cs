/*
 * Read model for sales opportunities. Each property receives one column of a result row. GetQuery
 * builds a PostgreSQL select over the opportunities table, joined to stages, lines of business,
 * contacts, contact addresses, opportunity types and subtypes, so one row carries both the stored
 * ids and readable names. GetDefaultSort orders rows by opportunity id. __TableName names a view
 * rather than the table the query reads. Many properties here, such as the series lists, price
 * settings and lead source fields, have no column in GetQuery and keep their defaults unless
 * something else sets them.
 */
using System;
using System.Collections.Generic;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Infos;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Orders.Enums;
using System.Runtime.CompilerServices;

namespace Galmelio.Transact.Opportunities.Infos
{
	public class Opportunity : BaseInfo, IInfo
	{
		/// <summary>
		/// Column names usable by sort and filter code through Enum.GetName; within this class only
		/// OpportunityId is used, by GetDefaultSort.
		/// </summary>
		public enum Property
		{
			OpportunityId,
			ContactId,
			OpportunityNo,
			VersionGuid,
			Code,
			OpportunityDate
		}

        /// <summary>
        /// Ids, numbers, dates and notes stored on the opportunity row itself; GetQuery selects
        /// most of these from alias o, some without the alias.
        /// </summary>
        public long OpportunityId { get; set; }
        public string OpportunityNo { get; set; }
        public string RefNo { get; set; }
        public string Notes { get; set; }
        public DateTime OpportunityDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime CloseDate { get; set; }
        public DateTime DecidedDate { get; set; }
        public DateTime ProposedDeliveryDate { get; set; }
        public DateTime ExpectedDeliveryDate { get; set; }
        public DateTime RefDate { get; set; }
        public DateTime StageUpdatedDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int OpportunityTypeId  { get; set; }

        /// <summary>
        /// Party ids; OrganizationId is also the key that GetQuery joins to contacts to fill
        /// OrganizationName.
        /// </summary>
        public long OrgContactId  { get; set; }
        public long CompanyId  { get; set; }
        public long OrganizationId  { get; set; }

        /// <summary>
        /// Address and sales person ids. Each has a matching name property that GetQuery fills from
        /// a joined contact or contact address row.
        /// </summary>
        public long BillingAddressId  { get; set; }
        public string BillingAddressName  { get; set; }
        public long SalesPersonId  { get; set; }
        public string SalesPersonName {get;set;}
        public long ShippingAddressId  { get; set; }
        public long ShipFromAddressId  { get; set; }
        public long OpportunityStatusId  { get; set; }
        public long BranchId  { get; set; }
        
        public long LobId  { get; set; }
        public long PriceCodeId  { get; set; }
        public long DecidedBy  { get; set; }
        public long ApplicationTypeId  { get; set; }
        public long TemplateId  { get; set; }
        public long RenewalOpportunityId  { get; set; }
        public long OpportunitySubType { get; set; }
        public long MarketingProgramId { get; set; }
        public long EMLocalMarketingProgramId { get; set; }

        public long VolumeUnitMeasure { get; set; }
        public short RecurTenure  { get; set; }
        public long RecurTenureTypeId  { get; set; }
        public short RecurIterations  { get; set; }

        public long ConsultantId  { get; set; }
        public long PriceListId  { get; set; }
        public long ReasonId  { get; set; }
        public string SourceName  { get; set; }
        public long DeliveryMethodId  { get; set; }
        public int  InventoryApplyType  { get; set; }
        public short ProposedDelivery  { get; set; }
        public short ProposedDeliveryType  { get; set; }
        public string DistributorMarketingProgram  { get; set; }
        public string SystemNotes  { get; set; }
        public string OpportunityName  { get; set; }
        public string Description  { get; set; }
        public string Negotiation  { get; set; }
        public string Terms  { get; set; }
        public string RefGuid  { get; set; }

        /// <summary>
        /// Tax, draft and amount figures; IsDraft and isDraftOrder further down are separate flags
        /// and are set independently.
        /// </summary>
        public long PaymentTermId { get; set; }
        public bool RecurringOpportunity { get; set; }
        public bool IsTaxInclusive  { get; set; }
        public bool CFormNoRequired  { get; set; }
        public bool IsExciseSeperate  { get; set; }
        public bool IsStockJournal  { get; set; }
        public bool IsDraft  { get; set; }
        public decimal TotalAmount  { get; set; }
        public decimal SuccessProbability  { get; set; }
        public decimal Volume  { get; set; }
        public decimal DiscountAmount  { get; set; }
        public decimal TaxAmount  { get; set; }
        public decimal DistributorYearlyGrossMargin  { get; set; }
        public int GreaseVolume { get; set; }
        public decimal EstimatedYearlyConsumpton  { get; set; }
        public decimal FlagshipVolume  { get; set; }
        public decimal PremiumVolume  { get; set; }
        public decimal StandardVolume  { get; set; }
        public decimal ScrapDiscountAmount { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountValue { get; set; }

        public bool isDraftOrder { get; set; }
        public bool IsApprovalRequierd { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public long LeadId { get; set; }
        public long InstalledAppId { get; set; }
        public int OemVolume { get; set; }
        public bool FlaggedForDeletion { get; set; }
        public string OpportunityTypeName { get; set; }
        public string OpportunitySubTypeName { get; set; }

        /// <summary>
        /// String typed, unlike the long OpportunitySubType. GetQuery joins subtype names on the
        /// opportunitysubtype column, not on this one.
        /// </summary>
        public string OpportunitySubTypeId { get; set; }
        public string CompanyName { get; set; }
        public string BranchName { get; set; }
        public long BillFromAddressId { get; set; }
        public string BillFromAddressName { get; set; }
        public string BranchShortCode { get; set; }
        public string ShipFromAddressName { get; set; }
        public string WarehouseShortCode { get; set; }
        public string ShippingAddressName { get; set; }
        public string ShippingAddress { get; set; }
        public long CountryId { get; set; }
        public bool IsMultipleLobs { get; set; }
        public string Lobs { get; set; }
        public string LobName { get; set; }
        public string OrgContactName { get; set; }
        public string OrganizationName { get; set; }
        public long TagGroupId { get; set; }
        public long OrganizationTypeId { get; set; }
        public long OrganizationAddressId { get; set; }
        public string PaymentTermName { get; set; }
        public bool IsSeperateExcise { get; set; }
        public long AdvancePriceCodeId { get; set; }
        /// <summary>
        /// Pricing and tax settings, together with the series settings and series list, that
        /// GetQuery selects no column for.
        /// </summary>
        public CompositePriceType CompositePriceType { get; set; }
        public bool CalculateTax { get; set; }
        public List<SeriesSetting> SeriesSettings { get; set; }
        public bool ManualNumbering { get; set; }
        public List<Unibase.Platform.Series.Infos.Series> SeriesList { get; set; }

        /// <summary>
        /// The type-name join in GetQuery matches ot.opportunitytypeid against this column
        /// (opportunitytype), not against the selected OpportunityTypeId.
        /// </summary>
        public long OpportunityType { get; set; }

        public long LeadSourceId { get; set; }
        public string LeadSourceName { get; set; }
        public long EbId { get; set; }
        public string EbName { get; set; }
        public string Code { get; set; }
        public long CurrencyId { get; set; }
        public decimal ConversionRate { get; set; }
        public string OperatorType { get; set; }
        public string GlobalCIN { get; set; }
        public string SegmentTagName { get; set; }
        public decimal Avg3 { get; set; }
        public decimal Avg6 { get; set; }

        /// <summary>
        /// Names the view vw_GalmelioTransact_OpportunitiesInfo, while GetQuery reads from
        /// galmeliotransact_opportunities; code that uses one or the other can see different
        /// columns.
        /// </summary>
        public string __TableName
		{
				get { return "vw_GalmelioTransact_OpportunitiesInfo"; }
		}

		/// <summary>
		/// Builds a one-entry sort on the column named "OpportunityId", taken from the Property
		/// enum so the name follows the enum member.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList();
			sortList.Add(new Sort(Enum.GetName(typeof(Property), Property.OpportunityId)));
			return sortList;
		}

		/// <summary>
		/// Columns prefixed o. come from the opportunity table. Unqualified names such as refno or
		/// totalamount resolve only while no joined table has a column with the same name.
		/// Otherwise PostgreSQL rejects the query as ambiguous.
		/// </summary>
		public override Select GetQuery()
		{
            
            // Each CASE picks the alias name when it is neither null nor empty and falls back to
            // the address name otherwise. For example, aliasname null becomes '' through COALESCE
            // and yields addressname, while aliasname 'HQ' yields 'HQ'. The bf join feeds
            // branchname from the address row keyed by branchid.
            string[] columns = new string[] { "o.seriesid", "o.companyid", "refno", "renewalopportunityid",  "distributoryearlygrossmargin", "expirydate",  "volume", "opportunityno", "o.leadid", "totalamount", "taxamount", "discountamount",  "OpportunityId", "shipfromaddressid", "o.lobid", "branchid", "shippingaddressid", "billingaddressid", "o.organizationid", "o.OpportunityTypeId", "IsTaxInclusive", "salespersonid", "inventoryapplytype", "o.installedappid", "opportunitydate", "flagshipvolume", "premiumvolume", "standardvolume", "oemvolume", "estimatedyearlyconsumpton", "o.versionguid", "sp.contactname AS salespersonname", "o.opportunitysubtype", "o.OpportunityName", "stg.stagename", "ot.opportunitytypename", "o.createdDate", "o.closedate", "o.greasevolume", "o.code", "o.currencyid", "o.conversionrate", "o.operatortype", "o.stageid", "ost.OpportunitySubTypeName", "o.tenantid", "coalesce(c.contactname, '') as organizationname",
			@"CASE WHEN COALESCE(sa.aliasname, ''::character varying)::text = ''::text THEN sa.addressname ELSE sa.aliasname END AS shippingaddressname",
			@"CASE WHEN COALESCE(ba.aliasname, ''::character varying)::text = ''::text THEN ba.addressname ELSE ba.aliasname END AS billingaddressname" ,
			@"CASE WHEN COALESCE(sf.aliasname, ''::character varying)::text = ''::text THEN sf.addressname ELSE sf.aliasname END AS shipfromaddressname" ,
			@"CASE WHEN COALESCE(bf.aliasname, ''::character varying)::text = ''::text THEN bf.addressname ELSE bf.aliasname END AS branchname"
            ,"l.lobname" };

			// The stage and line-of-business joins are inner joins, so an opportunity with no
			// matching stage or lob row is dropped from the result. Every other join is a left
			// outer join, so missing contacts or addresses give null names. organizationname is
			// the exception: COALESCE turns a missing name into ''.
			Select select = new Select("galmeliotransact_opportunities o")
                .Columns(columns)
                .InnerJoin("unibase_stages stg", Exp.EqColumns("o.stageid", "stg.stageid"))
                .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("o.lobid", "l.lobid"))
                .LeftOuterJoin("galmeliocrm_contacts c", Exp.EqColumns("o.organizationid", "c.contactid"))
                .LeftOuterJoin("galmeliocrm_contactaddress sa", Exp.EqColumns("o.shippingaddressid", "sa.contactaddressid"))
                .LeftOuterJoin("galmeliocrm_contactaddress ba", Exp.EqColumns("o.billingaddressid", "ba.contactaddressid"))
                .LeftOuterJoin("galmeliocrm_contactaddress sf", Exp.EqColumns("o.shipfromaddressid", "sf.contactaddressid"))
                .LeftOuterJoin("galmeliocrm_contactaddress bf", Exp.EqColumns("o.branchid", "bf.contactaddressid"))
                .LeftOuterJoin("galmeliocrm_contacts sp", Exp.EqColumns("o.salespersonid", "sp.contactid"))
                .LeftOuterJoin("galmeliotransact_opportunitytypes ot", Exp.EqColumns("o.opportunitytype", "ot.opportunitytypeid"))
                .LeftOuterJoin("galmeliotransact_opportunitysubtypes ost", Exp.EqColumns("o.opportunitysubtype", "ost.opportunitysubtypeid"));
                return select;
		}
	}
}
