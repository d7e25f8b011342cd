/*
 * Maps one price list header row of GalmelioTransact_PriceLists, holding its name, date, Code,
 * SeriesId, LobId and InstalledAppId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;


namespace Galmelio.Transact.PriceLists.Entities
{
    /// <summary>
    /// Header of a price list, keyed by PriceListId in GalmelioTransact_PriceLists.
    /// </summary>
    [Serializable]
    [Table("GalmelioTransact_PriceLists")]
    internal class PriceListEntity : BaseEntity
    {
        /// <summary>
        /// The database assigns this identity key on insert and stores it in column PriceListId,
        /// the same name that __PkColumn returns.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("PriceListId")]
        public long __Id { get; set; }

        public string __PkColumn { get { return "PriceListId"; } }

        public string __TableName { get { return "GalmelioTransact_PriceLists"; } }

        public string PriceListName { get; set; }

        public DateTime PriceListDate{ get; set; }

        public string Code	 { get; set; }

        public long SeriesId { get; set; }

        /// <summary>
        /// IsDefault and AveragePrice are nullable, so a null column value stays distinct from
        /// false or zero.
        /// </summary>
        public bool? IsDefault { get; set; }

        public long LobId { get; set; }

        public long InstalledAppId { get; set; }

        public decimal? AveragePrice { get; set; }
    }
}
