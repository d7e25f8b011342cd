/*
 * Reads every row of galmeliotransact_gstintegrators, returning only four columns: the integrator
 * id, VersionGuid, installedappid and stageid. Three of these have properties below, and the query
 * applies no join or filter.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace Galmelio.Integrations.GST.Infos
{
    public class GetIntegrators : BaseInfo, IInfo
    {
        public enum Property
        {
            GSTIntegratorId,
            VersionGuid,
            InstalledAppId,
            Stageid
        }

        public long GSTIntegratorId { get; set; }
        public long InstalledAppId { get; set; }
        public long StageId { get; set; }

        public string __TableName { get { return ""; } }

        public SortList GetDefaultSort() { return new SortList(); }

        /// <summary>
        /// Builds a Select over the integrator table with the fixed four-column list. VersionGuid
        /// is selected and named in Property, though no property holds it.
        /// </summary>
        public override Select GetQuery()
        {
            string[] GetIntegratorColumns = new string[]
            {
                "galmeliotransact_gstintegrators.gstintegratorid",
                "galmeliotransact_gstintegrators.versionguid",
                "galmeliotransact_gstintegrators.installedappid",
                "galmeliotransact_gstintegrators.stageid"
            };
            return new Select("galmeliotransact_gstintegrators")
                .Columns(GetIntegratorColumns);
        }
    }
}
