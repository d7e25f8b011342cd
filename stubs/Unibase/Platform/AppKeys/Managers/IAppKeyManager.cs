using System.Threading.Tasks;
using Unibase.Platform.AppKeys.Infos;
using Unibase.Platform.Data;

namespace Unibase.Platform.AppKeys.Managers
{
    /// <summary>Stand-in (Unibase platform): the app keys of the tenant.</summary>
    public interface IAppKeyManager
    {
        Task<ActionResponse<AppKey>> GetOrCreateAppKeyAsync(ActionRequest request, string uniqueName);
    }
}
