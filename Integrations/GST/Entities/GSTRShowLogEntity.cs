/*
 * Maps one row of galmeliotransact_gstrshowlog, a log entry for one return section. It records the
 * section type, tax classification, invoice type, place of supply, status, and the stage with the
 * time that stage was last updated. The key is an identity column assigned by the database on
 * insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Integrations.GST.Entities
{
    /// <summary>
    /// Show log row for one return section. The key is __Id, stored in the identity column
    /// GSTRLogId.
    /// </summary>
    internal class GSTRShowLogEntity : BaseEntity, IEntity<long>, IEntity
    {
        #region "fields"

        public int TaxclassificationId { get; set; }

        public string Note { get; set; }
        public int SyncLogStatusId { get; set; }
        public string ReturnPeriod { get; set; }
        public string GSTR1Type { get; set; }
        public int GSTStatusId { get; set; }
        public int InvoiceTypeId { get; set; }
        public long GSTIntegratorId { get; set; }
        public long StageId { get; set; }
        public DateTime StageUpdatedDate { get; set; }
        public string POS { get; set; }

        #endregion

        /// <summary>
        /// Must stay equal to the Column name on __Id below, since both refer to the same key
        /// column.
        /// </summary>
        public string __PkColumn => "GSTRLogId";
        public string __TableName => "galmeliotransact_gstrshowlog";
        [Column("GSTRLogId")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }

        /// <summary>
        /// Always returns false, so this entity is never reported as transient, whether or not __Id
        /// has been assigned yet. The invoice log entity defines no such method.
        /// </summary>
        public bool IsTransient()
        {
            return false;
        }
    }
}
