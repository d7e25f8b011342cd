using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Infos
{
    /// <summary>Stand-in (Unibase platform): a setting, a value under a key (of the tenant or of the signed-in user);
    /// stored settings are rows of unibase_settings, of a record (RefGuid) or a branch.</summary>
    public class Setting : BaseInfo, IInfo
    {
        public long SettingId { get; set; }
        public string SettingName { get; set; }
        public string SettingKey { get; set; }
        public string SettingValue { get; set; }
        public string RefGuid { get; set; }
        public long BranchId { get; set; }

        public new enum Property { SettingId, SettingName, SettingKey, SettingValue, RefGuid, BranchId }

        public string __TableName => "unibase_settings";

        public SortList GetDefaultSort() => new SortList { new Sort("settingid") };

        /// <summary>The value, so that a setting reads as its value where text is wanted.</summary>
        public override string ToString() => SettingValue;
    }
}
