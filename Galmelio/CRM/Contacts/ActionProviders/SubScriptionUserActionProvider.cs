/*
 * Handles the save action for a subscription user. It reads the nested request object and the
 * organizations doc parameter, then looks up the app's "Confirmed" stage and saves the tag group
 * for the partner. It also stamps the admin identity's name as salesperson and moves the
 * organization row to that stage. The public ExecuteAsync unpacks the provider object into the
 * private overload, which does all the work within the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Dynamic = System.Dynamic;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Security.Principal;
using Unibase.Platform.Apps.Infos;
using Unibase.Dependency;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public  class SubScriptionUserActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Uses the runtime type, so a subclass would report its own assembly-qualified name.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName =>  "SubscriptionUser"; 

        public string Description =>  "Save SubscriptionUserActionProvider";

        public UniqueKey UniqueId => Actions.SaveSubriptionUser;

        public int ActionType => (int)Unibase.Platform.Forms.Types.ActionType.SaveProvider;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, Dynamic.ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // The expando is viewed as a dictionary; "RequestObj" must itself be a dictionary,
            // otherwise the as-cast yields null and the next lookups throw.
            IDictionary<string, dynamic> req = obj;
            IDictionary<string, dynamic> requestReq = req["RequestObj"] as IDictionary<string, dynamic>;

            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            // Convert.ToInt64 turns a null value into 0, while a missing key throws.
            var partnerId = Convert.ToInt64(requestReq["organizationid"]);
            var docParameterOrg = docParametersList.Find(x => x.DocType == "galmeliocrm_organizations");
            // Requires a doc parameter of type "galmeliocrm_organizations" carrying "stageid" and
            // "installedappid"; Find returns null when none matches.
            long stageid = Convert.ToInt64(((IDictionary<string, object>)docParameterOrg.Parameters)["stageid"]);
            var orgcontactid = Convert.ToInt64(requestReq["orgcontactid"]);
            long installedappid = Convert.ToInt64(((IDictionary<string, object>)docParameterOrg.Parameters)["installedappid"]);
            ITagManager tagManager = DependencyConfig.Resolve<ITagManager>();
            IContactManager cmanager = DependencyConfig.Resolve<IContactManager>();
            var usermanager = DependencyConfig.Resolve<IUserManager>();
            SelectRequest sselectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // The stage is found by the name "Confirmed" within the installed app, and its Result
            // supplies the StageId written below.
            var stageSingle = await stageManager.GetStageAsync(sselectRequest, installedappid, "Confirmed");
            // An admin identity is generated for the caller's tenant; only its Name is used, as
            // the salesperson.
            AppIdentity appidentity = await usermanager.GenerateAdminAuthenticationAsync(request.Identity.TenantId);
            // The tag group id is stringified and then parsed, so a non-numeric value throws a
            // FormatException.
            var dataDict = await tagManager.SaveGroupWiseTagAsync(request, Convert.ToInt64(requestReq["taggroupid"].ToString()), partnerId);
            // Writing into requestReq changes the same expando that is returned as Obj, so the
            // caller sees the salesperson.
            requestReq["salesperson"] = appidentity.Name;
            // Only rows whose organizationid equals partnerId get the confirmed stage.
            var updateQuery = new Update("galmeliocrm_organizations").Value("stageid", stageSingle.Result.StageId).Where(Exp.Eq("organizationid", partnerId));
            var orgcontact = await _repository.ExecuteAsync(request, updateQuery);
            var formactionresponse = new FormActionResponse();
            formactionresponse.Obj = req as ExpandoObject;
            // The response key comes from defaultPKValue, not from IdValue.
            formactionresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formactionresponse);
           
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, (object)providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// A new list is built on each access.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> {  Actions.Customers };
    }
}
