/*
 * Sets the position of a new route address within its route. It counts the rows already stored in
 * galmeliocrm_routeaddresses for the route named by routeaddress_routeid and writes that count
 * into routeindex on the form object. It also resets remoteid to 0 when that field is present,
 * then returns the object with the incoming key and a success message.
 */
using System.Data;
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
using System.Linq;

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
    public class RouteIndexUpdatePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get => "Galmelio.CRM.Providers.ActionProviders.RouteIndexUpdatePreActionProvider"; }
        public string FormActionName { get => "RouteIndexUpdate"; }
        public string Description { get => "RouteIndexUpdate"; }
        public UniqueKey UniqueId { get => Actions.RouteIndexUpdate; }
        public int ActionType { get => 1; }

        /// <summary>
        /// Synchronous entry point that does no work and returns null; only ExecuteAsync sets the
        /// index.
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
            // Throws if routeaddress_routeid is missing, null or not numeric, because the indexer,
            // ToString and Convert.ToInt64 each reject such input.
            long routeid = Convert.ToInt64(dictObj["routeaddress_routeid"].ToString());
            // Only an existing remoteid is reset; the key is not added when absent.
            if (dictObj.ContainsKey("remoteid"))
            {
                dictObj["remoteid"] = 0;
            }
            var RouteAddressData = new Select().AllColumns()
               .From("galmeliocrm_routeaddresses")
               .Where("routeid", routeid);

            List<Unibase.Data.Parameter> RouteParameters = new List<Unibase.Data.Parameter>();
            RouteParameters.Add(new Unibase.Data.Parameter("routeid", routeid));
            DataTable RouteData = await GetDataTableAsync(srequest, RouteAddressData, RouteParameters);
            // With no stored rows, routeindex is left as submitted. Otherwise it equals the row
            // count: 1 row gives 1 and 4 rows give 4, so the single-row branch yields the same
            // value as the general one.
            if (RouteData.Rows.Count > 0)
            {
                if (RouteData.Rows.Count == 1)
                {
                    dictObj["routeindex"] = 1;
                }
                else
                {
                    dictObj["routeindex"] = RouteData.Rows.Count;
                }
            }

            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            // Always a success response; the query result only affects routeindex.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Route Index Updated Successfully", Returnresponse);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
            Actions.RouteIndexUpdate
        };
    }
}
