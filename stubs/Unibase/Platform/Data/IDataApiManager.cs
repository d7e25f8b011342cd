using System.Threading.Tasks;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): keeps the logs of the calls to outside systems.</summary>
    public interface IDataApiManager
    {
        Task<ActionResponse> SaveApiLogItemAsync(ActionRequest request, DataApiLog log);
    }
}
