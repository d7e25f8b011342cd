/*
 * Maps one row of the GalmelioTransact_EstimateItems table to a class derived from BaseEntity, one
 * property per column, with the key column EstimateItemId bound to the EstimateId property and
 * numbered by the database. The table and key names also appear as the read-only strings
 * __TableName and __PkColumn, so they must stay in step with the attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Estimates.Entities
{
    [Table("GalmelioTransact_EstimateItems")]
    [Serializable]
    public class EstimateItemEntity : BaseEntity
    {
        /// <summary>
        /// The key property is named EstimateId, but the Column attribute binds it to
        /// EstimateItemId; with Identity the database assigns the value on insert, so a new
        /// entity's own value here is not what ends up stored.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("EstimateItemId")]
        public long EstimateId { get; set; }
        public long ItemId { get; set; }
        public decimal RowTax { get; set; } // the line's tax, that RefreshTotalsAsync writes
        public string remoteid { get; set; } // the id of the line on the device it came from
        public string Description { get; set; }
        public long EstimateItemStatusId { get; set; }
        public decimal ConversionQuantity { get; set; }
        public decimal Quantity { get; set; }
        public decimal ReturnedQty { get; set; }
        /// <summary>
        /// Unlike ExpectedPrice, the price may be null, so readers must handle a missing price
        /// separately from zero.
        /// </summary>
        public decimal? UnitPrice { get; set; }
        public bool HideOnInvoice { get; set; }
        public bool ExchangeDC { get; set; }
        public decimal ExpectedPrice { get; set; }
        public decimal? DiscountPercent { get; set; }
        public decimal? DiscountValue { get; set; }
        public string RefNo { get; set; }
        public long TaxGroupId { get; set; }
        public long ParentId { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal RowTotal { get; set; }
        public decimal ExciseAmount { get; set; }
        /// <summary>
        /// Nullable, so a line can be confirmed, unconfirmed or not yet set.
        /// </summary>
        public bool? IsEstConfirmed { get; set; }
        public int DeliveryDays { get; set; }
        public long PriceListId { get; set; }
        public decimal InvoicedQty { get; set; }
        public decimal DcQty { get; set; }
        public long DiscountGroupId { get; set; }
        public decimal RowDiscount { get; set; }
        public int Packs { get; set; }
        public int Pieces { get; set; }
        public bool IsAfterTax { get; set; }
        public decimal In_DcQty { get; set; }
        public decimal Out_DcQty { get; set; }
        public decimal OptOutAmount { get; set; }
        public decimal RowOptOut { get; set; }
        public bool IsFoc { get; set; }
        public int StockJournalType { get; set; }
        public long StockJournalMrpId { get; set; }
        public long PriceTypeId { get; set; }
        public bool IsFlexibleQty { get; set; }
        public string RefItemIds { get; set; }
        public string RefEstimateItemIds { get; set; }
        public long AlternateUnitId { get; set; }
        public decimal DefaultSize { get; set; }
        public long InstalledAppId { get; set; }
        public long IndentItemId { get; set; }
        public string CategoryName { get; set; }
        public int EstimateItemIndex { get; set; }
        /// <summary>
        /// Separate from the EstimateId key and has no mapping attributes of its own.
        /// </summary>
        public long __Id { get; set; }
        /// <summary>
        /// Expression-bodied and get-only, so this and __TableName return fixed text that repeats
        /// the Column and Table attributes above; renaming one without the other makes them
        /// disagree.
        /// </summary>
        public string __PkColumn => "EstimateItemId";
        public string __TableName => "GalmelioTransact_EstimateItems";
    }
}
