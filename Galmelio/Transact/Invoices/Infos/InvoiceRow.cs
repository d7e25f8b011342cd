/*
 * Holds one invoice line as a flat data record. It carries item identity, tax group, unit and
 * pricing, several quantity counts in units and packs, discounts, tax and excise amounts, account
 * and price list, inventory and wallet values, and switches for batch, Mrp, offers and multiple
 * units of measure. The class only stores values: it has no table name, default sort or query of
 * its own, so the code that builds or reads it sets every value.
 */
using System.Collections.Generic;
using System.Data.Common;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Galmelio.Transact.Inventory.Infos;

namespace Galmelio.Transact.Invoices.Infos
{
    /// <summary>
    /// Unlike the other records in this namespace, it derives from BaseInfo without implementing
    /// IInfo.
    /// </summary>
    public class InvoiceRow : BaseInfo
    {
        /// <summary>
        /// Names most of the properties one to one, but not all of them; TotalQuantity,
        /// OverAllDiscount, MrpId, BatchId and MultipleUoms, for example, have no entry.
        /// </summary>
        public enum Property
        {
            OrderItemId,
            InvoiceItemId,
            ItemId,
            ItemName, 
            ItemSKU,
            ItemStatus,
            TaxGroupId,
            TaxGroupName,
            Description,
            UnitId,
            UnitName,
            ListPrice,
            CalculatedUnitPrice,
            Packs,
            Quantity,            
            DeliveredPacks,
            DeliveredQuantity,
            InvoicedPacks,
            InvoicedQuantity,
            TotalPacks,
            AddlDiscountPercent,
            AddlDisountValue,
            CreditNote,
            TaxAmount,
            DiscountAmount,
            TotalAmount,
            PackSize,
            PackCount,
            UnitPrice,
            PriceListId,
            AccountName,
            AccountId,
            IncludedQuantity,
            WalletId,
            AvailableQty,
            AvailablePacks,
            InventoryTypeId,
            IsTaxInclusive,
            Adjustment,
            TarrifNo,
            ExciseAmount,
            DiscountName,
            DiscountId,
            Pieces,
            ExciseRegnNo,
            Leverage,
            LastBillAmount,
            RefNo,
        }
        /// <summary>
        /// OrderItemId and InvoiceItemId are separate keys, so one row can refer to its order line
        /// and its invoice line at once.
        /// </summary>
        public long OrderItemId { set; get; }
        public long InvoiceItemId { set; get; }
        public long ItemId { set; get; }

        public string ItemName { set; get; }

        public string ItemSKU { set; get; }

        public int ItemStatus { set; get; }

        public long TaxGroupId { set; get; }
        public string TaxGroupName { set; get; }
        public string Description { set; get; }
        public long UnitId { set; get; }

        public string UnitName { set; get; }

        /// <summary>
        /// ListPrice, CalculatedUnitPrice and UnitPrice are independent values; nothing in this
        /// class computes one from another.
        /// </summary>
        public decimal ListPrice { set; get; }

        public decimal CalculatedUnitPrice { set; get; }

        /// <summary>
        /// Packs and Quantity, with their Delivered and Invoiced counterparts, are separate
        /// decimals; nothing here derives one from another or keeps them consistent with PackSize.
        /// </summary>
        public decimal Packs { set; get; }

        public decimal Quantity { set; get; }

        public decimal DeliveredPacks { set; get; }

        public decimal DeliveredQuantity { set; get; }

        public decimal InvoicedPacks { set; get; }

        public decimal InvoicedQuantity { set; get; }
        public decimal TotalPacks { set; get; }

        public decimal TotalQuantity { set; get; }

        public decimal AddlDiscountPercent { set; get; }

        public decimal AddlDisountValue { set; get; }

        public decimal OverAllDiscount { set; get; }

        public decimal CreditNote { set; get; }

        public decimal TaxAmount { set; get; }

        public decimal DiscountAmount { set; get; }

        public decimal TotalAmount { set; get; }
        /// <summary>
        /// PackSize and PackCount are stored as given and are not used here to convert between
        /// packs and quantity.
        /// </summary>
        public decimal PackSize { set; get; }
        public decimal PackCount { set; get; }

        public decimal UnitPrice { set; get; }

        public long PriceListId { set; get; }

        public string AccountName { set; get; }

        public long AccountId { set; get; }

        public decimal IncludedQuantity { set; get; }

        public long WalletId { set; get; }
        public decimal AvailableQty { set; get; }
        public decimal AvailablePacks { set; get; }

        public long InventoryTypeId { get; set; }
        public bool IsTaxInclusive { get; set; }
        public decimal Adjustment { get; set; }
        public string TariffNo { set; get; }

        public decimal ExciseAmount { set; get; }

        public string DiscountName { get; set; }

        public long DiscountId { set; get; }

        /// <summary>
        /// Pieces is an int while the pack and quantity values are decimals, so it cannot hold a
        /// fractional count.
        /// </summary>
        public int Pieces { set; get; }

        public string ExciseRegnNo { set; get; }

        public int Leverage { set; get; }

        public decimal LastBillAmount { set; get; }

        public string RefNo { set; get; }

        public bool EnableBatchNo { get; set; }

        public bool EnableMrp { get; set; }

        public bool IsOfferAvailable { get; set; }

        public bool IsFocAvailable { get; set; }


        public long MrpId { get; set; }

        public long BatchId { get; set; }

        /// <summary>
        /// This flag is not tied to MultipleUoms: the list starts out null and nothing here fills
        /// it when the flag is set.
        /// </summary>
        public bool IsMultilpeUOMs { set; get; }
        public bool IsSpecialPrice { set; get; }

        public List<UOMSchemaDetails> MultipleUoms { set; get; }
    }
}
