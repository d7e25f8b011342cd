/*
 * Maps one GalmelioTransact_PriceValues row, which holds an item's list, purchase, pack, piece and
 * Mrp prices and its excise figures, linked by PriceListId and MrpId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;


namespace Galmelio.Transact.PriceLists.Entities
{
    [Serializable]
    [Table("GalmelioTransact_PriceValues")]
    internal class PriceValueEntity : BaseEntity
    {
        /// <summary>
        /// The database assigns this identity key on insert, and Column maps it to PriceValueId,
        /// the same name that __PkColumn returns.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("PriceValueId")]
        public long __Id { get; set; }

        public string __PkColumn { get { return "PriceValueId"; } }
        public string __TableName { get { return "GalmelioTransact_PriceValues"; } }

        public long PriceListId { get; set; }

        public decimal ListPrice { get; set; }

        public decimal PurchasePrice { get; set; }

        public decimal PackPrice { get; set; }

        public decimal PiecePrice { get; set; }

        public long ItemId { get; set; }

        public decimal Mrp { get; set; }

        public long PriceStatusId { get; set; }

        /// <summary>
        /// Excise and ExcisePercent are separate non-nullable decimals, and nothing in this class
        /// derives one from the other.
        /// </summary>
        public decimal Excise { get; set; }

        public decimal ExcisePercent { get; set; }

        public long MrpId { get; set; }
    }
}
