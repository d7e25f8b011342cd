/*
 * Describes one price per item within a price list, together with a small DefaultPrice shape.
 * GetQuery starts from price values, requires a matching price list, and optionally adds the MRP
 * and item details. The price list's name, date, average price and points flag are copied onto
 * each value row. Results sort by item name.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.PriceLists.Infos
{
    [Serializable]
    public class PriceValue : BaseInfo, IInfo
    {
        public long PriceValueId { get; set; }
        public long PriceListId { get; set; }
        public decimal ListPrice { get; set; }
        public decimal PurchasePrice { get; set; }
        public long ItemId { get; set; }
        public long ContactId { get; set; } // the contact of a contact price (ItemManager picks its price)
        public long MrpId { get; set; }
        public decimal Mrp { get; set; }
        public long PriceStatusId { get; set; }
        public decimal Excise { get; set; }
        public decimal ExcisePercent { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public string PriceListName { get; set; }
        /// <summary>
        /// Copied from the parent price list by the join below.
        /// </summary>
        public decimal AveragePrice { get; set; }
        public DateTime PriceListDate { get; set; }
        public bool IsPoints { get; set; }
        public enum Property
        {
            PriceValueId,
            PriceListId,
            ListPrice,
            ItemId,
            Mrp,
            PriceStatusId,
            Excise,
            ExcisePercent,
            itemname,
            SKU,
            MrpId,
            PriceListDate,
            IsPoints
        }
        /// <summary>
        /// A view name kept separately from the select that GetQuery builds.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_PriceValuesinfo";
            }
        }
        public override Select GetQuery()
        {
            // mrp becomes 0 both when the MRP row is missing and when its value is null, so a
            // value whose mrpid matches no MRP row reads mrp 0. averageprice here comes straight
            // from the price list, without the null-to-zero step used in PriceList.GetQuery. No
            // contactid column is selected.
            string[] cols1 = {
                "galmeliotransact_pricevalues.pricevalueid",
"galmeliotransact_pricevalues.pricelistid",
"galmeliotransact_pricevalues.listprice",
"galmeliotransact_pricevalues.purchaseprice",
"galmeliotransact_pricevalues.itemid",
"galmeliotransact_pricevalues.pricestatusid",
"galmeliotransact_pricevalues.excise",
"galmeliotransact_items.itemname",
"galmeliotransact_pricelists.pricelistname",
"galmeliotransact_pricevalues.excisepercent",
"galmeliotransact_pricelists.averageprice",
"galmeliotransact_items.sku",
"galmeliotransact_pricevalues.tenantid",
"galmeliotransact_pricevalues.versionguid",
"galmeliotransact_pricevalues.createddate",
"galmeliotransact_pricevalues.createdby",
"galmeliotransact_pricevalues.statusid",
"galmeliotransact_pricevalues.lastupdateddate",
"galmeliotransact_pricevalues.lastupdatedby",
"galmeliotransact_pricevalues.latid",
"galmeliotransact_pricevalues.lngid",
"galmeliotransact_pricevalues.sourceid",
"galmeliotransact_pricevalues.ownerid",
"galmeliotransact_pricevalues.remoteid",
"galmeliotransact_pricevalues.mrpid",
"CASE WHEN galmeliotransact_mrps.mrp IS NULL THEN 0::numeric ELSE galmeliotransact_mrps.mrp END AS mrp",
"galmeliotransact_pricelists.pricelistdate",
"galmeliotransact_pricelists.ispoints"
			};
            // Only the price list join is inner, so values whose list is missing are dropped. The
            // MRP and item joins are outer, so a value with no matching item still appears, with
            // null itemname and sku.
            return new Select("galmeliotransact_pricevalues")
                .Columns(cols1)
                .InnerJoin("galmeliotransact_pricelists", Exp.EqColumns("galmeliotransact_pricevalues.pricelistid", "galmeliotransact_pricelists.pricelistid"))
                .LeftOuterJoin("galmeliotransact_mrps", Exp.EqColumns("galmeliotransact_pricevalues.mrpid", "galmeliotransact_mrps.mrpid"))
                 .LeftOuterJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_pricevalues.itemid", "galmeliotransact_items.itemid"));
        }
        public SortList GetDefaultSort()
        {
            SortList lSortList = new SortList();
            // Alphabetical by item name, ascending.
            lSortList.Add(new Sort("ItemName", Unibase.Data.Enums.SortOrder.Ascending));
            return lSortList;
        }
    }
    /// <summary>
    /// Plain class outside the BaseInfo/IInfo pattern, with no query. It pairs an item with a unit
    /// price and names a price list by id and name.
    /// </summary>
    public class DefaultPrice
    {
        public long ItemId { get; set; }
        public decimal UnitPrice { get; set; }
        public long PriceListId { get; set; }
        public string PriceListName { get; set; }
        public enum Property
        {
            ItemId,
            UnitPrice,
            PriceListId
        }
    }
}
