/*
 * Reads every GST integrator row and maps it onto the properties below. Each row is joined to the
 * contact whose id equals the row's LastUpdatedBy, which supplies ContactName, and to its stage in
 * unibase_stages, which supplies ShortCode and ColorCode. Both joins are inner, so an integrator
 * whose LastUpdatedBy or StageId has no match is left out of the result. The query has no filter,
 * grouping or ordering of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class GSTIntegrator : BaseInfo, IInfo
    {
        public enum Property
        {
            GSTIntegratorId, IntegratorName, ReturnPeriod, Description, GSTStatusId, ContactName, FromDate, ToDate, InstalledPageId, StatusId
        }
        public long GSTIntegratorId { get; set; }
        public string IntegratorName { get; set; }
        public string ReturnPeriod { get; set; }
        public string Description { get; set; }
        public int GSTStatusId { get; set; }
        /// <summary>
        /// Holds the name of the contact who last updated the integrator, not the one who created
        /// it.
        /// </summary>
        public string ContactName { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long InstalledPageId { get; set; }

        /// <summary>
        /// Joins integrators first to contacts and then to stages on one Select builder, and
        /// returns the builder.
        /// </summary>
        public override Select GetQuery()
        {
            // Besides the displayed fields, this list returns audit and location columns such as
            // VersionGuid, TenantId, LatId, LngId and CreatedBy. It also returns the stage's
            // ShortCode and ColorCode.
            string[] GSTIntegratorColumns = new string[]{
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
                "GalmelioTransact_GSTIntegrators.StageId",
            };
            return new Select("GalmelioTransact_GSTIntegrators")
                .Columns(GSTIntegratorColumns)
                .InnerJoin("GalmelioCrm_Contacts", Exp.EqColumns("GalmelioTransact_GSTIntegrators.LastUpdatedBy", "GalmelioCrm_Contacts.ContactId"))
                .InnerJoin("unibase_stages", Exp.EqColumns("GalmelioTransact_GSTIntegrators.StageId", "unibase_stages.StageId"));
        }
        
        public string __TableName { get { return ""; } }

        /// <summary>
        /// Returns a new, empty SortList on every call.
        /// </summary>
        public SortList GetDefaultSort() { return new SortList(); }
    }
}
