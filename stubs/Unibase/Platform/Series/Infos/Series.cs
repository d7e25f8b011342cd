using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): a numbering series (table unibase_series), of an installed app
    /// when InstalledAppId is given.</summary>
    public class Series : BaseInfo, IInfo
    {
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public long InstalledAppId { get; set; }

        public string __TableName => "unibase_series";

        public SortList GetDefaultSort() => new SortList { new Sort("seriesid") };
    }
}
