using Unibase.Platform.Data;

namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): a pre-made random number (table unibase_randomseries),
    /// seriesstatus true once it is used.</summary>
    public class RandomSeries : BaseInfo, IInfo
    {
        public long RandomSeriesId { get; set; }
        public string SeriesNo { get; set; }
        public bool SeriesStatus { get; set; }

        public new enum Property { RandomSeriesId, SeriesNo, SeriesStatus }

        public string __TableName => "unibase_randomseries";

        public Unibase.Data.Sorting.SortList GetDefaultSort() => new Unibase.Data.Sorting.SortList();
    }
}
