/*
 * Links customers from a previous route to the route saved by this form. It reads the previous
 * route id from the nested RequestObj entry and calls sp_routes_mapcustomers with that id and the
 * newly saved key. It then returns the submitted object unchanged. A procedure error becomes the
 * action's error response; otherwise the key and object come back as a success.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Dynamic;
using Unibase.Core.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

using System;
using Galmelio.CRM.Routes.Infos;
using Galmelio.CRM.Routes.Managers;
using Microsoft.Extensions.Logging;
using Unibase.Dependency;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Core;
using System.Dynamic;
using AutoMapper;
using System.Data.Common;

using Unibase.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Routes.Requests;
using Galmelio.CRM.Routes.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Requests;

namespace Galmelio.CRM.Routes.ActionProviders
{
    public class ChangeSchedulerTypePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass { get => "Galmelio.CRM.Providers.ActionProviders.ChangeSchedulerTypePostActionProvider"; }
        public string FormActionName { get => "ChangeSchedulerTypePost"; }
        public string Description { get => "Change Scheduler Type"; }
        public UniqueKey UniqueId { get => Actions.ChangeSchedulerType; }
        public int ActionType { get => 2; }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var srequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj;

            // The form fields sit under the RequestObj entry rather than at the top level. If that
            // key is missing, the dictionary indexer throws KeyNotFoundException.
            ExpandoObject RequestObject = dictObj["RequestObj"] as dynamic;
            IDictionary<string, object> req1 = RequestObject;
            // Stays 0 when refrouteid is absent, null or empty. For example, refrouteid "42"
            // becomes 42, while a non-numeric string makes Convert.ChangeType throw
            // FormatException.
            long RefRouteId = 0;
            if (req1.ContainsKey("refrouteid") && !string.IsNullOrEmpty(Convert.ToString(req1["refrouteid"])))
            {
                RefRouteId = (long)Convert.ChangeType(Convert.ToString(req1["refrouteid"]), typeof(Int64));
            }
            // p_oldrouteid carries the referenced route and p_newrouteid the primary key produced
            // for this save, so the procedure receives both ends of the change.
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>()
            {
                new Unibase.Data.Parameter("p_oldrouteid", RefRouteId),
                new Unibase.Data.Parameter("p_newrouteid", defaultPKValue)
            };
            ActionResponse proc_result = await Unibase.Platform.Managers.BaseManager._repository.ExecuteProcedureAsync(request, "sp_routes_mapcustomers", parameters);
            if (proc_result.Status == ResponseStatus.Error)
            {
                // Returns error code "1" with the procedure's message, and the success object
                // below is never built.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", proc_result.Message);
            }
            FormActionResponse formAction_res = new FormActionResponse();
            // The whole submitted object is returned, not just RequestObj, with the key carried
            // through unchanged.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            var res = ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
            return res;
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
           Actions.ChangeSchedulerType
        };
    }
}
