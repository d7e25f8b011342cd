/*
 * Maps one row of the galmeliotransact_ledgerparents table, linking a ledger id and name to a
 * parent id, under a long key the database generates on insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Entities
{
    [Serializable]
    [Table("galmeliotransact_ledgerparents")]
    public class LedgerParentEntity : BaseEntity, IEntity<long>
    {
        [Column("ledgerparentid")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        public long LedgerparentId { get; set; }
        public long ParentId { get; set; }
        public long LedgerId { get; set; }
        public string LedgerName { get; set; }
        /// <summary>
        /// These literals repeat the lowercase Table and Column attribute values and must change
        /// along with them.
        /// </summary>
        public string __PkColumn => "ledgerparentid";

        public string __TableName => "galmeliotransact_ledgerparents";
    }
}
