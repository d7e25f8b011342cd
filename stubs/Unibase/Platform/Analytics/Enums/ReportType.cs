namespace Unibase.Platform.Analytics.Enums
{
    /// <summary>Stand-in (Unibase platform): how a report shows its rows.</summary>
    public enum ReportType
    {
        List
    }
}
