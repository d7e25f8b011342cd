/*
 * Implements the three tenant callbacks of ITenantProvider with no CRM-side work. Each callback
 * ignores its arguments and returns a success response carrying the message "Success".
 */
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Tenants.Providers;


namespace Galmelio.CRM.Providers
{
    public class CrmTenantProvider : ITenantProvider
    {
        public ActionResponse OnTenantCreated(ActionRequest request, Tenant tenant)
        {
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Like the other two callbacks, this ignores the tenant id and status it receives.
        /// </summary>
        public ActionResponse OnTenantStatusChanged(ActionRequest request, long TenantId, Unibase.Platform.Data.RowStatus status)
        {
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public ActionResponse OnTenantUpdated(ActionRequest request, Tenant tenant)
        {
            return ActionResponse.CreateSuccessResponse("Success");
        }
    }
}
