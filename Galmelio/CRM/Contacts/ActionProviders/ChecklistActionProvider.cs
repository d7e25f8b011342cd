/*
 * Turns a form object's "workflowid" entry, which arrives holding an installed-app id, into the id
 * of the matching row in unibase_workflows. The public ExecuteAsync unpacks the
 * FormActionProviderObject and passes its parts to the private overload. That overload resolves
 * its managers and database context from DependencyConfig on each call, reads the app title for
 * messages and queries the workflow table. It returns the rewritten object with the default
 * primary key, or a "404" error naming the app when no workflow row exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Common.Managers;
using System.Dynamic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Data;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class ChecklistActionProvider : BaseFormActionProvider, Unibase.Platform.Forms.Providers.IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.CRM.Providers.ActionProviders.ChecklistActionProvider,Galmelio.CRM.Contacts";
            }
        }

        public string FormActionName
        {
            get
            {
                return "ChecklistActionProvider";
            }
        }
		
        public string Description
        {
            get
            {
                return "Checklist ActionProvider";
            }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.ChecklistActionProvider;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }


        /// <summary>
        /// The object must carry a "workflowid" entry holding an installed-app id; on success the
        /// same object comes back with that entry replaced by the workflow id.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            object IdValue, ExpandoObject obj,List<DocParameter> docParametersList, long defaultPKValue)
        {
            var dictObj = (IDictionary<string, Object>)obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var _userManager = DependencyConfig.Resolve<IUserManager>();
            var _commonManager = DependencyConfig.Resolve<ICommonManager>();
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            var dbcontext = DependencyConfig.Resolve<IDbContext>();
            // A missing key or a non-numeric value throws here; for example "42" becomes 42 and is
            // used as the installed-app id.
            long _appInstalledappId = Convert.ToInt64(dictObj["workflowid"].ToString());
            var appinstalledappInfo = await appmanager.GetInstalledAppAsync(srequest, _appInstalledappId);
            string _appName = "";
            // The title only feeds the error message, so when no app info comes back the lookup
            // still runs and the message uses an empty name.
            if (appinstalledappInfo != null)
            {
                _appName = appinstalledappInfo.Result.AppTitle;
            }
            long _workFlowId = 0;
            var exp = Exp.Eq("appinstalledappid", _appInstalledappId);
            var _select = new Select().AllColumns().From("unibase_workflows").Where(exp);
            string _query = _select.ToString();
            // The filter value travels as a parameter taken from the Select, not inside the query
            // text.
            var dt = await dbcontext.GetTableAsync(GetConnection(srequest), _query, Unibase.Data.Enums.InstructionType.Text, _select.GetParameters(SqlDialect.Default()));

            if (dt.Rows.Count > 0)
            {
                // Only the first row is read, so if several workflows share the app id, the first
                // one returned wins.
                _workFlowId = Convert.ToInt64(dt.Rows[0]["workflowid"].ToString());
                dictObj["workflowid"] = _workFlowId;
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Work Flow Is Not Available For " + _appName);
            }
           
            var Returnresponse = new FormActionResponse();
            // dictObj is a view of the same object passed in, so this cast hands back that object
            // with its rewritten entry.
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public  async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {

            // Forwards the request object, default key and other parts unchanged, so the caller
            // gets the private overload's success or error response as is.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList,providerObject.DefaultPKValue);
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.CityActionprovider };
            }
        }
    }
}
