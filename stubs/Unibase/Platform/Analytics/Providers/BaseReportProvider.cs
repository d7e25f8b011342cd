namespace Unibase.Platform.Analytics.Providers
{
    /// <summary>Stand-in (Unibase platform): base class of a report provider.</summary>
    public abstract class BaseReportProvider
    {
    }
}
