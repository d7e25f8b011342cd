/*
 * Links a warranty to the stock row and item it covers. GetQuery adds the item name and sku from
 * items and the serial number from stocks, both through inner joins, so a warranty missing either
 * row is not returned. The highest warrantyid comes first by default.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class Warranty : BaseInfo, IInfo
    {
        public long WarrantyId { get; set; }
        public long StockId { get; set; }
        public long ItemId { get; set; }
        public string SerialNo { get; set; }
        public string __TableName
        {
            get { return "galmeliotransact_warranty"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("warrantyid", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }
        public override Select GetQuery()
        {
            // SerialNo is read from st.serialno on the stock row named by wr.stockid, not from the
            // warranty table.
            string[] columns = { "wr.warrantyid", "wr.stockid", "wr.itemid", "it.itemname", "it.sku", "st.serialno" };
            Select sql = new Select("galmeliotransact_warranty wr")
                           .Columns(columns)
                           .InnerJoin("galmeliotransact_items it", Exp.EqColumns("wr.itemid", "it.itemid"))
                           .InnerJoin("galmeliotransact_stocks st", Exp.EqColumns("st.stockid", "wr.stockid"));

            return sql;
        }
        public enum Property
        {
            WarrantyId,
            StockId,
            ItemId,

        }
    }
}
