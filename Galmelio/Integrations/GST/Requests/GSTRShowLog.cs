/*
 * Carries a request over the GSTR1 sync logs. It combines the fields of an invoice log row with
 * those of a show log row, plus a date range and per-classification selections. GSTLogId and
 * GSTRLogId share their names with the key columns of the invoice log and show log tables.
 */
using System;
using Unibase.Platform.Data;
using System.Collections.Generic;


namespace Galmelio.Integrations.GST.Requests
{
    [Serializable]
    public class GSTRShowLog : BaseRequest
    {
        public long GSTLogId { get; set; }
        public List<TaxclassandInvoiceData> TaxClassificationData { get; set; }
        public long GSTRLogId { get; set; }
        public long InvoiceId { get; set; }
        public int GSTStatusId { get; set; }
        public string Note { get; set; }
        public int SyncLogStatusId { get; set; }
        public long GSTIntegratorId { get; set; }
        public string InvoiceNo { get; set; }
        public long StageId { get; set; }
        /// <summary>
        /// StageUpdatedDate, InvoiceDate, Fromdate and ToDate are non-nullable DateTime values.
        /// When unset they hold DateTime.MinValue rather than null.
        /// </summary>
        public DateTime StageUpdatedDate { get; set; }
        public string ReturnPeriod { get; set; }
        public Guid VersionGuid { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int TaxclassificationId { get; set; }
        /// <summary>
        /// Matches GSTR1Type on the show log entity, which records the section type of a show log
        /// row.
        /// </summary>
        public string GSTR1Type { get; set; }

        public string POS { get; set; }
        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }
        public string Flag { get; set; }
        public int InvoiceTypeId { get; set; }
        public DateTime Fromdate { get; set; }
        public DateTime ToDate { get; set; }
    }
}
