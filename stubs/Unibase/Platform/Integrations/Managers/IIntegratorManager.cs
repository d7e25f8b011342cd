using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Requests;

namespace Unibase.Platform.Integrations.Managers
{
    /// <summary>Stand-in (Unibase platform): calls an outside service (tax portal, accounting package,
    /// gateway) by its service code.</summary>
    public interface IIntegratorManager
    {
        Task<ActionResponse> ExecuteRequestByServiceCodeAsync(BaseRequest request, string serviceCode, ExecuteService service);
        /// <summary>Moves the service's records (RecordIds) of its app (AppId) to its stage (MoveToStageId).</summary>
        Task<Responses.ProcessResponse> ProcessAsync(BaseRequest request, ExecuteService service);
    }
}
