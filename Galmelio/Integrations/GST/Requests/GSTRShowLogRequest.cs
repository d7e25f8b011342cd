/*
 * A serializable request that combines fields of a GST return log entry with fields of a single
 * invoice log row, together with date ranges and a list of tax classification data.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Requests
{
    [Serializable]
    public class GSTRShowLogRequest : BaseRequest
    {
        public long GSTLogId { get; set; }
        /// <summary>
        /// Holds the tax classification and invoice pairs that the request applies to. It is null
        /// unless assigned.
        /// </summary>
        public System.Collections.Generic.List<TaxclassandInvoiceData> TaxClassificationData { get; set; }
        public long GSTRLogId { get; set; }
        public long InvoiceId { get; set; }
        public int GSTStatusId { get; set; }
        public string Note { get; set; }
        public int SyncLogStatusId { get; set; }
        public long GSTIntegratorId { get; set; }
        public string InvoiceNo { get; set; }
        public long StageId { get; set; }
        public DateTime StageUpdatedDate { get; set; }
        public string ReturnPeriod { get; set; }
        /// <summary>
        /// VersionGuid is a Guid here, while GSTRLogInfo reads the log's VersionGuid as a string.
        /// </summary>
        public Guid VersionGuid { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int TaxclassificationId { get; set; }
        public string GSTR1Type { get; set; }
        /// <summary>
        /// POS is an int here, while GSTRLogInfo reads POS as a string and joins it against a state
        /// code.
        /// </summary>
        public int POS { get; set; }
        public string FromGSTNo { get; set; }
        public string ToGSTNo { get; set; }
        public string Flag { get; set; }
        public int InvoiceTypeId { get; set; }
        public DateTime Fromdate { get; set; }
        public DateTime ToDate { get; set; }
    }
}
