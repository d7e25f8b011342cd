/*
 * Maps one price code row of GalmelioTransact_PriceCodes, holding its name, Code, SeriesId, LOBId
 * and the settings for percentage, fixed value, rounding and tax.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;


namespace Galmelio.Transact.PriceLists.Entities
{
    /// <summary>
    /// Price code with its percentage or fixed amount, rounding and tax rules, stored in
    /// GalmelioTransact_PriceCodes.
    /// </summary>
    [Serializable]
    [Table("GalmelioTransact_PriceCodes")]
    internal class PriceCodeEntity : BaseEntity
    {
        /// <summary>
        /// The database fills this identity key on insert and stores it in column PriceCodeId, the
        /// same name that __PkColumn returns.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("PriceCodeId")]
        public long __Id { get; set; }

        public string __PkColumn { get { return "PriceCodeId"; } }

        public string TableName { get { return "GalmelioTransact_PriceCodes"; } }

        public string PriceCodeName { get; set; }

        public string Description { get; set; }

        public long LOBId { get; set; }

        public string Code { get; set; }

        public long SeriesId { get; set; }

        /// <summary>
        /// Percentage and FixedValue are nullable, so a stored null stays distinct from a zero.
        /// </summary>
        public decimal? Percentage { get; set; }

        public decimal? FixedValue { get; set; }

        public bool IsItemwise { get; set; }

        /// <summary>
        /// RoundingId is an int, unlike the long ids in this class, and no rounding is applied
        /// here.
        /// </summary>
        public int RoundingId { get; set; }

        public bool TaxInclusive { get; set; }

        public bool IncludeExcise { get; set; }
    }
}
