/*
 * Lists GST return log rows side by side with their per-invoice log rows. GetQuery selects from
 * the invoice log and right-joins the return-level show log on GSTRLogId. Notes, sync statuses and
 * the invoice version are selected under distinct aliases so that return-level and invoice-level
 * values do not clash in one row. The class adds no table name and no default ordering.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    /// <summary>
    /// Same pairing of return log and invoice log as GSTRLogInfo, but with no StatusId filter and
    /// no state lookup.
    /// </summary>
    public class GSTRShowLogInfo : BaseInfo, IInfo
    {
        #region Enum

        public enum Property
        {
            GSTRLogId,
            GSTLogId,
            InvoiceId,
            GSTRDescription,
            GSTRSynLogStatus,
            InvoiceSyncLogStatus,
            StageUpdatedDate,
            InvoiceNo,
            GSTStatusId,
            GSTIntegratorId,
            ReturnPeriod,
            GSTR1Type,
            TaxclassificationId,
            InvoiceDescription,
            StatusId,
            InvoiceTypeId,
            POS,
            ToStateName,
            FromGstNo
        }
        #endregion Enum
        /// <summary>
        /// GSTRSyncLogStatus, InvoiceSyncLogStatus, GSTRDescription and InvoiceDescription are
        /// filled from the column aliases in GetQuery, not from same-named table columns.
        /// </summary>
        public long GSTLogId { get; set; }
        /// <summary>
        /// Read from the return-level table, so it is set even on rows that have no invoice entry.
        /// </summary>
        public long GSTRLogId { get; set; }
        public string Note { get; set; }
        public long GSTIntegratorId { get; set; }
        /// <summary>
        /// Always the return-level GSTStatusId; no invoice-level status is combined into it here.
        /// </summary>
        public long GSTStatusId { get; set; }
        /// <summary>
        /// Return-level SyncLogStatusId, read through the alias GSTRSyncLogStatus.
        /// </summary>
        public int GSTRSyncLogStatus { get; set; }
        /// <summary>
        /// Invoice-level SyncLogStatusId. In SQL it is null on rows where the return has no invoice
        /// entry.
        /// </summary>
        public int InvoiceSyncLogStatus { get; set; }
        /// <summary>
        /// Read from the invoice log, so it is null in SQL for a return with no invoice entries.
        /// </summary>
        public string InvoiceNo { get; set; }
        public DateTime StageUpdatedDate { get; set; }
        public string ReturnPeriod { get; set; }
        public int TaxclassificationId { get; set; }
        public string GSTRDescription { get; set; }
        public string InvoiceDescription { get; set; }
        public string GSTR1Type { get; set; }
        public int InvoiceTypeId { get; set; }
        public int POS { get; set; }
        public string ToStateName { get; set; }
        public string FromGstNo { get; set; }
        /// <summary>
        /// Returns an empty string; the tables are named only inside GetQuery.
        /// </summary>
        public string __TableName { get { return ""; } }
        /// <summary>
        /// Builds a new Select on each call with 23 columns, 15 from the return log and 8 from the
        /// invoice log. There is no WHERE, GROUP BY or ordering, so rows of every StatusId and
        /// every tenant come back.
        /// </summary>
        public override Select GetQuery()
        {
            // The trailing comma after the last entry is allowed in C# array initializers and adds
            // no element.
            string[] f =
                {
                "GalmelioTransact_GSTRShowLog.GSTRLogId",
                "GalmelioTransact_GSTRShowLog.GSTStatusId",
                "GalmelioTransact_GSTRShowLog.TaxclassificationId",
                "GalmelioTransact_GSTRShowLog.Note AS GSTRDescription",
                "GalmelioTransact_GSTRShowLog.SyncLogStatusId AS GSTRSyncLogStatus",
                "GalmelioTransact_GSTRShowLog.ReturnPeriod",
                "GalmelioTransact_GSTRShowLog.GSTR1Type",
                "GalmelioTransact_GSTRShowLog.GSTIntegratorId",
                "GalmelioTransact_GSTRShowLog.StageId",
                "GalmelioTransact_GSTRShowLog.VersionGuid",
                "GalmelioTransact_GSTRShowLog.CreatedDate",
                "GalmelioTransact_GSTRShowLog.StatusId",
                "GalmelioTransact_GSTRShowLog.TenantId",
                "GalmelioTransact_GSTRInvoiceLog.GSTLogId",
                "GalmelioTransact_GSTRInvoiceLog.InvoiceId",
                "GalmelioTransact_GSTRInvoiceLog.Note AS InvoiceDescription",
                "GalmelioTransact_GSTRInvoiceLog.SyncLogStatusId AS InvoiceSyncLogStatus",
                "GalmelioTransact_GSTRInvoiceLog.VersionGuid AS RefGuid",
                "GalmelioTransact_GSTRInvoiceLog.InvoiceNo",
                "GalmelioTransact_GSTRInvoiceLog.fromGSTNo",
                "GalmelioTransact_GSTRInvoiceLog.ToGSTNo",
                "GalmelioTransact_GSTRShowLog.LastUpdatedDate",
                "GalmelioTransact_GSTRShowLog.LastUpdatedBy",
            };
            // The right outer join keeps every return log. Returns without invoice entries come
            // back once with null invoice columns, and returns with n invoice entries come back n
            // times.
            return new Select("GalmelioTransact_GSTRInvoiceLog")
                .Columns(f)
                .RightOuterJoin("GalmelioTransact_GSTRShowLog", Exp.EqColumns("GalmelioTransact_GSTRInvoiceLog.GSTRLogId", "GalmelioTransact_GSTRShowLog.GSTRLogId"));
        }
        /// <summary>
        /// Returns a new, empty SortList on each call, so rows come back with no default ordering.
        /// </summary>
        public SortList GetDefaultSort() => new SortList();
    }
}
