/*
 * Holds a choice definition attached to bill-of-materials lines: its name, type, min and max
 * limits and whether it is required, together with the child item each line offers. GetQuery
 * starts from the BoM table and joins the child item and the definition. Stock, price, tax and HSN
 * fields are declared, but the query selects no column for them.
 */
using Unibase.Platform.Data;
using System;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Inventory.Infos
{
	[Serializable]
    public class ItemBoMDefinition : BaseInfo, IInfo
    {
        public enum Property
        {
            DefinitionId,
            ItemId,
            ParentItemId,
            ITEMID // ItemManager names the column in capitals
        }
        public Int64 DefinitionId { get; set; }
        public String DefinitionName { get; set; }
        public Int32 Type { get; set; }
        public Int32 Maxlimit { get; set; }
        public Int32 Minlimit { get; set; }
        public Boolean IsRequired { get; set; }
        public Int64 ItemId { get; set; }
        public Int64 ItemBomId { get; set; }
        public Int64 ParentItemId { get; set; }
        public Int64 ChildItemId { get; set; }
        public string Qty { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public Decimal UnitPrice { get; set; }
        public decimal AvailableQuantity { get; set; }
        public decimal AvailablePacks { get; set; }
        public decimal AvailablePieces { get; set; }
        public Decimal PackCount { get; set; }
        public Decimal PackSize { get; set; }
        public Decimal TaxAmount { get; set; }
        public string PartNo { get; set; }
        public string UnitName { get; set; }
        public Int64 HSNId { get; set; }
        public Int64 PriceListId { get; set; }
        public Int64 TaxGroupId { get; set; }
        public string TaxGroupName { get; set; }
        public string __TableName
        {
            get { return "GalmelioTransact_ItemDefinitions";}
        }
        public SortList GetDefaultSort()
        {
            SortList objSorts = new SortList();
            // This sorts on ItemBomId, a BoM column and not the definition key. Rows therefore
            // follow BoM line order, so ids 7, 2 and 5 list as 2, 5, 7.
            objSorts.Add(new Sort("ItemBomId", SortOrder.Ascending));
            return objSorts;
        }
        public override Select GetQuery()
        {
            // The whole column list sits in one string, so Columns gets it as a single entry.
            // ib.quantity is aliased qty to fill the string Qty. id.definitionid and
            // ib.definitionid hold the same value on every row because of the join condition.
            string[] columns = new string[]{
                "ib.ParentItemId, id.definitionid, id.definitionname, id.type, id.maxlimit, id.minlimit, id.isrequired, id.itemid, it.itemname, it.sku, it.itemname, it.sku, ib.childitemid, ib.definitionid, itembomid, ib.quantity as qty, it.packcount, it.packsize"
            };
            // Both joins are inner joins. A BoM line appears only when its child item exists and
            // its definitionid matches a definition, so lines with a null definitionid are left
            // out. This query has no itemtype filter, unlike ItemBoM.GetQuery, so lines of any
            // itemtype come back.
            Select qry = new Select("GalmelioTransact_Itembom ib").Columns(columns)
                            .InnerJoin("galmeliotransact_items it", 
                                Exp.EqColumns("it.itemid", "ib.childitemid"))
                      .InnerJoin("GalmelioTransact_ItemDefinitions id", 
                                Exp.EqColumns("id.definitionid", "ib.definitionid"));
            return qry;
        }

    }
}
