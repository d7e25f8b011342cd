/*
 * Serializable request object for one opportunity line item as sent for saving: item, quantity,
 * pricing, discount, tax, pack and reference fields. It adds request-only values such as tax rate,
 * unit price without tax, UOM quantity and portal fields. It also carries a list of order items.
 * All members are plain settable properties.
 */
using System;
using System.Collections.Generic;
using Galmelio.Transact.Orders.Requests;
using Unibase.Platform.Data;
using Unibase.Data.Sql;


namespace Galmelio.Transact.Opportunities.Requests
{
    [System.Serializable]
    public class OpportunityItem : BaseRequest
    {
        public long OpportunityItemId { get; set; }
        public long OpportunityId { get; set; }
        public long OrderTypeId { get; set; }
        public long RefItemId { get; set; }
        public long ItemId { get; set; }
        public string Terms { get; set; }
        public string ItemName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Named OrderItemStatusId here, while the info class exposes the same role as
        /// OpportunityItemStatusId read from opi.statusid.
        /// </summary>
        public long OrderItemStatusId { get; set; }
        public decimal Quantity { get; set; }
        public bool HideOnInvoice { get; set; }
        public bool ExchangeDC { get; set; }
        public decimal DeliveredPacks { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountValue { get; set; }
        public string RefNo { get; set; }
        public long TaxGroupId { get; set; }
        public string TaxGroupName { get; set; }
        public long ParentId { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal RowTotal { get; set; }
        /// <summary>
        /// Holds order item requests from the Orders namespace, separate from this class's own
        /// fields.
        /// </summary>
        public List<OrderItem> ordermanageList { get; set; }
        public decimal ExciseAmount { get; set; }
        public bool IsEstConfirmed { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal ExpectedPrice { get; set; }
        public int DeliveryDays { get; set; }
        public long PriceListId { get; set; }
        public decimal InvoicedQty { get; set; }
        public decimal DcQty { get; set; }
        public decimal Availability { get; set; }
        public long DiscountGroupId { get; set; }
        public string DiscountGroupName { get; set; }
        public decimal RowDiscount { get; set; }
        public bool isChangeOrderStatus { get; set; }
        /// <summary>
        /// Decimal here, while the info class declares Packs as int, so fractional packs cannot be
        /// carried back through the info type.
        /// </summary>
        public decimal Packs { get; set; }
        public int Pieces { get; set; }
        public decimal OptOutAmount { get; set; }
        public decimal RowOptOut { get; set; }
        public bool IsAfterTax { get; set; }
        public bool IsFoc { get; set; }
        public bool IsBoMItem { get; set; }
        public long MrpId { get; set; }
        public int StockJournalType { get; set; }        
        public string SKU { get; set; }
        public string PortalCode { get; set; }
        public string SourceName { get; set; }
        public long PortalId { get; set; }
        public bool IsFlexibleQty { get; set; }
        public int PriceTypeId { get; set; }        
        public decimal PackCount { get; set; }
        public decimal PackSize { get; set; }
        /// <summary>
        /// Request-only pricing inputs; the info query selects no column for any of them.
        /// </summary>
        public decimal UOMQuantity { get; set; }
        public decimal UnitPriceWithOutTax { get; set; }
        public decimal TaxRate { get; set; }
        public long AlternateUnitId { get; set; }
        public decimal DefaultSize { get; set; }
        public string RefItemIds { get; set; }
        /// <summary>
        /// Both reference fields are strings, unlike the single long RefItemId; the info query
        /// selects RefItemIds, and RefOpportunityItemIds appears only on the request.
        /// </summary>
        public string RefOpportunityItemIds { get; set; }
    }
}
