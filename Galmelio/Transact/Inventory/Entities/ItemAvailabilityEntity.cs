/*
 * Maps one row of galmeliotransact_itemavailability: the quantity of one item at one branch under
 * one MRP, keyed by an identity value the database assigns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Entities
{
    /// <summary>
    /// The available quantity of an item (by MRP and branch) as DcManager writes it.
    /// </summary>
    [Serializable, Table(ItemAvailabilityEntity.c_TableName)]
    public class ItemAvailabilityEntity : BaseEntity, IEntity<Int64>
    {
        public const String c_TableName = "galmeliotransact_itemavailability";

        /// <summary>
        /// The database generates ItemAvailabilityId as an identity value when a row is inserted.
        /// </summary>
        [Column("ItemAvailabilityId"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 __Id { get; set; }
        public Int64 ItemId { get; set; }
        public Int64 BranchId { get; set; }
        public Int64 MrpId { get; set; }
        /// <summary>
        /// Quantity is a decimal, so loose and fractional quantities are kept exactly.
        /// </summary>
        public Decimal Quantity { get; set; }
        public DateTime OldLastUpdatedDate { get; set; }
        public bool IsmanualsecData { get; set; }
        public bool IsClaim { get; set; }
        public string __TableName => c_TableName;
        public string __PkColumn => "ItemAvailabilityId";
    }
}
