using Unibase.Platform.Data;

namespace Unibase.Platform.Tenants.Providers
{
    /// <summary>Stand-in (Unibase platform): a part's hooks the platform calls when a tenant is created,
    /// updated or has its status changed.</summary>
    public interface ITenantProvider
    {
        ActionResponse OnTenantCreated(ActionRequest request, Tenant tenant);
        ActionResponse OnTenantStatusChanged(ActionRequest request, long TenantId, RowStatus status);
        ActionResponse OnTenantUpdated(ActionRequest request, Tenant tenant);
    }
}
