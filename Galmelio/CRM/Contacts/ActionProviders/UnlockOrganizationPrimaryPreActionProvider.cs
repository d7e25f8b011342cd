/*
 * Handles the UnlockOrganizationPrimary form action. It reads a user id and a global CIN from the
 * submitted form object and looks up the organization with that id. It then creates an
 * administrator identity for the organization's assigned tenant and asks the organization manager
 * to unlock the organization under that identity. Managers are resolved from the dependency
 * container on each call. Error code "2" means the organization was not found, "1" means identity
 * generation or the unlock failed, and any other path returns success.
 */
using Galmelio.CRM.Contacts.Managers;
using System.Dynamic;
using System.Collections.Generic;
using Unibase.Dependency;
using Unibase.Platform.Forms.Providers;
using System;
using Unibase.Platform.Keys;
using System.Text.Json;
using Unibase.Core;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
using System.Threading.Tasks;
using Unibase.Security.Principal;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Integrations.Requests;
using Galmelio.CRM.Contacts.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class UnlockOrganizationPrimaryPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Returns the assembly-qualified name of the runtime type, so the value matches whatever
        /// class actually runs.
        /// </summary>
        public string ControllerClass
        {
            get { return this.GetType().AssemblyQualifiedName; }
        }
        public string FormActionName
        {
            get { return "UnlockOrganizationPrimary"; }
        }
        public string Description
        {
            get
            {
                return "Unlock Organization Primary Portability Pre Action";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.UnlockOrganizationPrimary;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            Object idValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            long tenantId = providerObject.DefaultPKValue;
            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            IUserManager userManager = DependencyConfig.Resolve<IUserManager>();
            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();
            // The request object is an ExpandoObject, so casting it to a dictionary allows lookup
            // by form field name; asking for an absent key throws KeyNotFoundException.
            IDictionary<String, dynamic> keyValuePairs = (IDictionary<String, dynamic>)obj;
            var globalcin = keyValuePairs["globalcin"].ToString();
            if (keyValuePairs != null)
            {
                // Without a userid field nothing is unlocked, and the method still falls through
                // to the success response.
                if (keyValuePairs.ContainsKey("userid"))
                {
                    SelectRequest selectRequest = SelectRequest.FromRequest(request);
                    long organizationTenantId = 0;
                    // The value is converted through its string form, so both numeric and text
                    // fields are accepted; text such as "abc" throws FormatException.
                    long orgId = (long)Convert.ChangeType(keyValuePairs["userid"].ToString(), typeof(long));
                    var organizationResponse = await _organizationManager.GetOrganizationByIdAsync(selectRequest, orgId);
                    if (organizationResponse.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Organization Not Found");
                    }
                    // The unlock runs in the organization's assigned tenant, which is why the
                    // admin identity below is generated for that tenant.
                    organizationTenantId = organizationResponse.Result.AssaignedTenantId;
                    var identity = await userManager.GenerateAdminAuthenticationAsync(organizationTenantId);
                    if (identity == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + organizationTenantId);
                    }
                    // A new request that carries only the generated admin identity means the
                    // unlock runs with that tenant admin's rights, not the caller's.
                    var act = new ActionRequest() { Identity = identity };
                    var _executeService = new ExecuteService();
                    SelectRequest sr2 = SelectRequest.FromRequest(act);
                    var response = await _organizationManager.UnLockOrganization(act, globalcin);
                    if (response.Status == ResponseStatus.Failure)
                    {
                        // The manager's failure message is passed back unchanged under code "1".
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", response.Message, null);
                    }
                }
            }
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success");
        }

        /// <summary>
        /// Lists only the key that UniqueId returns, so this provider applies to that single
        /// action.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.UnlockOrganizationPrimary };
            }
        }
    }
}
