using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Managers
{
    /// <summary>Stand-in (Unibase platform): the tenants of the host.</summary>
    public interface ITenancyManager
    {
        Task<SelectResponse<Tenant>> GetTenantAsync(SelectRequest request, long tenantId);
    }
}
