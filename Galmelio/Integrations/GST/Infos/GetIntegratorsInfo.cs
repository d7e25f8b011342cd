/*
 * Reads the GST integrators table, giving each integrator's ID, version GUID and installed app ID.
 * GetQuery supplies the query, and the properties and the Property enum name the columns it
 * returns.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.GST.Infos
{
    public class GetIntegratorsInfo : BaseInfo, IInfo
    {
        #region Enum

        public enum Property
        {
            GSTIntegratorId,
            VersionGuid,
            InstalledAppId
        }
        #endregion Enum

        public long GSTIntegratorId { get; set; }
        public string VersionGuid { get; set; }
        public long InstalledAppId { get; set; }

        /// <summary>
        /// Selects the three columns from the integrators table with no join or Where clause, so
        /// every row in the table is returned. The column names are written in lower case.
        /// </summary>
        public override Select GetQuery()
        {
                string[] f =
                 {
                "galmeliotransact_gstintegrators.gstintegratorid",
                "galmeliotransact_gstintegrators.versionguid",
                "galmeliotransact_gstintegrators.installedappid",
                };
                return new Select("galmeliotransact_gstintegrators")
                .Columns(f);
        }

        public string __TableName
        {
            get { return ""; }
        }

        public SortList GetDefaultSort()
        {
            return new SortList();
        }
    }
}
