/*
 * Maps rows of the galmeliotransact_gstrshowlog table onto the log properties below. GetQuery
 * reads that single table with an explicit list of eighteen columns and applies no join, filter,
 * grouping or ordering. Each returned column reaches a property only where its name matches one
 * declared here.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class GSTRLog : BaseInfo, IInfo
    {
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

        public long InvoiceId { get; set; }
        public long GSTLogId { get; set; }
        public long GSTRLogId { get; set; }
        /// <summary>
        /// Filled from the log table's Note column.
        /// </summary>
        public string Note { get; set; }
        public long GSTIntegratorId { get; set; }
        public long GSTStatusId { get; set; }
        public int GSTRSyncLogStatus { get; set; }
        public int InvoiceSyncLogStatus { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// Read straight from the StageUpdatedDate column of the log row.
        /// </summary>
        public DateTime StageUpdatedDate { get; set; }
        public string ReturnPeriod { get; set; }
        public int TaxclassificationId { get; set; }
        public string GSTRDescription { get; set; }
        public string InvoiceDescription { get; set; }
        public string GSTR1Type { get; set; }
        public int InvoiceTypeId { get; set; }
        public string POS { get; set; }
        public string ToStateName { get; set; }
        public string FromGstNo { get; set; }
        public string __TableName { get { return ""; } }

        /// <summary>
        /// Returns a single-table Select with the fixed column list, built anew on each call.
        /// </summary>
        public override Select GetQuery()
        {
            // Includes audit columns such as VersionGuid, CreatedDate, CreatedBy, LastUpdatedDate
            // and TenantId, along with the log's stage, status, return period and place-of-supply
            // values.
            string[] LogColumns = new string[]
            {
                "galmeliotransact_gstrshowlog.GSTRLogId",
                "galmeliotransact_gstrshowlog.GSTStatusId",
                "galmeliotransact_gstrshowlog.TaxclassificationId",
                "galmeliotransact_gstrshowlog.Note",
                "galmeliotransact_gstrshowlog.SyncLogStatusId",
                "galmeliotransact_gstrshowlog.ReturnPeriod",
                "galmeliotransact_gstrshowlog.GSTR1Type",
                "galmeliotransact_gstrshowlog.GSTIntegratorId",
                "galmeliotransact_gstrshowlog.StageId",
                "galmeliotransact_gstrshowlog.StageUpdatedDate",
                "galmeliotransact_gstrshowlog.VersionGuid",
                "galmeliotransact_gstrshowlog.CreatedDate",
                "galmeliotransact_gstrshowlog.CreatedBy",
                "galmeliotransact_gstrshowlog.LastUpdatedDate",
                "galmeliotransact_gstrshowlog.TenantId",
                "galmeliotransact_gstrshowlog.StatusId",
                "galmeliotransact_gstrshowlog.InvoiceTypeId",
                "galmeliotransact_gstrshowlog.POS"
            };
            return new Select("galmeliotransact_gstrshowlog").Columns(LogColumns);
        }

        /// <summary>
        /// Returns a new, empty SortList on every call.
        /// </summary>
        public SortList GetDefaultSort() { return new SortList(); }
    }
}
