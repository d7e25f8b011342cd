using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Apps.Providers
{
    /// <summary>Stand-in (Unibase platform): a setting or action an app offers (its form or script and the role setting that gates it).</summary>
    public class AppConfiguration
    {
        public string SettingName { get; set; }
        public UniqueKey RoleSetting { get; set; }
        public string SettingUrl { get; set; }
        public PermissionLevel Permission { get; set; }
        public UniqueKey UniqueKey { get; set; }
        public SettingUrlType SettingUrlType { get; set; }
        public AppConfigType AppConfigType { get; set; }
        public string JsFunction { get; set; }
        public bool Ungrouped { get; set; }
        public bool IsDefault { get; set; }
        public string Icon { get; set; }
        public UniqueKey FormUniqueKey { get; set; }
    }
}
