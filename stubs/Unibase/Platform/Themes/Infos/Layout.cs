using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Themes.Infos
{
    /// <summary>Stand-in (Unibase platform): a screen layout (table unibasethemes_layouts).</summary>
    public class Layout : BaseInfo, IInfo
    {
        public long LayoutId { get; set; }
        public string LayoutName { get; set; }
        public decimal LayoutIndex { get; set; }
        public bool IsStructEnable { get; set; }

        public string __TableName => "unibasethemes_layouts";

        public SortList GetDefaultSort() => new SortList { new Sort("layoutid") };
    }
}
