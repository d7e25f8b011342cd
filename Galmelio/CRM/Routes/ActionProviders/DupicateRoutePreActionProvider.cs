/*
 * Prepares a form for duplicating an existing route. It zeroes routeid and routedefinitionid,
 * marks the object as a duplicate and blanks its code. It then returns the altered object with the
 * incoming key, without reading the database and without any error path.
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
using System.Dynamic;
using AutoMapper;
using System.Data.Common;

using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Requests;

namespace Galmelio.CRM.Routes.ActionProviders
{
    public class DupicateRoutePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get => "Galmelio.CRM.Providers.ActionProviders.DupicateRoutePreActionProvider"; }
        public string FormActionName { get => "DuplicateRoute"; }
        public string Description { get => "Duplicate Route Creation"; }
        public UniqueKey UniqueId { get => Actions.DuplicateRoute; }
        public int ActionType { get => 1; }

        /// <summary>
        /// Synchronous entry point that does no work and returns null; only ExecuteAsync fills in
        /// the duplicate.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object idValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);


            // Completes at once and only gives the async method an await, since every other step
            // here is synchronous.
            await Task.Delay(0);
            // Zeroing both identifiers drops the source route's keys from the object, and
            // isduplicateroute flags the copy as a duplicate.
            dictObj["routeid"] = 0;
            dictObj["isduplicateroute"] = true;
            dictObj["code"] = "";
            dictObj["routedefinitionid"] = 0;



            FormActionResponse Returnresponse = new FormActionResponse();
            // The as-cast does not copy, so the ExpandoObject passed in is returned with the edits
            // above already applied to it.
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
            Actions.DuplicateRoute
        };
    }
}
