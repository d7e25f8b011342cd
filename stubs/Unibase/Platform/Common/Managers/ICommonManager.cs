/*
 * Declares the tenant, user-access and setting lookups that CommonManager implements, plus the
 * runner that repeats work for each child tenant.
 */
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
        /// <summary>Runs the work for each tenant connected to the request's tenant, as that tenant's admin.</summary>
        Task<ActionResponse> ExecuteForAllChildTenantsAsync<TInput, TResult>(System.Func<ActionRequest, TInput, Task<ActionResponse<TResult>>> work, ActionRequest request, TInput input, string name);
        Task<SelectResponse<List<UserTenant>>> GetUserTenantsAsync(SelectRequest request, string unibaseId);
        Task<SelectResponse<Tenant>> GetTenantByNameAsync(SelectRequest request, string tenantName);
        /// <summary>Whether the tenant's setting SkipMobileNumberValidation is on.</summary>
        Task<SelectResponse<Tenant>> GetAllocateTenantAsync(SelectRequest request, bool isAllocated);
        Task<ActionResponse> AllocateEmptyTenantAsync(ActionRequest request, Requests.RegisterTenantUser user);
        Task<SelectResponse<Infos.Setting>> GetSettingByKeyAsync(SelectRequest request, string settingKey);
        Task<bool> IsSkipMobileNumberValidationEnabled(SelectRequest request, long tenantId);
        Task<SelectResponse<UserTenant>> GetUserTenantAsync(SelectRequest request, long tenantId, string unibaseId);
        Task<ActionResponse> SaveUserTenantAsync(ActionRequest request, Requests.UserTenant userTenant);
        Task<ActionResponse> SaveConnectedTenantAsync(ActionRequest request, Requests.ConnectedTenant connectedTenant);
    }
}
