/*
 * Maps one estimate header row: a database-generated key plus the tax, discount, charges, amount
 * and other-tax totals, all kept as decimals.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Estimates.Entities
{
    /// <summary>
    /// One row of galmeliotransact_estimates, with the header totals RefreshTotalsAsync writes.
    /// </summary>
    [Table("GalmelioTransact_Estimates")]
    [Serializable]
    public class EstimateEntity : BaseEntity
    {
        /// <summary>
        /// The database assigns this key on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EstimateId { get; set; }
        public decimal Tax { get; set; }
        public decimal Discount { get; set; }
        public decimal Charges { get; set; }
        public decimal Amount { get; set; }
        public decimal OtherTax { get; set; }

        /// <summary>
        /// The lower-case table and key names the entity reports, next to the mixed-case name in
        /// the Table attribute.
        /// </summary>
        public string __TableName { get { return "galmeliotransact_estimates"; } }
        public string __PkColumn { get { return "estimateid"; } }
    }
}
