/*
 * Maps one row of the GalmelioTransact_Ledgers table to a serializable entity built on BaseEntity.
 * The database assigns the key, and the two overrides at the end repeat the table and key column
 * names for code that works through BaseEntity instead of the mapping attributes.
 */
namespace Galmelio.Transact.Accounting.Entities
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Unibase.Platform.Data;

    [Serializable()]
    [Table("GalmelioTransact_Ledgers")]
    internal class LedgerEntity : BaseEntity
    {
        /// <summary>
        /// The database generates this identity value, so a new ledger is saved with it left at
        /// zero and the assigned id is read back afterwards. The property name differs from the
        /// column name, which is why the Column mapping to LedgerId is needed.
        /// </summary>
        [Key]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        [Column("LedgerId")]
        public Int64 __Id { get; set; }
        public Int64 FiscalYearId { get; set; }
        public Int64 LedgerGroupId { get; set; }
        public Int64 SeriesId { get; set; }

        public Int64 InstalledAppId { get; set; }
        public Int64 ParentId { get; set; }
        public decimal CB { get; set; }

        public decimal OB { get; set; }
        public string LedgerName { get; set; }
        public string ShortCode { get; set; }
        public string OBAction { get; set; }
        public string Description { get; set; }

        public string Notes { get; set; }

        public decimal ObAmount { get; set; }
        public DateTime ObDate { get; set; }
        public decimal MinCredit { get; set; }

        public decimal MinDebit { get; set; }
        public decimal MaxCredit { get; set; }
        public decimal MaxDebit { get; set; }
        public Int64 ObJournalId { get; set; }
        public Guid RefGuid { get; set; }
        public Boolean IsSystemGenerated { get; set; }

        public Int64 DefaultTaxGroupId { get; set; }
        public string PortalGroupIds { get; set; }
        public string PortalIds { get; set; }
        public Boolean EnableTDS { get; set; }

        public Boolean EnableReverseChg { get; set; }
        public Boolean EnableITC { get; set; }
        public Boolean EnableTCS { get; set; }
        public Int64 ContactId { get; set; }
        public string Code { get; set; }
        public Int64 OBActionId { get; set; }

        #region IEntity Implementation

        /// <summary>
        /// Both strings must stay equal to the Table attribute and the key's Column attribute
        /// above. Renaming one side without the other would leave the attribute mapping and
        /// BaseEntity pointing at different names.
        /// </summary>
        public override string __PkColumn => "LedgerId";
        public override string __TableName => "GalmelioTransact_Ledgers";

        #endregion IEntity Implementation
    }
}
