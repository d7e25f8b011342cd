using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Requests;

namespace Unibase.Platform.Series.Managers
{
    /// <summary>Stand-in (Unibase platform): numbering series for record codes.</summary>
    public interface ISeriesManager
    {
        Task<ActionResponse<GeneratedSeries>> GenerateSeriesCodeAsync(ActionRequest request, GenerateSeries series);
        Task<SelectResponse<List<Infos.Series>>> GetSeriesAsync(SelectRequest request, string term = null);
        Task<SelectResponse<Infos.Series>> GetActiveSeriesAsync(SelectRequest request, long installedAppId);
    }
}
