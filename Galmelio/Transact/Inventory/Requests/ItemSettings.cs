/*
 * Name/value setting row for an item; SettingValue is a string, so typed values travel as text.
 */
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Requests
{
    public class ItemSettings : BaseRequest
    {
        public long ItemSettingId { get; set; }
        public long ItemId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }

        public long StatusId { get; set; }
    }
}
