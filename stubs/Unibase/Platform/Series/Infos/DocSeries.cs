namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): a code generated from a doc type's series: the code, the
    /// series' current number as last set (null when none was), the series and the doc type.</summary>
    public class DocSeries
    {
        public string GeneratedSeriesNo { get; set; }
        public string CurrentDocNo { get; set; }
        public long SeriesTypeId { get; set; }
        public long SeriesDocTypeId { get; set; }
    }
}
