/*
 * Maps one row of the GalmelioTransact_LedgerGroups table to an entity with a database-generated
 * long key, a group name, series, installed app, code and ledger type id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Entities
{
    [Serializable]
    [Table("GalmelioTransact_LedgerGroups")]
    internal class LedgerGroupEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// The database assigns this key on insert and stores it in the LedgerGroupId column.
        /// </summary>
        [Column("LedgerGroupId")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        public string GroupName { get; set; }
        public long SeriesId { get; set; }
        public long InstalledAppId { get; set; }
        public string Code { get; set; }
        public int LedgerTypeId { get; set; }
        public string __PkColumn => "LedgerGroupId";
        public string __TableName => "GalmelioTransact_LedgerGroups";
    }
}
