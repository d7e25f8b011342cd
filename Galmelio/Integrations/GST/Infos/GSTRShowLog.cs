/*
 * Reads GST return show-log entries together with their per-invoice log rows and the name of the
 * state that each entry's POS code matches. The Property enum ties each logical field to a source
 * table. The class properties carry their own Source attributes and receive the result rows.
 * GetQuery builds the full select, including its joins, column aliases and StatusId filter.
 * GetDefaultSort contributes no sort columns.
 */
using System;
using Unibase.Data.Attributes;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;

namespace Galmelio.Integrations.GST.Infos
{
    public class GSTRShowLog : BaseInfo, IInfo
    {

        /// <summary>
        /// The first three entries come from the invoice log and the rest from the show log. For
        /// GSTStatusId, an invoice-log status of 0 with a show-log status of 3 yields 3, and an
        /// invoice-log status of 2 yields 2. When no invoice-log row joins, the NULL comparison is
        /// not true, so the CASE falls back to the show-log value.
        /// </summary>
        public enum Property
        {
            [Source("galmeliotransact_gstrinvoicelog")]
            InvoiceId,
            [Source("galmeliotransact_gstrinvoicelog")]
            InvoiceNo,
            [Source("galmeliotransact_gstrinvoicelog")]
            GSTLogId,
            /// <summary>
            /// GSTRLogId is the key that GetQuery uses to left-join the show log to the invoice
            /// log, so every invoice-log row that shares it becomes its own result row.
            /// </summary>
            [Source("galmeliotransact_gstrshowlog")]
            GSTRLogId,
            /// <summary>
            /// The status comes from the invoice log when it is non-zero, otherwise from the show
            /// log.
            /// </summary>
            [Source("galmeliotransact_gstrinvoicelog", TransformSql = "(CASE WHEN galmeliotransact_gstrinvoicelog.GSTStatusId != 0 THEN galmeliotransact_gstrinvoicelog.GSTStatusId ELSE galmelioTransact_GSTRShowLog.GSTStatusId END) AS GSTStatusId")]
            GSTStatusId,
            [Source("GalmelioTransact_GSTRShowLog")]
            TaxclassificationId,
            /// <summary>
            /// The alias GSTRDescription matches the one GetQuery gives the show-log Note. This
            /// keeps it apart from the invoice log's Note, which comes back as InvoiceDescription.
            /// </summary>
            [Source("GalmelioTransact_GSTRShowLog", ColumnSource = "Note", Alias = "GSTRDescription")]
            Note,
            /// <summary>
            /// The alias GSTRSyncLogStatus matches GetQuery. The invoice log's SyncLogStatusId
            /// comes back separately as InvoiceSyncLogStatus, coalesced to 0.
            /// </summary>
            [Source("galmelioTransact_GSTRShowLog", ColumnSource = "SyncLogStatusId", Alias = "GSTRSyncLogStatus")]
            SyncLogStatusId,
            [Source("GalmelioTransact_GSTRShowLog")]
            ReturnPeriod,
            [Source("GalmelioTransact_GSTRShowLog")]
            GSTR1Type,
            [Source("GalmelioTransact_GSTRShowLog")]
            GSTIntegratorId,
            [Source("GalmelioTransact_GSTRShowLog")]
            StageId,
            /// <summary>
            /// GetQuery keeps only show-log rows whose StatusId equals 1.
            /// </summary>
            [Source("GalmelioTransact_GSTRShowLog")]
            StatusId,
            /// <summary>
            /// GetQuery matches POS against galmeliocrm_states.StateCode to fetch ToStateName. A
            /// POS with no matching state code still yields a row, with ToStateName null.
            /// </summary>
            [Source("GalmelioTransact_GSTRShowLog")]
            POS,
            [Source("GalmelioTransact_GSTRShowLog")]
            VersionGuid,
            [Source("GalmelioTransact_GSTRShowLog")]
            CreatedDate,
            [Source("GalmelioTransact_GSTRShowLog")]
            CreatedBy,
            [Source("GalmelioTransact_GSTRShowLog")]
            LastUpdatedDate,
            [Source("GalmelioTransact_GSTRShowLog")]
            TenantId,
            [Source("GalmelioTransact_GSTRShowLog")]
            InvoiceTypeId

        }
        /// <summary>
        /// GetQuery wraps InvoiceId in coalesce. A show-log entry with no invoice-log row therefore
        /// reports InvoiceId 0 rather than null.
        /// </summary>
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "InvoiceId")]
        public long InvoiceId { get; set; }
        [Source("galmeliotransact_gstrinvoicelog")]
        public string InvoiceNo { get; set; }
        /// <summary>
        /// GSTLogId is coalesced the same way, so it is 0 when no invoice-log row joins.
        /// </summary>
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "GSTLogId")]
        public long GSTLogId { get; set; }
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "GSTRLogId")]
        public long GSTRLogId { get; set; }
        [Source("galmeliotransact_gstrinvoicelog")]
        public int TaxclassificationId { get; set; }
        /// <summary>
        /// Same status fallback as the GSTStatusId enum entry.
        /// </summary>
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "GSTStatusId", TransformSql = "CASE WHEN galmeliotransact_gstrinvoicelog.GSTStatusId != 0 THEN galmeliotransact_gstrinvoicelog.GSTStatusId ELSE galmelioTransact_GSTRShowLog.GSTStatusId END)"),]
        public long GSTStatusId { get; set; }
        [Source("galmeliotransact_gstrinvoicelog")]
        public string Note { get; set; }
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "SyncLogStatusId")]
        public int SyncLogStatusId { get; set; }
        [Source("galmeliotransact_gstrinvoicelog")]
        public string ReturnPeriod { get; set; }
        [Source("galmeliotransact_gstrinvoicelog")]
        public string GSTR1Type { get; set; }
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "GSTIntegratorId")]
        public long GSTIntegratorId { get; set; }
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "pos")]
        public string POS { get; set; }
        /// <summary>
        /// The new modifier makes this property take the place of any StageUpdatedDate inherited
        /// from BaseInfo. It reads the lastupdateddate column, not a column of its own name.
        /// </summary>
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "lastupdateddate")]
        public new DateTime StageUpdatedDate { get; set; }
        [Source("galmeliotransact_gstrinvoicelog", ColumnSource = "invoicetypeid")]
        public int InvoiceTypeId { get; set; }

        /// <summary>
        /// Joins the show log to the state list and the per-invoice log, returning one row per
        /// show-log entry, or per matching invoice-log row when several exist.
        /// </summary>
        public override Select GetQuery()
        {
            // Columns from both logs that share a name are aliased
            // (GSTRDescription/InvoiceDescription, GSTRSyncLogStatus/InvoiceSyncLogStatus,
            // RefGuid) so the two sources stay apart in the result.
            string[] columns = new string[]
            {
                "(CASE WHEN galmeliotransact_gstrinvoicelog.GSTStatusId != 0 THEN galmeliotransact_gstrinvoicelog.GSTStatusId ELSE galmelioTransact_GSTRShowLog.GSTStatusId END) AS GSTStatusId",
                "galmelioTransact_GSTRShowLog.TaxclassificationId",
                "galmelioTransact_GSTRShowLog.Note AS GSTRDescription",
                "galmelioTransact_GSTRShowLog.SyncLogStatusId AS GSTRSyncLogStatus",
                "galmelioTransact_GSTRShowLog.ReturnPeriod",
                "galmelioTransact_GSTRShowLog.gstr1type",
                "galmelioTransact_GSTRShowLog.GSTIntegratorId",
                "galmelioTransact_GSTRShowLog.StageId",
                "galmelioTransact_GSTRShowLog.VersionGuid",
                "galmelioTransact_GSTRShowLog.CreatedDate",
                "galmelioTransact_GSTRShowLog.StatusId",
                "galmelioTransact_GSTRShowLog.TenantId",
                "coalesce(galmeliotransact_gstrinvoicelog.GSTLogId,0) as GSTLogId",
                "coalesce( galmeliotransact_gstrinvoicelog.InvoiceId,0) as InvoiceId",
                "galmeliotransact_gstrinvoicelog.Note AS InvoiceDescription",
                "coalesce(galmeliotransact_gstrinvoicelog.SyncLogStatusId,0) AS InvoiceSyncLogStatus",
                "galmeliotransact_gstrinvoicelog.VersionGuid AS RefGuid",
                "galmeliotransact_gstrinvoicelog.InvoiceNo",
                "galmeliotransact_gstrinvoicelog.fromGSTNo",
                "galmeliotransact_gstrinvoicelog.ToGSTNo",
                "galmelioTransact_GSTRShowLog.LastUpdatedDate",
                "galmelioTransact_GSTRShowLog.LastUpdatedBy",
                "galmelioTransact_GSTRShowLog.InvoiceTypeId",
                "galmelioTransact_GSTRShowLog.GSTRLogId",
                "galmelioTransact_GSTRShowLog.POS",
                "galmeliocrm_states.StateName AS ToStateName"
            };
            // Only show-log rows with StatusId 1 are returned.
            Exp Filter = Exp.EqColumns("galmelioTransact_GSTRShowLog.StatusId", "1");
            // The right outer join keeps show-log rows whose POS matches no StateCode; ToStateName
            // is then null. The left join keeps rows with no invoice log, and the coalesce calls
            // turn the missing ids and status into 0.
            return new Select("galmeliocrm_states")
                .Columns(columns)
                .RightOuterJoin("galmelioTransact_GSTRShowLog", Exp.EqColumns("galmeliocrm_states.StateCode", "galmelioTransact_GSTRShowLog.POS"))
                .LeftOuterJoin("galmeliotransact_gstrinvoicelog", Exp.EqColumns("galmelioTransact_GSTRShowLog.GSTRLogId", "galmeliotransact_gstrinvoicelog.GSTRLogId")).Where(Filter);

        }

        public string __TableName { get { return ""; } }

        /// <summary>
        /// Returns an empty list, so this class adds no ordering of its own to the query.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList(); ;
        }
    }
}
