/*
 * Reads items together with their unit and group. GetQuery goes from item to product, and from
 * product to unit of measure and to item group, all through inner joins. GetDefaultSort lists
 * items by ItemId ascending.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class Item : BaseInfo, IInfo
    {
        public long ItemId { get; set; }

        //Other fields
        public string ItemName { get; set; }
        public string ItemGroupName { get; set; }
        public string UnitName { get; set; }
        public string Sku { get; set; }
        /// <summary>
        /// Filled from the item group's isparent column, not from a column of the item.
        /// </summary>
        public bool IsParent { get; set; }
        public string VersionId { get; set; }
        /// <summary>
        /// ParentId and ParentName, like Sku, are not among GetQuery's columns.
        /// </summary>
        public long ParentId { get; set; }
        public string ParentName { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("ItemId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            string[] keys = new string[]{
               "i.itemid",
                "i.itemname",
                "ig.isparent",
                "ig.itemgroupname",
                "uom.unitname",
                "i.versionguid as versionid",
                "i.lastupdateddate"
            };

            // Because every join is inner, an item whose product, unit or group row is missing is
            // left out of the result.
            return new Unibase.Data.Sql.Select("galmeliotransact_items i")
                .Columns(keys)
                .InnerJoin("galmelioTransact_products p", Unibase.Data.Expressions.Exp.EqColumns("p.productid", "i.productid"))
                .InnerJoin("galmeliotransact_unitofmeasurement uom", Unibase.Data.Expressions.Exp.EqColumns("uom.unitid", "p.unitid"))
                .InnerJoin("galmeliotransact_itemgroups ig", Unibase.Data.Expressions.Exp.EqColumns("p.itemgroupid", "ig.itemgroupid"));
        }

        /// <summary>
        /// LastUpdatedDate names the selected i.lastupdateddate column, which has no property on
        /// this class.
        /// </summary>
        public new enum Property
        {
            LastUpdatedDate
        }
    }
}
