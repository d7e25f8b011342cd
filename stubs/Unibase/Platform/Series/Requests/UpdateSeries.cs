namespace Unibase.Platform.Series.Requests
{
    /// <summary>Stand-in (Unibase platform): sets a series' current number (the text of the last one issued).</summary>
    public class UpdateSeries
    {
        public UpdateSeries() { }

        public UpdateSeries(string currentSeriesNo, long seriesId, long docTypeId)
        {
            CurrentSeriesNo = currentSeriesNo;
            SeriesId = seriesId;
            DocTypeId = docTypeId;
        }

        public string CurrentSeriesNo { get; set; }
        public long SeriesId { get; set; }
        public long DocTypeId { get; set; }
    }
}
