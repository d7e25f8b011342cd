namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): the code a series gave.</summary>
    public class GeneratedSeries
    {
        public long SeriesId { get; set; }
        public string SeriesCode { get; set; }
        /// <summary>The older form's name of the code given.</summary>
        public string GeneratedNumber { get => SeriesCode; set => SeriesCode = value; }
    }
}
