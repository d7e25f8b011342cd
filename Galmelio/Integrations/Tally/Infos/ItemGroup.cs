/*
 * Reads item groups from a single table with no joins, so each group gives one row. Every column
 * is fully qualified, and versionguid is renamed to VersionId. GetDefaultSort orders by
 * ItemGroupId ascending.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class ItemGroup : BaseInfo, IInfo
    {
        public long ItemGroupId { get; set; }
        //Other fields
        public string ItemGroupName { get; set; }
        public bool IsParent { get; set; }
        public string VersionId { get; set; }
        public string Description { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("ItemGroupId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            // The lastupdateddate column is selected even though the class has no property for it.
            string[] keys = new string[]{
               "galmeliotransact_itemgroups.itemgroupid",
               "galmeliotransact_itemgroups.itemgroupname",
               "galmeliotransact_itemgroups.isparent",
               "galmeliotransact_itemgroups.versionguid as versionid",
               "galmeliotransact_itemgroups.description",
               "galmeliotransact_itemgroups.lastupdateddate"
            };

            return new Unibase.Data.Sql.Select("galmeliotransact_itemgroups")
                .Columns(keys);
        }

        /// <summary>
        /// LastUpdatedDate matches the selected lastupdateddate column rather than a property.
        /// </summary>
        public new enum Property
        {
            LastUpdatedDate
        }
    }
}
