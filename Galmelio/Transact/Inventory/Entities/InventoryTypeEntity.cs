using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Entities
{
    /// <summary>
    /// An inventory type as ItemManager seeds it. The type's id is fixed by the caller (not given by
    /// the database): a new row is written with its InventoryTypeId, an existing one is updated by it.
    /// </summary>
    [Serializable, Table(InventoryTypeEntity.c_TableName)]
    public class InventoryTypeEntity : BaseEntity, IEntity<Int64>
    {
        public const String c_TableName = "galmeliotransact_inventorytypes";

        private Int64 _id;

        [Column("InventoryTypeId"), Key]
        public Int64 __Id { get => _id == 0 ? InventoryTypeId : _id; set => _id = value; }
        public Int64 InventoryTypeId { get; set; }
        public String InventoryTypeName { get; set; }
        public override bool __IsIdentity => false;
        public override string __TableName => c_TableName;
        public override string __PkColumn => "InventoryTypeId";
    }
}
