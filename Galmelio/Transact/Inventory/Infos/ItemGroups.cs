/*
 * Maps an item group row of galmeliotransact_itemgroups, keyed by ItemGroupId and carrying its
 * name and tariff group, and lists groups with the highest ids first.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class ItemGroups : BaseInfo, IInfo
    {
        public long ItemGroupId    { get; set; }
        public long __Id => ItemGroupId; // ItemManager reads the key so
        public string ItemGroupName { get; set; }
        public long TariffGroupid { get; set; }
        public string __TableName
        {
            get { return "galmeliotransact_itemgroups"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Property.ItemGroupId.ToString() yields the member name "ItemGroupId", so the sort
            // names the key column, and DESC puts the highest id first.
            sortList.Add(new Sort(Property.ItemGroupId.ToString(), Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }
        public enum Property
        {
            ItemGroupId,
            ItemGroupName,
            TariffGroupid,
            TariffGroupId // ItemManager names the column so
        }
    }
}
