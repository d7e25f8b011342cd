using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Themes.Infos
{
    /// <summary>Stand-in (Unibase platform): a display mode (colours) and its palette (table unibasethemes_displaymodes).</summary>
    public class DisplayMode : BaseInfo, IInfo
    {
        public long DisplayModeId { get; set; }
        public long PaletteId { get; set; }

        public string __TableName => "unibasethemes_displaymodes";

        public SortList GetDefaultSort() => new SortList { new Sort("displaymodeid") };
    }
}
