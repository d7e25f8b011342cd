/*
 * Builds the read query for GST integrator records: GetQuery returns a Select over the integrators
 * table that pulls the integrator's own columns, the last updater's contact name and id, and the
 * stage's short code and colour. The enum and properties name the values a caller reads back from
 * those columns. The class adds no table name and no default ordering of its own.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class GSTIntegratorInfo : BaseInfo, IInfo
    {
        #region Enum

        /// <summary>
        /// Member names follow the column names; as enum members they carry only default ordinals,
        /// starting at 0 for GSTIntegratorId.
        /// </summary>
        public enum Property
        {
            GSTIntegratorId,
            IntegratorName,
            ReturnPeriod,
            Description,
            GSTStatusId,
            ContactName,
            FromDate,
            ToDate,
            InstalledPageId,
            StatusId,
        }
        #endregion Enum
        public long GSTIntegratorId { get; set; }
        public string IntegratorName { get; set; }
        public string ReturnPeriod { get; set; }
        public string Description { get; set; }
        public int GSTStatusId { get; set; }
        /// <summary>
        /// Read from the joined contacts table, not from an integrator column.
        /// </summary>
        public string ContactName { get; set; }
        /// <summary>
        /// Non-nullable DateTime read from the integrator's FromDate column; ToDate below pairs
        /// with it from the ToDate column.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long InstalledPageId { get; set; }

        /// <summary>
        /// Builds a new Select on each call with 23 columns from three tables. The query adds no
        /// WHERE clause, so it filters on neither StatusId nor TenantId.
        /// </summary>
        public override Select GetQuery()
        {
            // ContactName is the contact in LastUpdatedBy, not the creator, so it changes whenever
            // the integrator is saved by someone else.
            string[] f =
                {
                "GalmelioTransact_GSTIntegrators.GSTIntegratorId",
                "GalmelioTransact_GSTIntegrators.IntegratorName",
                "GalmelioTransact_GSTIntegrators.ReturnPeriod",
                "GalmelioTransact_GSTIntegrators.Description",
                "GalmelioTransact_GSTIntegrators.GSTStatusId",
                "GalmelioTransact_GSTIntegrators.VersionGuid",
                "GalmelioTransact_GSTIntegrators.CreatedDate",
                "GalmelioTransact_GSTIntegrators.LastUpdatedDate",
                "GalmelioTransact_GSTIntegrators.LastUpdatedBy",
                "GalmelioTransact_GSTIntegrators.StatusId",
                "GalmelioTransact_GSTIntegrators.TenantId",
                "GalmelioTransact_GSTIntegrators.LatId",
                "GalmelioTransact_GSTIntegrators.LngId",
                "GalmelioTransact_GSTIntegrators.StageUpdatedDate",
                "GalmelioCrm_Contacts.ContactName",
                "GalmelioCrm_Contacts.ContactId",
                "GalmelioTransact_GSTIntegrators.CreatedBy",
                "GalmelioTransact_GSTIntegrators.FromDate",
                "GalmelioTransact_GSTIntegrators.ToDate",
                "GalmelioTransact_GSTIntegrators.InstalledAppId",
                 "unibase_stages.ShortCode",
                 "unibase_stages.ColorCode",
                 "GalmelioTransact_GSTIntegrators.StageId"
                };
            // Both joins are inner joins. An integrator whose LastUpdatedBy matches no contact, or
            // whose StageId matches no stage, drops out of this query entirely.
            return new Select("GalmelioTransact_GSTIntegrators")
            .Columns(f)
            .InnerJoin("GalmelioCrm_Contacts", Exp.EqColumns("GalmelioTransact_GSTIntegrators.LastUpdatedBy" , "GalmelioCrm_Contacts.ContactId"))
            .InnerJoin("unibase_stages", Exp.EqColumns("GalmelioTransact_GSTIntegrators.StageId" , "unibase_stages.StageId"));
        }
        /// <summary>
        /// Returns an empty string; the only table naming in this class is inside GetQuery.
        /// </summary>
        public string __TableName
        {
            get { return ""; }
        }
        /// <summary>
        /// Returns a new, empty SortList on each call, so no ordering is set here and each caller
        /// gets its own instance.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList();
        }
    }
}
