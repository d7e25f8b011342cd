using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Managers
{
    /// <summary>Stand-in (Unibase platform): tenants and settings shared by the apps.</summary>
    public interface ICommonManager
    {
        Task<SelectResponse<ConnectedTenant>> GetConnectedTenantAsync(SelectRequest request, long tenantId);
        Task<SelectResponse<List<UserTenant>>> GetUserTenantsAsync(SelectRequest request, string unibaseId);
        Task<ActionResponse> SaveUserTenantAsync(ActionRequest request, Requests.UserTenant userTenant);
    }
}
