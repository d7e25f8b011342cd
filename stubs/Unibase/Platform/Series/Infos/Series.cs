using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): a numbering series (table unibase_series), of an app
    /// (appkeyid, installedappid), one of them the default.</summary>
    public class Series : BaseInfo, IInfo
    {
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public long AppKeyId { get; set; }
        public long InstalledAppId { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>Whether documents of the series are numbered by hand.</summary>
        public bool ManualNumbering { get; set; }
        /// <summary>The code the series would give next (filled by GetTempNextNumberAsync).</summary>
        public string SeriesCode { get; set; }

        public new enum Property { SeriesId, SeriesName, AppKeyId, InstalledAppId, IsDefault, LastUpdatedDate, SeriesKeyId, IsActive }

        public string __TableName => "unibase_series";

        public SortList GetDefaultSort() => new SortList { new Sort("seriesid") };
    }
}
