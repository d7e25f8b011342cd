/*
 * Exposes one POST endpoint that refreshes the stored branch types. It reads the caller's request
 * through the base controller and returns an unauthorized response when there is none. Otherwise
 * it hands the request to the company manager and returns the manager's result unchanged.
 */
using Galmelio.CRM.Companies.Managers;
using Microsoft.AspNetCore.Mvc;
using Unibase.Dependency;
using Unibase.Platform.Apis;
using Unibase.Platform.Data;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Galmelio.CRM.Companies.Apis
{
    [ApiController]
    public class CompanyController : BaseApiController
    {
        private readonly ICompanyManager companyManager;

        public CompanyController()
        {
            // The manager is resolved from the dependency container at construction, so
            // ICompanyManager must be registered before this controller is created.
            this.companyManager = DependencyConfig.Resolve<ICompanyManager>();
        }

        [HttpPost]
        [Route("apis/galmelio/crm/companies/refreshbranchtypes")]
        [Description("refresh branch types into database for enumeration")]
        public async Task<ActionResponse> RefreshBranchTypesAsync()
        {
            var request = await GetActionRequestAsync();

            // A null request ends here, and the manager is never called.
            if (request == null)
            {
                return GetUnAuthorizeActionResponse();
            }

            return await companyManager.RefreshBranchTypesAsync(request);
        }
    }
}
