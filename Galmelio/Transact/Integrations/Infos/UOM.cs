/*
 * Maps units of measurement. GetQuery reads galmeliotransact_unitofmeasurement under the alias
 * uom, renames versionguid to versionid to fill VersionId, and passes remoteid through to
 * RemoteId. GetDefaultSort orders results by UnitId ascending.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Integrations.Infos
{
    public class UOM: BaseInfo, IInfo
    {
        public long UnitId { get; set; }
        public string UnitName { get; set; }
        public string VersionId { get; set; }
        public string RemoteId { get; set; }

        /// <summary>
        /// Property names LastUpdatedDate, a column that GetQuery selects but that this class
        /// declares no property for.
        /// </summary>
        public enum Property
        {
            LastUpdatedDate,
        }

        public override Select GetQuery()
        {
            var query = new Select("galmeliotransact_unitofmeasurement uom").Columns
            (
                "uom.unitid",               
                "uom.unitname",                
                "uom.versionguid as versionid",
                "uom.lastupdateddate",
                "uom.remoteid"
            );

            return query;
        }

        public string __TableName
        {
            get { return ""; }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("UnitId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }
}
