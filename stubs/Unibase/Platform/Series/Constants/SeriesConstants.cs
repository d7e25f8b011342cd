namespace Unibase.Platform.Series.Constants
{
    /// <summary>Stand-in (Unibase platform): parameter names of the series look-ups.</summary>
    public static class SeriesConstants
    {
        public static class Property
        {
            public const string SeriesId = "seriesid";
        }
    }
}
