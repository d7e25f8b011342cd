/*
 * Maps one row of GalmelioTransact_Mrps, which holds an item's Mrp amount with a FromDate and a
 * ToDate and is keyed by an identity MrpId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;


namespace Galmelio.Transact.PriceLists.Entities
{
    [Serializable]
    [Table("GalmelioTransact_Mrps")]
    internal class MRPEntity : BaseEntity
    {
        /// <summary>
        /// The database assigns __Id on insert, and Column maps it to MrpId, the same name that
        /// __PkColumn returns.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("MrpId")]
        public long __Id { get; set; }

        public string __PkColumn { get { return "MrpId"; } }

        public string __TableName { get { return "GalmelioTransact_Mrps"; } }

        public decimal Mrp { get; set; }

        public long ItemId { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }
    }
}
