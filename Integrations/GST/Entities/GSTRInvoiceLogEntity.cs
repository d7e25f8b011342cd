/*
 * Maps one row of galmeliotransact_gstrinvoicelog, the sync log for a single invoice. It stores
 * the invoice id and number, status, stage, return period, tax classification and both GST
 * numbers. It also holds a GSTRLogId named like the show log's key column.
 */
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations.Schema;

namespace Integrations.GST.Entities
{
    /// <summary>
    /// Per-invoice sync log row. The key is __Id, stored in the identity column GSTLogId.
    /// </summary>
    internal class GSTRInvoiceLogEntity : BaseEntity, IEntity<long>, IEntity
    {
        #region "fields"

        public long InvoiceId { get; set; }

        public int GSTStatusId { get; set; }
        public string Note { get; set; }
        public long GSTIntegratorId { get; set; }
        public int SyncLogStatusId { get; set; }
        public string InvoiceNo { get; set; }
        public long StageId { get; set; }
        public string ReturnPeriod { get; set; }
        public long GSTRLogId { get; set; }
        public int TaxclassificationId { get; set; }

        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }

        #endregion

        /// <summary>
        /// Names the same column as the Column attribute on __Id, so the two strings are kept
        /// equal.
        /// </summary>
        public string __PkColumn => "GSTLogId";
        public string __TableName => "galmeliotransact_gstrinvoicelog";
        [Column("GSTLogId")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
    }
}
