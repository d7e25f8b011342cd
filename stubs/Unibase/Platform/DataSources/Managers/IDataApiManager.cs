using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Requests;

namespace Unibase.Platform.DataSources.Managers
{
    /// <summary>Stand-in (Unibase platform): writes the data API logs.</summary>
    public interface IDataApiManager
    {
        Task<ActionResponse> SaveDataApiLogAsync(ActionRequest request, DataApiLog log);
        Task<ActionResponse> SaveApiLogItemAsync(ActionRequest request, DataApiLog log);
    }
}
