/*
 * Carries one order line as a data-contract request: its identifiers, quantities in packs, pieces
 * and units, prices, discounts, taxes, delivery and invoicing counts, reorder and lead-time
 * figures, and reference links. It holds no logic, so no total, tax or quantity is derived or
 * checked here, and each value stays as the sender set it. Nested lines travel in ordermanageList,
 * and the related Item and Order objects can be carried in full. Every property is marked
 * DataMember, so all of them are serialized.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Infos;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Requests

{
    /// <summary>
    /// DataContractSerializer leaves out members without DataMember, so a new property needs the
    /// attribute to be sent.
    /// </summary>
    [DataContract]
    public class OrderItem : BaseRequest
    {
        /// <summary>
        /// OrderItemId and OrderId are plain longs with no check; an unset id stays 0.
        /// </summary>
        [DataMember]
        public long OrderItemId { get; set; }
        [DataMember]
        public long OrderId { get; set; }
        /// <summary>
        /// OrderTypeId is a long here, while BranchSetting keeps OrderTypeId as an int, so copying
        /// a value into BranchSetting needs an explicit cast.
        /// </summary>
        [DataMember]
        public long OrderTypeId { get; set; }
        [DataMember]
        public long ItemId { get; set; }
        [DataMember]
        public string Terms { get; set; }
        [DataMember]
        public string ItemName { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public int OrderItemStatusId { get; set; }
        /// <summary>
        /// Quantity and UOMQuantity are held side by side, and nothing in this type converts one
        /// into the other.
        /// </summary>
        [DataMember]
        public decimal Quantity { get; set; }
        [DataMember]
        public decimal UOMQuantity { get; set; }
        [DataMember]
        public bool HideOnInvoice { get; set; }
        [DataMember]
        public bool ExchangeDC { get; set; }
        [DataMember]
        public decimal DeliveredPacks { get; set; }
        /// <summary>
        /// UnitPrice, DiscountPercent and DiscountValue are independent fields, and none is
        /// recalculated when another changes.
        /// </summary>
        [DataMember]
        public decimal UnitPrice { get; set; }
        [DataMember]
        public decimal DiscountPercent { get; set; }
        [DataMember]
        public decimal DiscountValue { get; set; }
        [DataMember]
        public string RefNo { get; set; }
        [DataMember]
        public long TaxGroupId { get; set; }
        [DataMember]
        public string TaxGroupName { get; set; }
        [DataMember]
        public long ParentId { get; set; }
        [DataMember]
        public long ParentItemId { get; set; }
        [DataMember]
        public decimal TaxTotal { get; set; }
        /// <summary>
        /// RowTotal and TaxTotal are stored values that this type never computes from Quantity,
        /// UnitPrice, the discounts or TaxRate, so they keep their sent values when those inputs
        /// change.
        /// </summary>
        [DataMember]
        public decimal RowTotal { get; set; }
        /// <summary>
        /// Holds further OrderItem instances of this same type, so one request can carry a tree of
        /// lines; the list is null unless the sender fills it.
        /// </summary>
        [DataMember]
        public List<OrderItem> ordermanageList { get; set; }
        [DataMember]
        public decimal ExciseAmount { get; set; }
        [DataMember]
        public bool IsEstConfirmed { get; set; }
        [DataMember]
        public decimal DiscountAmount { get; set; }
        [DataMember]
        public decimal ExpectedPrice { get; set; }
        [DataMember]
        public int DeliveryDays { get; set; }
        [DataMember]
        public long PriceListId { get; set; }
        /// <summary>
        /// InvoicedPacks, InvoicedPieces and InvoicedQty form one triplet, and DcPacks, DcPieces
        /// and DcQty another; each member is set on its own, and no triplet member is derived from
        /// the others here.
        /// </summary>
        [DataMember]
        public decimal InvoicedPacks { get; set; }
        [DataMember]
        public decimal InvoicedPieces { get; set; }
        [DataMember]
        public decimal InvoicedQty { get; set; }
        [DataMember]
        public decimal DcPacks { get; set; }
        [DataMember]
        public decimal DcPieces { get; set; }
        [DataMember]
        public decimal DcQty { get; set; }
        [DataMember]
        public decimal Availability { get; set; }
        [DataMember]
        public long DiscountGroupId { get; set; }
        [DataMember]
        public string DiscountGroupName { get; set; }
        [DataMember]
        public decimal RowDiscount { get; set; }
        [DataMember]
        public string RemoteId { get; set; }
        /// <summary>
        /// The lowercase name becomes the serialized member name unchanged, so a payload must spell
        /// it isChangeOrderStatus to bind.
        /// </summary>
        [DataMember]
        public bool isChangeOrderStatus { get; set; }
        [DataMember]
        public decimal Packs { get; set; }
        [DataMember]
        public decimal Pieces { get; set; }
        [DataMember]
        public decimal OptOutAmount { get; set; }
        [DataMember]
        public decimal RowOptOut { get; set; }
        [DataMember]
        public bool IsAfterTax { get; set; }
        [DataMember]
        public bool IsFoc { get; set; }
        [DataMember]
        public bool IsBoMItem { get; set; }
        [DataMember]
        public long MrpId { get; set; }
        [DataMember]
        public int StockJournalType { get; set; }
        [DataMember]
        public string MappingKey { get; set; }
        [DataMember]
        public string SKU { get; set; }
        [DataMember]
        public string PortalCode { get; set; }
        [DataMember]
        public string SourceName { get; set; }
        [DataMember]
        public long PortalId { get; set; }
        [DataMember]
        public bool IsFlexibleQty { get; set; }
        [DataMember]
        public decimal ReturnedQty { get; set; }
        [DataMember]
        public long ItemRecDetailId { get; set; }
        [DataMember]
        public decimal DamagedQty { get; set; }
        [DataMember]
        public long DcId { get; set; }
        [DataMember]
        public long DcItemId { get; set; }
        [DataMember]
        public int OrderItemIndex { get; set; }
        [DataMember]
        public decimal ConfirmedQty { get; set; }
        [DataMember]
        public string OrderNo { get; set; }
        [DataMember]
        public bool OrderFromEstimate { get; set; }
        [DataMember]
        public int PriceTypeId { get; set; }
        /// <summary>
        /// RefItemIds and RefOrderItemIds are strings beside the single long RefOrderItemId; this
        /// type does not parse the strings or keep them consistent with the long.
        /// </summary>
        [DataMember]
        public string RefItemIds { get; set; }
        [DataMember]
        public long RefOrderItemId { get; set; }
        [DataMember]
        public string RefOrderItemIds { get; set; }
        [DataMember]
        public decimal PackCount { get; set; }
        [DataMember]
        public decimal PackSize { get; set; }
        [DataMember]
        public decimal UnitPriceWithOutTax { get; set; }
        [DataMember]
        public decimal TaxRate { get; set; }
        [DataMember]
        public long AlternateUnitId { get; set; }
        [DataMember]
        public decimal DefaultSize { get; set; }
        [DataMember]
        public long ContactId { get; set; }
        [DataMember]
        public long LobId { get; set; }
        [DataMember]
        public long ProductId { get; set; }
        [DataMember]
        public long HSNId { get; set; }
        [DataMember]
        public bool IsWishList { get; set; }
        /// <summary>
        /// A full Item object from the inventory infos; it is null unless set, and when it is set
        /// it is serialized with this line.
        /// </summary>
        [DataMember]
        public Item Item { get; set; }
        [DataMember]
        public decimal InwardOrderPacks { get; set; }
        [DataMember]
        public decimal OutwardOrderPacks { get; set; }
        [DataMember]
        public decimal MinPacks { get; set; }
        [DataMember]
        public decimal ReorderPacks { get; set; }
        /// <summary>
        /// A full Order object carried with the line; it is null unless set, and when it is set it
        /// enlarges each serialized line that holds it.
        /// </summary>
        [DataMember]
        public Order Order { get; set; }
        [DataMember]
        public decimal SuggestedPacks { get; set; }
        [DataMember]
        public decimal AvgPacks { get; set; }
        [DataMember]
        public decimal LeadTime { get; set; }
        [DataMember]
        public decimal SDLeadTime { get; set; }
        [DataMember]
        public decimal ServiceLevel { get; set; }
        [DataMember]
        public decimal PurchasePrice { get; set; }
        [DataMember]
        public decimal Total_OutwardQuantity { get; set; }
        [DataMember]
        public decimal Total_InwardQuantity { get; set; }
        [DataMember]
        public bool IsManualEntry { get; set; }
        [DataMember]
        public decimal MinQty { get; set; }
        [DataMember]
        public decimal ReorderQty { get; set; }
        [DataMember]
        public decimal AvgQty { get; set; }
        [DataMember]
        public long EstimateId { get; set; }
        [DataMember]
        public int LoadTypeId { get; set; }
        /// <summary>
        /// BranchId and the string BranchIds both travel, and nothing here ties one to the other.
        /// </summary>
        [DataMember]
        public long BranchId { get; set; }
        [DataMember]
        public string UnitName { get; set; }
        /// <summary>
        /// AvailableQty, AvailablePacks and AvailablePieces are sent as given; no split between
        /// packs and pieces is computed.
        /// </summary>
        [DataMember]
        public decimal AvailableQty { get; set; }
        [DataMember]
        public decimal AvailablePacks { get; set; }
        [DataMember]
        public decimal AvailablePieces { get; set; }
        [DataMember]
        public bool IsEditROQ { get; set; }
        [DataMember]
        public long InstalledAppId { get; set; }

        [DataMember]
        public string BranchIds { get; set; }
        [DataMember]
        public decimal ConversionQuantity{ get; set; }
        [DataMember]
        public string CategoryName { get; set; }

        [DataMember]
        public int ItemTypeId { get; set; }

        [DataMember]
        public bool IsItemLock{ get; set; }

        [DataMember]
        public decimal PacksDiscount { get; set; }

        [DataMember]
        public decimal PiecesDiscount { get; set; }

        /// <summary>
        /// MaxPoints and MinPoints are not checked against each other, so MinPoints may exceed
        /// MaxPoints.
        /// </summary>
        [DataMember]
        public decimal MaxPoints { get; set; }

        [DataMember]
        public decimal MinPoints { get; set; }

        /// <summary>
        /// LastUpdatedDate is a non-nullable DateTime, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        [DataMember]
        public DateTime LastUpdatedDate { get; set; }

    }
}
