/*
 * Maps one item line to its table through both data annotations and the __TableName and __PkColumn
 * properties: quantity, price, discounts, numbered tax names and amounts, and links to related
 * items, batches and units. Items point to their journal line through JournalEntryId rather than
 * to the journal itself. Unlike the other journal entities, it is marked Serializable and declares
 * its identity key with an attribute instead of overriding __IsIdentity.
 */
using System;
using Unibase.Platform.Data;
using System.Data.Common;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galmelio.Transact.Accounting.Entities
{
    /// <summary>
    /// Serializable, and mapped through data annotations to GalmelioTransact_JournalItems; the
    /// table name is also repeated in __TableName, so both have to change together.
    /// </summary>
    [Serializable]
    [Table("GalmelioTransact_JournalItems")]
    public class JournalItemEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// The column name here repeats the one __PkColumn returns, and the identity option marks
        /// the value as generated by the database; keep the attribute and __PkColumn on the same
        /// name.
        /// </summary>
        [Column("JournalItemId")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }

        public long JournalEntryId { get; set; }

        public string Description { get; set; }

        public int JournalItemStatusId { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public long ItemId { get; set; }

        public decimal DiscountAmount { get; set; }

        public decimal DiscountPercent { get; set; }

        public decimal RowDiscount { get; set; }

        public string RefNo { get; set; }

        public decimal RowTotal { get; set; }

        public decimal RowTax { get; set; }

        public int Packs { get; set; }

        public int Pieces { get; set; }

        public decimal ReturnedQty { get; set; }

        public decimal TaxAdjustment { get; set; }

        public decimal AssesableAdjustment { get; set; }

        public long RefJournalItemId { get; set; }

        public long MrpId { get; set; }

        public long OrderItemId { get; set; }

        public long DcItemId { get; set; }

        public long BatchId { get; set; }

        public long AlternateUnitId { get; set; }

        public decimal DefaultSize { get; set; }

        public decimal itemassessableamount { get; set; }

        public decimal CalculatedPrice { get; set; }

        public decimal TotalDiscountValue { get; set; }

        public decimal TaxAmount { get; set; }

        /// <summary>
        /// Tax slots run from 1 to 5, each a name paired with the amount of the same number; a
        /// sixth tax would need a new pair of properties and columns.
        /// </summary>
        public string Tax1Name { get; set; }

        public string Tax2Name { get; set; }

        public string Tax3Name { get; set; }

        public string Tax4Name { get; set; }

        public string Tax5Name { get; set; }

        public decimal Tax1Amount { get; set; }

        public decimal Tax2Amount { get; set; }

        public decimal Tax3Amount { get; set; }

        public decimal Tax4Amount { get; set; }

        public decimal Tax5Amount { get; set; }

        public decimal NetPurPrice { get; set; }

        public decimal NetPrice { get; set; }

        public decimal AdditionalDiscountValue { get; set; }

        public long ParentBomItemId { get; set; }

        public decimal ConversionQuantity { get; set; }

        public decimal OverAllDiscount { get; set; }

        public string __PkColumn => "JournalItemId";
        public string __TableName => "GalmelioTransact_JournalItems";
    }
}
