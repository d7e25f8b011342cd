/*
 * Maps one row of the GalmelioTransact_OrderItems table to an object, with one settable property
 * per column, for use through the platform's BaseEntity and IEntity<long> types. The table name is
 * written out three times: in the Table attribute, in the Table constant and in __TableName. The
 * key column name is written out twice: in the Column attribute and in __PkColumn. A rename must
 * change every copy, or hand-built queries and the mapped class will point at different names.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Entities
{
    /// <summary>
    /// Serializable lets runtime serializers write instances out; apart from the constants and
    /// fixed getters, the class holds only plain auto-properties.
    /// </summary>
    [Serializable]
    [Table("GalmelioTransact_OrderItems")]
    public class OrderItemEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// The Identity option makes the database assign this key on insert, so the value comes
        /// from the database rather than from code that builds the entity. The property name
        /// differs from the column name, so only the Column attribute links them.
        /// </summary>
        [Column("OrderItemId")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }       

        /// <summary>The table and its column names, for queries built by hand.</summary>
        public const string Table = "GalmelioTransact_OrderItems";
        /// <summary>
        /// These are lowercase column names for raw SQL. OrderItemId here is the key column that
        /// __Id maps to.
        /// </summary>
        public static class Fields
        {
            public const string OrderItemId = "orderitemid";
            public const string OrderId = "orderid";
            public const string OrderItemIndex = "orderitemindex";
            public const string OrderItemStatusId = "orderitemstatusid";
            public const string _Status = "statusid";
        }

        /// <summary>The owner and the outside system's id of the line (audit columns the insert writes).</summary>
        public long ownerid { get; set; }
        public string remoteid { get; set; }

        public long OrderId { get; set; }

        public long ItemId { get; set; }

        public string Description { get; set; }

        public long OrderItemStatusId { get; set; }

        public decimal Quantity { get; set; }

        public decimal ReturnedQty { get; set; }

        public decimal UnitPrice { get; set; }

        public bool HideOnInvoice { get; set; }

        public bool ExchangeDC { get; set; }

        public decimal ExpectedPrice { get; set; }

        public decimal DiscountPercent { get; set; }

        public decimal DiscountValue { get; set; }

        public string RefNo { get; set; }

        public long TaxGroupId { get; set; }

        public long ParentId { get; set; }

        public decimal TaxTotal { get; set; }

        public decimal RowTotal { get; set; }

        public decimal ExciseAmount { get; set; }

        public bool IsEstConfirmed { get; set; }

        public int DeliveryDays { get; set; }

        public long PriceListId { get; set; }

        public decimal InvoicedQty { get; set; }

        public decimal DcQty { get; set; }

        public long DiscountGroupId { get; set; }

        public decimal RowDiscount { get; set; }

        public decimal Packs { get; set; }

        public decimal Pieces { get; set; }

        public bool IsAfterTax { get; set; }

        public decimal In_DcQty { get; set; }

        public decimal Out_DcQty { get; set; }

        public decimal OptOutAmount { get; set; }

        public decimal RowOptOut { get; set; }

        public bool IsFoc { get; set; }

        public int StockJournalType { get; set; }

        public long StockJournalMrpId { get; set; }

        public bool IsFlexibleQty { get; set; }

        public int OrderItemIndex { get; set; }

        public decimal ConfirmedQty { get; set; }

        public decimal ActualQty { get; set; }

        public int PriceTypeId { get; set; }

        public long RefOrderItemId { get; set; }

        public string RefItemIds { get; set; }

        public string RefOrderItemIds { get; set; }

        public long AlternateUnitId { get; set; }

        public decimal DefaultSize { get; set; }

        public long InstalledAppId { get; set; }

        public decimal ConversionQuantity { get; set; }

        public string CategoryName { get; set; }

        public int ItemTypeId { get; set; }
        
        public bool IsItemLock { get; set; }

        /// <summary>
        /// This fixed string is not read from the Table attribute or the Table constant, so it has
        /// to be kept equal to both by hand.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "GalmelioTransact_OrderItems";
            }
        }

        /// <summary>
        /// This gives the key's column name, not the property name __Id, to match the Column
        /// attribute on __Id.
        /// </summary>
        public string __PkColumn
        {
            get
            {
                return "OrderItemId";
            }
        }
    }
}
