/*
 * Workflow form action that looks for a visitor document in the submitted form and, if one is
 * present, hands it to a facade that applies the visitor stage update and returns the facade's
 * response. Without a visitor document, the action reports success and does nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ellano.Platform.Data;
using Ellano.Platform.Forms.Engines;
using Ellano.Platform.Forms.Providers;
using Ellano.Platform.Apps;
using Ellano.Platform.Apps.Managers;
using Ellano.Platform.Apps.Infos;
using Ellano.Platform.Series.Managers;
using Ellano.Platform.Keys;
using Ellano.Data;
using Ellano.Data.Sql;

using Galmelio.CRM;
using Ellano.Helpers.JsonHelper;
using Galmelio.CRM.Enums;
using Galmelio.CRM.Leads;
using Galmelio.CRM.Visitors;
using System.Text.Json.Serialization;
using Galmelio.CRM.Visitors.Managers;
using Ellano.Platform.Forms;
using Ellano.Platform.Forms.Requests;
using System;
using System.Web;

namespace Galmelio.CRM.Visitors.ActionProviders
{
    public partial class VisitorStageChangeAndUpDateContacts : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass { get { return typeof(VisitorStageChangeAndUpDateContacts).ToString(); } }

        public string FormActionName { get { return "VisitorStageChangeAndUpDateContacts"; } }

        public string Description { get { return "Visitor Stage Change And UpDate Contacts"; } }

        public UniqueKey UniqueId { get { return Actions.VisitorStageChangeAndUpDateContacts; } }

        public int ActionType { get { return (int)ProviderType.Workflow; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Find returns the first parameter whose DocType matches exactly, or null if none
            // does, so only that first match is processed.
            var t = providerObject.FormObject.DocumentParameters.Find(x => x.DocType == "galmeliocrm_visitors");
            if(t != null)
            {
                var result = new ActionResponse<FormActionResponse>();
                var facade = new VisitorStageUpdatedFacade(_securityManager);
                // The facade receives the matched parameter and the platform and entity config
                // managers, and its response, success or failure, is returned unchanged.
                result = await facade.VisitorStageUpdateAsync(t, _platformConfigManager, _entityConfigManager);
                return result;
            }
            else
            {
                // A missing visitor document is not an error, so forms without visitor data pass
                // this step as successful.
                var result = new ActionResponse<FormActionResponse>();
                result.IsSuccess = true;
                return result;
            }
        }

        /// <summary>
        /// Holds a single key, the same value that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.VisitorStageChangeAndUpDateContacts }; } }
    }

}
