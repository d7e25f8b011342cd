namespace Unibase.Platform.Analytics.Managers
{
    /// <summary>Stand-in (Unibase platform): the reports of the analytics module.</summary>
    public interface IReportManager
    {
    }
}
