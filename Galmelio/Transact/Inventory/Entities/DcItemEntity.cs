/*
 * Maps a row of the delivery items table for the platform data layer. The Table and Column
 * annotations and the IEntity members __TableName and __PkColumn name the same table and key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Entities
{
    /// <summary>
    /// A line of a delivery challan or goods receipt as DcManager writes it.
    /// </summary>
    [Serializable, Table(DcItemEntity.c_TableName)]
    public class DcItemEntity : BaseEntity, IEntity<Int64>
    {
        /// <summary>
        /// Used by both the Table attribute and __TableName, so a change here moves both together.
        /// </summary>
        public const String c_TableName = "galmeliotransact_dcitems";
        /// <summary>Column names for queries built by hand (OrderManager).</summary>
        public static class Fields { public const string DcRefStatusId = "dcrefstatusid"; }

        /// <summary>
        /// Identity means the database assigns the key on insert, so a new row's __Id is not set by
        /// the caller.
        /// </summary>
        [Column("DcItemId"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 __Id { get; set; }
        public Int64 DcId { get; set; }
        public Int64 ItemId { get; set; }
        public Int64 OrderItemId { get; set; }
        public Int64 ParentId { get; set; }
        public Int64 MrpId { get; set; }
        public Int64 BatchId { get; set; }
        public Int64 AlternateUnitId { get; set; }
        public Decimal DefaultSize { get; set; }
        public Decimal Weight { get; set; }
        public int DcItemStatusId { get; set; }
        public Decimal UPrice { get; set; }
        public Decimal Packs { get; set; }
        public Decimal Pieces { get; set; }
        /// <summary>
        /// Each quantity has an In_ and an Out_ column. This class keeps them as separate values
        /// with no link between them.
        /// </summary>
        public Decimal In_Quantity { get; set; }
        public Decimal Out_Quantity { get; set; }
        public Decimal In_DeliveredQty { get; set; }
        public Decimal Out_DeliveredQty { get; set; }
        public Decimal In_DamagedQty { get; set; }
        public Decimal Out_DamagedQty { get; set; }
        public string __TableName => c_TableName;
        /// <summary>
        /// Must match the Column name on __Id, or the annotations and the IEntity members would
        /// name different keys.
        /// </summary>
        public string __PkColumn => "DcItemId";
    }
}
