/*
 * Handles a form action that reassigns a route definition to a new employee. It reads
 * `newmanagerid` from the nested `RequestObj` of the posted object and writes it into the
 * `employeeid` column of the `galmeliocrm_routedefinition` row whose key is the provider's
 * `DefaultPKValue`. It then echoes the posted object back along with that key.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.CRM.Routes.Infos;
using System;
using System.Collections.Generic;

namespace Galmelio.CRM.Routes.ActionProviders
{
    class AddingNewManagerRoute : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.AddingNewManagerRoute";
        public string FormActionName => "AddingNewManagerRoute";
        public string Description => "Route Save With NewEmployee";
        public UniqueKey UniqueId => Actions.AddingNewEmployee;
        public int ActionType => (int)ActionMetaData.ProviderType.RequestObjectFormAction;
        /// <summary>
        /// The provider object supplies both the id of the route being changed (`DefaultPKValue`)
        /// and the posted form data; nothing is read from the route table before the update.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);
            Unibase.Platform.Data.SelectResponse<Route> info = await GetSingleAsync<Route>(srequest);
            IDictionary<string, object> dictObj = obj;
            // The posted object must have a `RequestObj` entry holding an `ExpandoObject`; if the
            // key is absent or holds another type, this line throws before any database work.
            ExpandoObject req = (dynamic)dictObj["RequestObj"];
            IDictionary<string, object> req1 = req;
            // The value goes through its string form, so both the number 42 and the text "42" give
            // 42; a missing key or non-numeric text throws here.
            long newManagerId = Convert.ToInt64(req1["newmanagerid"].ToString());

            string sql = "";
            // Both ids are `long` values, so they are concatenated as plain digits, e.g. 42 and 7
            // give `employeeid=42 where routedefinitionid =7`.
            sql = "update galmeliocrm_routedefinition set employeeid=" + newManagerId + " where routedefinitionid =" + defaultPKValue;
            var connection = GetConnectionAsync(request);
            await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Sql, null);

            FormActionResponse formAction_res = new FormActionResponse();
            // The whole posted object is returned, not only `RequestObj`, so the caller gets back
            // exactly what it sent.
            formAction_res.Obj = (dynamic)dictObj;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
