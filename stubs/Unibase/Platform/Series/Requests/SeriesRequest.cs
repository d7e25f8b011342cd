namespace Unibase.Platform.Series.Requests
{
    /// <summary>Stand-in (Unibase platform): the older form's series asked for: the table (by its URN) and
    /// the value asked (empty: the next number).</summary>
    public class SeriesRequest
    {
        public long TableURN { get; set; }
        public string SeriesValue { get; set; }
    }
}
