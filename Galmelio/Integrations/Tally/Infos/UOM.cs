/*
 * Reads units of measure from a single table with no joins, renaming versionguid to VersionId and
 * keeping remoteid as is. GetDefaultSort orders by UnitId ascending.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class UOM : BaseInfo, IInfo
    {
        public long UnitId { get; set; }
        //Other fields
        public string UnitName { get; set; }
        public string VersionId { get; set; }
        /// <summary>
        /// Read directly from uom.remoteid without renaming.
        /// </summary>
        public string RemoteId { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("UnitId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            string[] keys = new string[]{
               "uom.unitid",
               "uom.unitname",
               "uom.versionguid as versionid",
               "uom.lastupdateddate",
               "uom.remoteid",
            };

            return new Unibase.Data.Sql.Select("galmeliotransact_unitofmeasurement uom")
                .Columns(keys);
        }

        /// <summary>
        /// LastUpdatedDate names the selected uom.lastupdateddate column, which has no property on
        /// this class.
        /// </summary>
        public new enum Property
        {
            LastUpdatedDate
        }
    }
}
