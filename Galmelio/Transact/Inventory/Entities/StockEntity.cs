/*
 * Maps one stock row of galmeliotransact_stocks: which item it is, how it is packed, where it sits
 * now and the challan lines it came in and went out on, keyed by a database identity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Entities
{
    /// <summary>
    /// A stock row (one serial number, pack or loose quantity) as DcManager writes it.
    /// </summary>
    [Serializable, Table(StockEntity.c_TableName)]
    public class StockEntity : BaseEntity, IEntity<Int64>
    {
        public const String c_TableName = "galmeliotransact_stocks";

        [Column("StockId"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 __Id { get; set; }
        public Int64 ItemId { get; set; }
        public int StockTypeId { get; set; }
        public int PackingTypeId { get; set; }
        public string PackageName { get; set; }
        public string SerialNo { get; set; }
        /// <summary>
        /// InwardDCItemId and OutwardDcItemId are the challan lines the stock arrived on and left
        /// on; DcManager's stock reads match a line against either one.
        /// </summary>
        public Int64 InwardDCItemId { get; set; }
        public Int64 OutwardDcItemId { get; set; }
        public int StockStatusId { get; set; }
        public Decimal Packs { get; set; }
        public Decimal Quantity { get; set; }
        public Int64 CurrentWarehouseId { get; set; }
        /// <summary>
        /// CurrentParentId and CurrentParentName identify the stock row this one is packed under;
        /// DcManager finds children by either.
        /// </summary>
        public Int64 CurrentParentId { get; set; }
        public string CurrentParentName { get; set; }
        public Int64 CurrentInchargeId { get; set; }
        public Int64 StageId { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public Int64 RefId { get; set; }
        public Int64 PartitionId { get; set; }
        public DateTime PlantRegisterDate { get; set; }
        public string __TableName => c_TableName;
        public string __PkColumn => "StockId";
    }
}
