/*
 * Describes one row of galmeliotransact_itemgroups and the query that reads it. GetQuery selects
 * each group's id, name, parent flag, version guid, description and last-updated date. It renames
 * versionguid to versionid so the column fills VersionId. GetDefaultSort orders results by
 * ItemGroupId ascending.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Integrations.Infos
{
    public class ItemGroup: BaseInfo, IInfo
    {
        public long ItemGroupId { get; set; }
        public string ItemGroupName { get; set; }
        public bool IsParent { get; set; }
        public string VersionId { get; set; }
        public string Description { get; set; }
        /// <summary>The name of the parent group as Tally gives it (filled when groups are read from Tally).</summary>
        public string TarrifGroupName { get; set; }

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
            // The query reads stored columns only, so it leaves TarrifGroupName unset.
            var query = new Select("galmeliotransact_itemgroups").Columns
            (
                "galmeliotransact_itemgroups.itemgroupid",               
                "galmeliotransact_itemgroups.itemgroupname",
                "galmeliotransact_itemgroups.isparent",                
                "galmeliotransact_itemgroups.versionguid as versionid",
                "galmeliotransact_itemgroups.description",                
                "galmeliotransact_itemgroups.lastupdateddate"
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
            sortList.Add(new Sort("ItemGroupId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }
}
