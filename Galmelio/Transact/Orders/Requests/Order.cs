/*
 * Carries the values of an order request as plain auto-properties, extending BaseRequest, with no
 * logic of its own. Alongside the order's own fields (dates, parties, addresses, amounts and
 * flags) it holds a line-item list, a single modified item, and query text, page, rows and sort
 * values. Nothing here validates or links one field to another. An unset value keeps its type's
 * default: 0 for ids and amounts, false for flags, null for strings and lists, and
 * DateTime.MinValue for non-nullable dates.
 */
#region USING NAMESPACE


using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;

using Galmelio.Transact.Orders.Infos;

using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Invoices.Enums;


#endregion

namespace Galmelio.Transact.Orders.Requests
{
    public class Order : BaseRequest
    {
        public string Terms { get; set; }
        public long ShipFromAddressId { get; set; }
        public long SeriesId { get; set; }
        public long OrderId { get; set; }
        public string OrderNo { get; set; }
        public string RefNo { get; set; }
        public bool isDraftOrder { get; set; }
        public bool IsFocOrder { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// OrderDate, DueDate and the other non-nullable DateTime fields can't hold null, so an
        /// unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime OrderDate { get; set; }
        public int OrderTypeId { get; set; }
        /// <summary>
        /// OrderType and OrderTypeId are stored separately, and setting one leaves the other
        /// unchanged, so filling one and reading the other gives 0 or the enum's zero value.
        /// </summary>
        public OrderType OrderType { get; set; }
        public int OrderStatusId { get; set; }
        public DateTime DueDate { get; set; }
        public long OrgContactId { get; set; }
        public long InstalledAppId { get; set; }
        public long WareHouseId { get; set; }
        public string OrgContactName { get; set; }
        public long BillingAddressId { get; set; }
        public long PriceCodeId { get; set; }
        public long ContactId { get; set; }
        public long LobId { get; set; }
        public bool OfferOnly { get; set; }
        public bool IsExcise { get; set; }
        public string Query { get; set; }
        /// <summary>
        /// Page, Rows and SortBy are plain ints with no range check in this class, and all three
        /// are 0 when left unset.
        /// </summary>
        public int Page { get; set; }
        public int Rows { get; set; }
        public int SortBy { get; set; }
        public bool IsComposite { get; set; }
        /// <summary>
        /// BranchIds and CompanyIds are single strings kept apart from the long BranchId and
        /// CompanyId, and nothing in this class splits or checks them.
        /// </summary>
        public string BranchIds { get; set; }
        public string CompanyIds { get; set; }
        public long CompanyId { get; set; }
        public long RefBackOrderId { get; set; }
        /// <summary>
        /// ItemsIds is null until assigned, so a caller must create the list before adding ids.
        /// </summary>
        public List<long> ItemsIds { get; set; }
        public long ShippingToAddressId { get; set; }
        public long BillFromAddressId { get; set; }
        public string BillingAddressName { get; set; }
        /// <summary>
        /// OrderStatus and OrderStatusId, like OrderType and OrderTypeId, are independent, and
        /// neither is derived from the other.
        /// </summary>
        public OrderStatus OrderStatus { get; set; }
        public long SalesPersonId { get; set; }
        public decimal TotalAmount { get; set; }
        public string SystemNotes { get; set; }
        public long ShippingAddressId { get; set; }
        public string ShippingAddressName { get; set; }
        public long BranchId { get; set; }
        public long ItemId { get; set; }
        public string OrderName { get; set; }
        public decimal SuccessProbability { get; set; }
        public DateTime CloseDate { get; set; }
        public long OrderStageId { get; set; }
        public DateTime RefDate { get; set; }
        /// <summary>
        /// OrderMode is typed with InvoiceMode from the invoices enums rather than with an order
        /// enum.
        /// </summary>
        public InvoiceMode OrderMode { get; set; }
        public string RefId { get; set; }
        
        public decimal PaymentAmount { get; set; }
        public DateTime PaymentDate { get; set; }
        public DateTime InvoicedDate { get; set; }
        public long InvoicedBy { get; set; }
        public DateTime DecidedDate { get; set; }
        public long DecidedBy { get; set; }
        public long PaymentId { get; set; }
        public bool PriorityOrder { get; set; }
        public bool AdvanceOrder { get; set; }
        public bool FutureOrder{ get; set; }
        public bool CFormNoRequired{ get; set; }
        public int RecurTenure { get; set; }
        public int RecurIterations { get; set; }
        public string Description { get; set; }
        public long RefOrderId { get; set; }
        public long RefEstimateId { get; set; }
        public long RefOpportunityId { get; set; }
        public long ApplicationTypeId { get; set; }
        
        public decimal Volume { get; set; }
        public long ProformaInvoiceId { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public long TemplateId { get; set; }
        public DateTime ProposedDeliveryDate { get; set; }
        public DateTime ExpectedDeliveryDate { get; set; }
        public long PaymentTermId { get; set; }
        public string PaymentTermCode { get; set; }
        public string PaymentTermName { get; set; }
        public bool IsTaxInclusive { get; set; }
        public long InvoiceScheduleId { get; set; }
        public long ConsultantId { get; set; }
        public string RefGuid { get; set; }
        public bool IsExciseSeperate { get; set; }
        /// <summary>
        /// FutureOrderDate is the only nullable date here, so it is null when unset, while
        /// AdvanceOrderDate beside it falls back to DateTime.MinValue.
        /// </summary>
        public DateTime? FutureOrderDate  { get; set; }
        public DateTime AdvanceOrderDate { get; set; }

        public string RemoteId { get; set; }
        public Int32 PaymentMethodId { get; set; }
        public String StageName { get; set; }
        public int InventoryApplyType { get; set; }
        public Int32 ProposedDelivery { get; set; }
        public Int32 ProposedDeliveryType { get; set; }
        public Decimal ScrapDiscountAmount { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountValue { get; set; }
        public Int64 PriceListId { get; set; }
        public bool IsStockJournal { get; set; }
        public Int32 StockJournalType { get; set; }

        public string Negotiation { get; set; }
        public string BillingAddressCode { get; set; }
        public string ShippingAddressCode { get; set; }
        public string PortalCode { get; set; }
        public string SourceName { get; set; }
        public string AuthenticationToken { get; set; }

        public long OrganizationId { get; set; }
        public long ApiLogId { get; set; }
        public bool HideBoMItems { get; set; }
        public bool RecurringOpportunity { get; set; }
        public Int64 StageId { get; set; }

        #region Queries

        /// <summary>
        /// OrderItems is null until assigned, so an unset list and an empty list are different
        /// states.
        /// </summary>
        public List<OrderItem> OrderItems { get; set; }

        /// <summary>
        /// ModifiedItem is a single OrderItem kept apart from OrderItems, and nothing here ties it
        /// to an entry of that list or to OldQuantity.
        /// </summary>
        public OrderItem ModifiedItem { get; set; }
        public long ProductId { get; set; }
        public bool IsCompositePrice { get; set; }
        public bool IsPiecePrice { get; set; }
        public bool IsCalculateTax { get; set; }
        public bool IsCart { get; set; }
        public decimal OldQuantity { get; set; }
        public bool IsPointsOrder { get; set; }
        public long EstimateId { get; set; }
        #endregion
        public int LoadTypeId { get; set; }
        public long PurchasePlanModifiedItemId { get; set; }
        public bool IsSelectAll { get; set; }
        public bool IsConfirmed { get; set; }
        /// <summary>
        /// These flags default to false, so a request that omits them carries each one as false.
        /// </summary>
        public bool OnlyTotals { get; set; }
        public bool IsChangedSelectAll { get; set; }
    }
}
