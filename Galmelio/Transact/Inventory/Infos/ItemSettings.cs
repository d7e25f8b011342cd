/*
 * Holds one named setting for an item as a name and value pair in GalmelioTransact_ItemSettings,
 * sorted by ItemSettingId by default. It has no GetQuery of its own.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class ItemSettings : BaseInfo, IInfo
    {
        public long ItemSettingId { get; set; }
        public long ItemId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public string __TableName
        {
            get { return "GalmelioTransact_ItemSettings"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // No order is passed, so the direction is the Sort default.
            sortList.Add(new Sort(Property.ItemSettingId.ToString()));
            return sortList;
        }
        public enum Property
        {
            ItemSettingId,
            ItemId,
            SettingName,
            SettingValue,

        }
    }
}
