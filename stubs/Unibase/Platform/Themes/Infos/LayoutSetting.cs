using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Themes.Infos
{
    /// <summary>Stand-in (Unibase platform): the common setting of a layout (table unibasethemes_layoutsettings).</summary>
    public class LayoutSetting : BaseInfo, IInfo
    {
        public long LayoutSettingId { get; set; }
        public long LayoutId { get; set; }
        public string SettingValue { get; set; }
        public string LogoImageUrl { get; set; }
        public bool IsOverrideLogo { get; set; }

        public string __TableName => "unibasethemes_layoutsettings";

        public SortList GetDefaultSort() => new SortList { new Sort("layoutsettingid") };
    }
}
