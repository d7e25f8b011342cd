namespace Unibase.Platform.DataSources.Enums
{
    /// <summary>Stand-in (Unibase platform): the connection a data list's query runs on.</summary>
    public enum DataProvider
    {
        PlatformConnectionString,
        PlatformReportConnectionString
    }
}
