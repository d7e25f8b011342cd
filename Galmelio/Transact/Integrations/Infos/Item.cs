/*
 * Maps stock items to export records with their item group, parent flag, unit of measure, sku and
 * version id. GetQuery reaches the unit and the item group through the item's product using inner
 * joins, so an item without a product, unit or group row is left out. GetDefaultSort returns items
 * in ascending item id order.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
   public class Item:BaseInfo, IInfo
    {
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public string ItemGroupName { get; set; }
        public string UnitName { get; set; }
        public string Sku { get; set; }
        public bool IsParent { get; set; }
        public string VersionId { get; set; }
        public long ParentId { get; set; }
        public string ParentName { get; set; }
        /// <summary>
        /// GetQuery selects none of ItemTaxRate, ParentId and ParentName, so they keep their
        /// defaults unless they are set elsewhere.
        /// </summary>
        public string ItemTaxRate { get; set; }

        /// <summary>
        /// LastUpdatedDate has no property in this class, but GetQuery selects it as
        /// i.lastupdateddate.
        /// </summary>
        public enum  Property
        {
            LastUpdatedDate
        }
        public String __TableName
        {
            get
            {
                return "";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortOrder = new SortList();
            sortOrder.Add(new Sort("ItemId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortOrder;
        }
        public override Select GetQuery()
        {
            // IsParent and ItemGroupName come from the item group, not the item itself.
            // versionguid is aliased to versionid to fill VersionId.
            Select query =
                        new Select("galmeliotransact_items i")
                        .Columns
                        (
                               "i.itemid",
                                "i.itemname",
                                "ig.isparent",
                                "ig.itemgroupname",
                                "uom.unitname",
                                 "i.versionguid as versionid",
                                "i.lastupdateddate",
                                "i.sku"
                        )
                        .InnerJoin("galmelioTransact_products p", Exp.EqColumns("p.productid", "i.productid"))
                        .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "p.unitid"))
                        .InnerJoin("galmeliotransact_itemgroups ig", Exp.EqColumns("p.itemgroupid", "ig.itemgroupid"));

            return query;
        }


    }
}
