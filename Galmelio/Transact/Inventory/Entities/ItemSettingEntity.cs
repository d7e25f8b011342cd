/*
 * Maps one name-value setting of an item to galmeliotransact_itemsettings; an item with several
 * settings has one row for each, keyed by a database identity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Entities
{
    /// <summary>
    /// One named setting of an item (warranty, mileage...) as ItemManager writes it.
    /// </summary>
    [Serializable, Table(ItemSettingEntity.c_TableName)]
    public class ItemSettingEntity : BaseEntity, IEntity<Int64>
    {
        public const String c_TableName = "galmeliotransact_itemsettings";

        [Column("ItemSettingId"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 __Id { get; set; }
        public Int64 ItemId { get; set; }
        /// <summary>
        /// Name and value are both free strings; nothing here restricts which names are used or
        /// parses the value.
        /// </summary>
        public String SettingName { get; set; }
        public String SettingValue { get; set; }
        public override string __TableName => c_TableName;
        public override string __PkColumn => "ItemSettingId";
    }
}
