using Unibase.Platform.Managers;

namespace Unibase.Platform.Analytics.Managers
{
    /// <summary>Stand-in (Unibase platform): the reports of the analytics module.</summary>
    public class ReportManager : BaseManager, IReportManager
    {
    }
}
