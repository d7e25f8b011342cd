using System.Threading.Tasks;
using Unibase.Platform.Analytics.Infos;
using Unibase.Platform.Analytics.Requests;
using Unibase.Platform.Data;

namespace Unibase.Platform.Analytics.Managers
{
    /// <summary>Stand-in (Unibase platform): the reports of the analytics module.</summary>
    public interface IReportManager
    {
        Task<SelectResponse<Report>> GetReportAsync(SelectRequest request, string uniqueName);
        Task<SelectResponse<string>> GetReportAsync(ActionRequest request, ReportViewer viewer);
    }
}
