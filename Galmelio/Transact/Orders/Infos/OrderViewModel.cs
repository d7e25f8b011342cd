/*
 * Holds one order's data as a flat set of settable properties. Numeric ids sit beside display
 * names for the organization, sales person, stage, payment term and similar items, and the line
 * items are carried as a list of OrderItemViewModel. There is no constructor logic, validation or
 * computed member, so every value is only what a caller assigns. Unassigned value-type properties
 * keep their defaults (zero, false, DateTime.MinValue, Guid.Empty) and unassigned strings and
 * lists stay null.
 */
using Galmelio.Transact.Orders.Enums;
using System;
using System.Collections.Generic;

namespace Galmelio.Transact.Orders.Infos
{
    public class OrderViewModel
    {
        public long OrderId { get; set; }

        public int IntegerPart { get; set; }

        public string OrderNo { get; set; }

        public string RefNo { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// OrderDate and the other DateTime properties are non-nullable, so a date that was never
        /// set reads as DateTime.MinValue rather than null; check for that default before treating
        /// a date as real.
        /// </summary>
        public DateTime OrderDate { get; set; }
        public long RenewalOpportunityId { get; set; }
        /// <summary>
        /// The enum and the integer id below are separate auto-properties, so setting one leaves
        /// the other unchanged; whoever fills the object must keep the two in agreement.
        /// </summary>
        public OrderType OrderType { get; set; }
        public int OrderTypeId { get; set; }

        public Guid VersionGuid { get; set; }

        public DateTime DueDate { get; set; }

        public long SpocId { get; set; }
        public string OpportunityTypeName { get; set; }
        public string OpportunitySubTypeName { get; set; }
        public string MarketingProgramName { get; set; }
        public string EMLocalMarketingProgramName { get; set; }
        public string DistributorMarketingProgram { get; set; }
        public string OpportunityName { get; set; }
        public long OpportunityTypeId { get; set; }
        public long OpportunitySubType { get; set; }
        public long ContactId { get; set; }
        public string SpocName { get; set; }
        public string SpocAliasName { get; set; }
        public long OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationAliasName { get; set; }
        public string CreatedByName { get; set; }
        public long BillingAddressId { get; set; }
        /// <summary>
        /// The same pairing applies to the status: this long id and the OrderStatus enum below are
        /// stored independently, and nothing here converts one into the other.
        /// </summary>
        public long OrderStatusId { get; set; }
        public OrderStatus OrderStatus { get; set; }

        public long SalesPersonId { get; set; }
        public string SalesPersonName { get; set; }

        public decimal TotalAmount { get; set; }

        public string SystemNotes { get; set; }

        public long ShippingAddressId { get; set; }
        public string ShippingAddressName { get; set; }
        public string DeliveryMethodName { get; set; }
        public long DeliveryMethodId { get; set; }
        public long PortalId { get; set; }

        public long LobId { get; set; }
        public string LobName { get; set; }
        public string OrderName { get; set; }
        public decimal SuccessProbability { get; set; }
        public DateTime CloseDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public long OrderStageId { get; set; }
        public string ContactName { get; set; }
        public DateTime RefDate { get; set; }
        /// <summary>
        /// Held as text rather than DateTime, so no parsing or range check happens; code that
        /// compares it with the other dates must convert it first.
        /// </summary>
        public string EstValidDate { get; set; }
        public int OrderModeId { get; set; }
        public string RefId { get; set; }
        public decimal PaymentAmount { get; set; }

        public DateTime PaymentDate { get; set; }
        public long PriceCodeId { get; set; }

        public DateTime InvoicedDate { get; set; }

        public long InvoicedBy { get; set; }
        public DateTime DecidedDate { get; set; }
        public long DecidedBy { get; set; }
        public long PaymentId { get; set; }

        public bool PriorityOrder { get; set; }

        public bool AdvanceOrder { get; set; }
        /// <summary>
        /// Independent of the AdvanceOrder flag: with the flag false this date still holds whatever
        /// was assigned, or DateTime.MinValue, and the same holds for FutureOrderDate.
        /// </summary>
        public DateTime AdvanceOrderDate { get; set; }

        public bool FutureOrder { get; set; }
        public DateTime FutureOrderDate { get; set; }

        public int RecurTenure { get; set; }
        public int RecurTenureTypeId { get; set; }

        public int RecurIterations { get; set; }
        public string Description { get; set; }
        public long RefOrderId { get; set; }
        public long ApplicationTypeId { get; set; }
        
        /// <summary>
        /// Volume is not derived from the category volumes further down; each is assigned on its
        /// own, so a sum check is the caller's job.
        /// </summary>
        public decimal Volume { get; set; }

        public long ProformaInvoiceId { get; set; }
        /// <summary>
        /// Not initialized, so a new instance has null here rather than an empty list; check for
        /// null before iterating. TotalAmount, DiscountAmount and TaxAmount are not computed from
        /// these items by this class.
        /// </summary>
        public List<OrderItemViewModel> OrderItems { get; set; }

        public decimal DiscountAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public long AppKeyId { get; set; }
        public string StageName { get; set; }
        public string StageShortCode { get; set; }
        public string StageColorCode { get; set; }
        public long TemplateId { get; set; }

        public DateTime ProposedDeliveryDate { get; set; }
        public DateTime ExpectedDeliveryDate { get; set; }

        public long PaymentTermId { get; set; }

        public string PaymentTermCode { get; set; }

        public string PaymentTermName { get; set; }

        public string InvoiceScheduleName { get; set; }
        /// <summary>
        /// Only records whether amounts include tax; no member here adjusts TotalAmount or
        /// TaxAmount based on it.
        /// </summary>
        public bool IsTaxInclusive { get; set; }
        public long ConsultantId { get; set; }
        /// <summary>
        /// Nullable, unlike VersionGuid, so an absent reference is null and stays distinct from
        /// Guid.Empty.
        /// </summary>
        public Guid? RefGuid { get; set; }
        public DateTime CreatedDate { get; set; }
        public long EMLocalMarketingProgramId { get; set; }
        public long MarketingProgramId { get; set; }
        public long OrdersCount { get; set; }
        public decimal ScrapDiscountAmount { get; set; }
        public decimal TotalAdvanceBalanceAmount { get; set; }
        public int PaymentMethodId { get; set; }
        public string PaymentMode { get; set; }
        public long PortalGroupId { get; set; }
        public string OrderTypeName { get; set; }
        public string SpocPhoneNumber { get; set; }
        public string SalesPersonPhoneNumber { get; set; }
        public decimal SalesReturnQuantity { get; set; }
        public decimal AveragePrice { get; set; }
        public decimal DiscountValue { get; set; }
        public string ConsultantName { get; set; }
        public string BillingAddressName { get; set; }
        public string PriceCodeName { get; set; }
        public bool IsSystemLocked { get; set; }
        public bool IsLocked { get; set; }
        public decimal DistributorYearlyGrossMargin { get; set; }

        public decimal EstimatedYearlyConsumpton { get; set; }

        public decimal FlagshipVolume { get; set; }

        public decimal PremiumVolume { get; set; }

        public decimal StandardVolume { get; set; }

        public decimal OEMVolume { get; set; }

        public decimal GreaseVolume { get; set; }
        /// <summary>
        /// Holds an id, with its display text in VolumeUnitMeasureName; the two are set separately
        /// and nothing here links them.
        /// </summary>
        public long VolumeUnitMeasure { get; set; }
        public string VolumeUnitMeasureName { get; set; }
        public string RenewalOpportunityName { get; set; }
        public int OrgRefStatusId { get; set; }
        public long MobilObjectiveId { get; set; }
        public string MobilObjective { get; set; }
        /// <summary>
        /// A plain flag; setting it removes nothing from this object or from OrderItems.
        /// </summary>
        public bool FlaggedForDeletion { get; set; }
        public string RemoteId { get; set; }
        public long LeadSourceId { get; set; }
        public long LeadSourceEbId { get; set; }
        public long LeadSourceEBContactId { get; set; }
        public string LeadSourceEbName { get; set; }
        public string LeadSourceName { get; set; }
		public bool IsPointsOrder { get; set; }

    }


}
