/*
 * Holds an item's warranty tenure as a tenure type id and a tenure type value. GetQuery adds the
 * item's name and sku through an inner join, so a warranty without its item is not returned. The
 * highest ids come first by default.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class ItemWarranty : BaseInfo, IInfo
    {
        public long ItemWarrantyId { get; set; }
        public long ItemId { get; set; }
        public long TenureTypeId { get; set; }
        public int TenureType { get; set; }
        public string __TableName
        {
            get { return "galmeliotransact_itemwarranties"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // The sort column is given as a literal rather than a Property member, and DESC puts
            // the highest itemwarrantyid first.
            sortList.Add(new Sort("itemwarrantyid ", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }
        public override Select GetQuery()
        {

            string[] columns = { "iw.itemwarrantyid", "it.itemid", "it.itemname", "it.sku", "iw.tenuretypeid", "iw.tenuretype" };
            Select sql = new Select("galmeliotransact_itemwarranties iw")
                           .Columns(columns)
                           .InnerJoin("galmeliotransact_items it", Exp.EqColumns("iw.itemid", "it.itemid"));

            return sql;
        }

        public enum Property
        {
            ItemWarrantyId,
            ItemId

        }
    }
}
