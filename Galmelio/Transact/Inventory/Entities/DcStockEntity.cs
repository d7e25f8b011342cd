using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Entities
{
    /// <summary>
    /// The link of a stock row to a challan line (galmeliotransact_dcstocks) as DcManager writes it.
    /// </summary>
    [Serializable, Table(DcStockEntity.c_TableName)]
    public class DcStockEntity : BaseEntity, IEntity<Int64>
    {
        public const String c_TableName = "galmeliotransact_dcstocks";

        [Column("DcStockId"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 __Id { get; set; }
        public Int64 DcItemId { get; set; }
        public Int64 StockId { get; set; }
        public Int64 ParentId { get; set; }
        public Decimal Packs { get; set; }
        public string __TableName => c_TableName;
        public string __PkColumn => "DcStockId";
    }
}
