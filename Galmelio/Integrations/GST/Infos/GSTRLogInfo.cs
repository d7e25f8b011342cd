/*
 * Reads GST return log entries, optionally with their per-invoice log rows and the destination
 * state's name. The read goes through the Select that GetQuery builds, and its result columns map
 * onto the properties and Property enum names below. Several columns are renamed with AS so that
 * values from the two log tables do not clash.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class GSTRLogInfo : BaseInfo, IInfo
    {
        #region Enum

        public enum Property
        {
            GSTRLogId,
            GSTStatusId,
            TaxclassificationId,
            Note,
            SyncLogStatusId,
            ReturnPeriod,
            GSTR1Type,
            GSTIntegratorId,
            StageId,
            StatusId,
            POS,
            VersionGuid,
            CreatedDate,
            CreatedBy,
            LastUpdatedDate,
            TenantId,
            InvoiceTypeId
        }
        #endregion Enum
        public long GSTRLogId { get; set; }
        public int TaxclassificationId { get; set; }
        public long GSTStatusId { get; set; }
        public string Note { get; set; }
        public int SyncLogStatusId { get; set; }
        public string ReturnPeriod { get; set; }
        public string GSTR1Type { get; set; }
        public long GSTIntegratorId { get; set; }
        public string POS { get; set; }
        public int StageId { get; set; }
        public DateTime StageUpdatedDate { get; set; }
        public string VersionGuid { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        public long TenantId { get; set; }
        public int StatusId { get; set; }
        public int InvoiceTypeId { get; set; }
        /// <summary>
        /// Builds the read query: states are right-joined to the show log on StateCode = POS, so a
        /// show-log row with no matching state is still returned, with a null ToStateName. The
        /// invoice log is then left-joined on GSTRLogId, so a show-log row with three invoice logs
        /// yields three rows and one with none yields a single row whose invoice columns are null.
        /// </summary>
        public override Select GetQuery()
        {
            // The invoice log's status wins when it is nonzero, otherwise the show log's status is
            // used. For example, 0 from the invoice log and 2 from the show log gives 2. When no
            // invoice log row joined, the value is NULL, NULL != 0 is not true, and the ELSE
            // branch likewise yields the show log's status.
            string[] f =
                {
                "(CASE WHEN galmeliotransact_gstrinvoicelog.GSTStatusId != 0" +
                                                                          " THEN galmeliotransact_gstrinvoicelog.GSTStatusId" +
                                                                              " ELSE galmelioTransact_GSTRShowLog.GSTStatusId END) AS GSTStatusId",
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
                "galmeliotransact_gstrinvoicelog.GSTLogId",
                "galmeliotransact_gstrinvoicelog.InvoiceId",
                "galmeliotransact_gstrinvoicelog.Note AS InvoiceDescription",
                "galmeliotransact_gstrinvoicelog.SyncLogStatusId AS InvoiceSyncLogStatus",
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
            // Limits results to show-log entries whose StatusId equals 1. Because the filter is on
            // the show log, it does not drop rows only for lacking an invoice log.
            Exp g = Exp.EqColumns("galmelioTransact_GSTRShowLog.StatusId", "1");
            return new Select("galmeliocrm_states")
                .Columns(f)
                .RightOuterJoin("galmelioTransact_GSTRShowLog", Exp.EqColumns("galmeliocrm_states.StateCode", "galmelioTransact_GSTRShowLog.POS"))
                .LeftOuterJoin("galmeliotransact_gstrinvoicelog", Exp.EqColumns("galmelioTransact_GSTRShowLog.GSTRLogId", "galmeliotransact_gstrinvoicelog.GSTRLogId"))
                .Where(g);
        }
        public string __TableName
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns an empty SortList, so no default ordering is supplied here.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList();
        }
    }
}
