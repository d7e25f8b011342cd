/*
 * Describes a role row of unibasecmn_roles with its theme, layout and color columns, read by
 * default in roleid order.
 */
using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a role with the theme its users see (table unibasecmn_roles).</summary>
    public class Role : BaseInfo, IInfo
    {
        public long RoleId { get; set; }
        public string RoleName { get; set; }
        public long ThemeId { get; set; }
        public long LayoutId { get; set; }
        public long DisplayModeId { get; set; }
        public long DetailsViewId { get; set; }
        public long BackgroundImageId { get; set; }
        public decimal LayoutIndex { get; set; }
        public string LayoutName { get; set; }
        public decimal DetailsViewIndex { get; set; }
        public string Thumbnail { get; set; }
        public string PrimaryColor { get; set; }
        public string SecondaryColor { get; set; }
        public string HighlightColor { get; set; }
        public string HighlightTextColor { get; set; }
        public string PrimaryTextColor { get; set; }
        public string SecondaryTextColor { get; set; }
        public string TransparentPrimaryColor { get; set; }

        public string __TableName => "unibasecmn_roles";

        public SortList GetDefaultSort() => new SortList { new Sort("roleid") };
    }
}
