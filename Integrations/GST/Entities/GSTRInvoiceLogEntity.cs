using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations.Schema;

namespace Integrations.GST.Entities
{
    /// <summary>
    /// Per-invoice sync log row. The mapped key is named InvoiceId but is stored in column
    /// GSTLogId.
    /// </summary>
    internal class GSTRInvoiceLogEntity : BaseEntity, IEntity<long>, IEntity
    {
        #region "fields"

        /// <summary>
        /// The identity key maps to GSTLogId, matching __PkColumn. This property is database
        /// generated, so it is not an invoice id supplied by callers.
        /// </summary>
        [Column("GSTLogId")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long InvoiceId { get; set; }

        public int GSTStatusId { get; set; }
        public string Note { get; set; }
        public long GSTIntegratorId { get; set; }
        public int SyncLogStatusId { get; set; }
        public string InvoiceNo { get; set; }
        public long StageId { get; set; }
        public string ReturnPeriod { get; set; }
        /// <summary>
        /// Links this invoice row to its row in the show log.
        /// </summary>
        public long GSTRLogId { get; set; }
        public int TaxclassificationId { get; set; }

        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }

        #endregion

        public string __PkColumn => "GSTLogId";
        public string __TableName => "galmeliotransact_gstrinvoicelog";
        public long __Id { get; set; }
    }
}
