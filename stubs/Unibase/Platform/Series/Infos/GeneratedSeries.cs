namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): the code a series gave.</summary>
    public class GeneratedSeries
    {
        public long SeriesId { get; set; }
        public string SeriesCode { get; set; }
    }
}
