/*
 * Defines the request shapes for a sales estimate and its lines. Estimate holds header values such
 * as lead, contact, branch, totals and tax or pricing flags, and owns a list of EstimateItem lines
 * plus one separate ModifiedItem. EstimateItem describes a single line: quantity, pack and piece
 * counts, prices, discounts and tax, and links to orders, portals and price lists. Both derive
 * from BaseRequest and hold only data, and IsCustom is the only property with a body. The list
 * properties start out null, so callers must assign them before adding lines.
 */
using System.Collections.Generic;

using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Estimates.Requests
{
    /// <summary>
    /// Header of an estimate as sent in a request; TotalAmount and TaxAmount are plain stored
    /// values and are not computed from EstimateItems here.
    /// </summary>
    public class Estimate : BaseRequest
    {
        public long DeliveryMethodId { get; set; }
        /// <summary>
        /// Read-only and hard-coded to false, so every Estimate reports itself as not custom and no
        /// caller can assign a different value.
        /// </summary>
        public bool IsCustom {
            get
            {
                return false;
            }
        }
        public bool IsManagePrice { get; set; }
        public string SourceName { get; set; }
        public string RefNo { get; set; }
        public string EstimateNo { get; set; }
        public string AddressName1 { get; set; }
        public string Description { get; set; }
        public string LeadName { get; set; }
        public long LeadId { get; set; }
        public long EstimateId { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxAmount { get; set; }
        /// <summary>
        /// Holds the estimate's lines; as an uninitialised auto-property it is null until assigned,
        /// so readers should expect null as well as an empty list.
        /// </summary>
        public List<EstimateItem> EstimateItems { get; set; }
        /// <summary>
        /// A single line carried apart from EstimateItems; nothing in this class ties it to any
        /// entry of that list.
        /// </summary>
        public EstimateItem ModifiedItem { get; set; }
        public long ContactId { get; set; }
        public long LobId { get; set; }
        public bool IsCart { get; set; }
        public long ItemId { get; set; }
        public bool HideBoMItems { get; set; }
        public bool IsCompositePrice { get; set; }
       
        public bool CFormNoRequired { get; set; }
        public bool IsPiecePrice { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsCalculateTax { get; set; }
        public int OrderTypeId { get; set; }
        public long BranchId { get; set; }
        public long BillingAddressId { get; set; }
        public int InventoryApplyType { get; set; }
    }

    /// <summary>
    /// One line of an estimate, with its current values alongside Old* properties that keep a
    /// second set of quantity, pack, piece and discount values.
    /// </summary>
    public class EstimateItem : BaseRequest
    {
        public long EstimateItemId { get; set; }
        public long EstimateId { get; set; }
        public long ItemId { get; set; }
        public string Terms { get; set; }
        public string ItemName { get; set; }
        public string Description { get; set; }
        public long EstimateItemStatusId { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPriceWithOutTax { get; set; }
        public decimal TaxRate { get; set; }
        public bool HideOnInvoice { get; set; }
        public bool ExchangeDC { get; set; }
        public decimal DeliveredPacks { get; set; }
        public decimal QuotedPrice { get; set; }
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
        /// Order lines of the Orders infos type attached to this estimate line; null unless a
        /// caller fills it.
        /// </summary>
        public List<Galmelio.Transact.Orders.Infos.OrderItem> ordermanageList { get; set; }
        public string RefItemIds { get; set; }

        public string RefEstimateItemIds { get; set; }
        public decimal ExciseAmount { get; set; }
        public bool IsEstConfirmed { get; set; }
        public bool IsWishList { get; set; }
        public long ProductId { get; set; }
        public decimal OldPacks { get; set; }
        public decimal OldPieces { get; set; }

        public decimal OldQuantity { get; set; }

        public decimal OldDiscountValue { get; set; }

        public decimal OldDiscountPercent { get; set; }

        public decimal DiscountAmount { get; set; }
        public decimal ExpectedPrice { get; set; }
        public int DeliveryDays { get; set; }
        public long PriceListId { get; set; }
        public decimal InvoicedQty { get; set; }
        public decimal DcQty { get; set; }
        public decimal Availability { get; set; }
        public long DiscountGroupId { get; set; }
        public string DiscountGroupName { get; set; }
        public decimal UOMQuantity { get; set; }
        public decimal ConversionQuantity { get; set; }
        public decimal RowDiscount { get; set; }
        public string RemoteId { get; set; }
        public string RefOrderNo { get; set; } // the reference EstimateManager matches saved lines on
        public bool isChangeOrderStatus { get; set; }
        /// <summary>
        /// Packs and Pieces are whole-number ints, while PackCount and PackSize are decimals, so
        /// fractional pack values fit only in the latter two.
        /// </summary>
        public int Packs { get; set; }
        public decimal PackCount { get; set; }
        public decimal PackSize { get; set; }
        public int Pieces { get; set; }
        public decimal OptOutAmount { get; set; }
        public decimal RowOptOut { get; set; }
        public bool IsAfterTax { get; set; }
        public bool IsDraft { get; set; }
        public bool IsFoc { get; set; }
        public bool IsBoMItem { get; set; }
        public long MrpId { get; set; }
        public int StockJournalType { get; set; }
        public string SKU { get; set; }
        public string PortalCode { get; set; }
        public string SourceName { get; set; }
        public long PortalId { get; set; }
        public bool IsFlexibleQty { get; set; }
        public int EstimateTypeId { get; set; }
        public long OrderId { get; set; }
        public string OrderNo { get; set; }
        public long OrderTypeId { get; set; }
        public string EstimateNo { get; set; }
        public long PriceTypeId { get; set; }
        public decimal DefaultSize { get; set; }
        public long IndentItemId { get; set; }
        public long alternateunitid { get; set; }
        public string CategoryName { get; set; }
    } 
}
