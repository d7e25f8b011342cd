/*
 * Serializable request object that carries an opportunity to be saved, together with its line
 * items in OpportunityItems. It mirrors most fields of the opportunity info class. It adds
 * StageId, RemoteId and pricing flags that the info class lacks. It drops the display names that
 * the info query fills from joins. All members are plain settable properties.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Requests;

namespace Galmelio.Transact.Opportunities.Requests
{
	[System.Serializable]
	public class Opportunity : BaseRequest
	{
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

		public long OrgContactId  { get; set; }
		public long CompanyId  { get; set; }
		public long OrganizationId  { get; set; }

		public long BillingAddressId  { get; set; }
		public string BillingAddressName  { get; set; }
		public long SalesPersonId  { get; set; }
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

		/// <summary>
		/// Marketing program ids, kept as plain numbers with no link to other members in this
		/// class.
		/// </summary>
		public long MarketingProgramId { get; set; }
		public long EMLocalMarketingProgramId { get; set; }

		public long VolumeUnitMeasure { get; set; }
		public short RecurTenure  { get; set; }
		public long RecurTenureTypeId  { get; set; }
		public short RecurIterations  { get; set; }
		public long ConsultantId  { get; set; }
		public long PriceListId  { get; set; }
		/// <summary>
		/// Stage id exists only on the request side. The info class receives stageid in its query
		/// but declares no matching property.
		/// </summary>
		public long StageId  { get; set; }
		public long ReasonId  { get; set; }
		public string RemoteId  { get; set; }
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
		public decimal EstimatedYearlyConsumpton  { get; set; }
		public decimal FlagshipVolume  { get; set; }
		public decimal PremiumVolume  { get; set; }
		public decimal StandardVolume  { get; set; }
		/// <summary>
		/// Declared decimal here while the info class declares OemVolume as int, so copying between
		/// the two needs an explicit conversion.
		/// </summary>
		public decimal OemVolume  { get; set; }
		public int GreaseVolume { get; set; }
		public decimal ScrapDiscountAmount { get; set; }
		public decimal DiscountPercent { get; set; }
		public decimal DiscountValue { get; set; }

		/// <summary>
		/// OpportunityItem resolves to the request class in this namespace. C# prefers types in the
		/// enclosing namespace over same-named types brought in by the using directive for
		/// Orders.Requests.
		/// </summary>
		public List<OpportunityItem> OpportunityItems { get; set; }
		public long OpportunityType { get; set; }
		/// <summary>
		/// Separate from IsDraft; the two flags are independent values.
		/// </summary>
		public bool isDraftOrder { get; set; }
		public bool IsApprovalRequierd { get; set; }
		public long SeriesId { get; set; }
		public long LeadId { get; set; }
		
		/// <summary>
		/// Price flags that appear only on the request. The info class instead exposes a
		/// CompositePriceType value.
		/// </summary>
		public bool IsCompositePrice { get; set; }
		public bool IsPiecePrice { get; set; }

		public bool IsCalculateTax { get; set; } //to save if a quote has to calculate tax or ignore...
	}
}
