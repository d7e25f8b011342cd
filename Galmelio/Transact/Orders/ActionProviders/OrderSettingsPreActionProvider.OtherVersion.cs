/*
 * Builds the data for an order settings form. ExecuteAsync reads the submitted entity from
 * providerObject.ent and looks up the line of business, the company's lines of business, all
 * companies, and the plans linked to that line of business. It adds each result as a key on one
 * ExpandoObject, working through its dictionary view. It then walks the entity's MetaData entries
 * for an order value and expiry types. Next it passes the entity's Values list and the stored
 * order setting value ids to ProcessOrderSettingValues, which appends a "Values" list to the same
 * object. That object is returned as the action's dynamic output, along with an empty parameter
 * list.
 */
using System;
using Microsoft.AspNetCore.Http;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Unibase.Platform.Flow.FlowManagers;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Unibase.Platform.Foundation.DataIO.ODataParser;
using Unibase.Platform.Managers;
using Unibase.Platform.Search;
using Unibase.Platform.Foundation.IO;
using Unibase.Platform.Users;
using Unibase.Platform.Utilities;
using Unibase.Platform.WorkFlows.WMConstants;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.UI;
using Unibase.Platform.Utilities.WeakEncryption;
using Unibase.Platform.ActionProvider.ActionProviders;
using Unibase.Platform.Foundation.Extensions;
using Unibase.Platform.Helpers;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Utilities.Resolvers;
using System.Dynamic;
using Unibase.Platform.Flow.Actions;
using Unibase.Platform.Forms.Constants;
using Unibase.Platform.Forms.Form;
using Unibase.Platform.Search.Filters;
using Unibase.Platform.Services.BaseTypes;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Helpers;
using Unibase.Platform.Helpers.NumberUtility;
using Galmelio.Transact.Helpers.CodeGenerator;
using Galmelio.Paybacks.PaybackCore.Managers;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public partial class OrderSettingsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.OrderSettingsPreActionProvider";

        public string FormActionName => "OrderSettingsPreAction";

        public string Description => "OrderSettingsPreActionProvider";

        public UniqueKey UniqueId => Actions.OrderSettingsPre;

        public int ActionType => 1;

        /// <summary>
        /// AppliedApps is expression-bodied with new, so every read returns a fresh empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {

            // The ExpandoObject is filled through its IDictionary<string, object> view, so keys
            // are added by string rather than by dynamic member access.
            var resultDynamic = new ExpandoObject();
            var data = providerObject.ent;

            var resultRequest = new List<DocParameter>();

            // The entity value is unboxed with an explicit cast, so it must be a boxed long; a
            // boxed int or a missing key throws before any lookup runs.
            long lineOfBusiness;
            /* extract the line of business id */
            lineOfBusiness = (long)data["LoBUniqueId"];

            //get the LoB name for display */
            var sr = new SelectRequest(LoBQuery.ByUniqueId(lineOfBusiness));
            // Only the first row is used, for its DisplayField as "Name"; with no matching row
            // FirstOrDefault gives null and reading DisplayField throws.
            var getLoB = await _lobManager.GetRelevantRowsAsync(sr);

            var result = (IDictionary<string, object>)resultDynamic;

            // The order manager is resolved for the request's client name and is used only later,
            // to fetch the stored order setting value ids.
            var orderManager = CachedManagerResolver.USM.Resolve<IOrderManager>(request.ClientName);

            //extract the company ID and initialize the company manager to fetch LoBs
            var comp = (long)data["CompanyCUId"];
            var getLoBs = await _lobManager.GetRelevantRowsAsync(new SelectRequest(LoBQuery.ByCompId(comp)));
            // The cast requires RelevantRows to be a List<Lob>. The projection is a deferred LINQ
            // query, so rows are mapped to Id/Name pairs only when the response is enumerated.
            var lobCol = from c in (List<Lob>)getLoBs.RelevantRows
                         select new
                         {
                             Id = c.UniqueId,
                             Name = c.Name
                         };

            //get the company manager and fetch the list of vendors to configure order settings */
            var cmpManager = CachedManagerResolver.USM.Resolve<ICompanyManager>(request.ClientName);
            // The query has no WHERE clause, so every company row is fetched, with the Attributes
            // column renamed to Attribute.
            string query = $"Select UniqueId,CCP_COD,Name,Attributes as Attribute from CrmCompanies ";
            var companyQuery = new SelectRequest(query);
            var companyCol = await cmpManager.GetRelevantRowsAsync(companyQuery);

            /* fetch the list of plans created for the selected
             * LoB into the purposes of displaying to the user
             */
            var getPlans = await _purplanLoBManager.GetRelevantRowsAsync(new SelectRequest(PurPlanLoBQuery.ByLoBId(lineOfBusiness)));
            
            // This is the same deferred projection as the LoB list; planCol.Any() runs it once,
            // and any reader of the response runs it again.
            var planCol = from d in (List<PurPlanLoB>)getPlans.RelevantRows
                          select new
                          {
                              Id = d.UniqueId,
                              Name = d.Name
                          };

            //assign name of LoB, LoB list, vendor list and list of plans for display
            result.Add("NextActionDue", DateTime.UtcNow.AddMinutes(5));
            result.Add("LoBUniqueId", lineOfBusiness);
            result.Add("Name", getLoB.RelevantRows.FirstOrDefault().DisplayField);
            result.Add("LoBCol", lobCol);
            // An empty plan or company list is stored as null rather than as an empty collection,
            // so readers must test these keys for null.
            result.Add("PurPlanLoBCol", planCol.Any() ? planCol : null);
            result.Add("AvailableVendors",companyCol.RelevantRows.Any()? companyCol.RelevantRows:null);

            //process the descriptor of the policy to extract the order values and expiry values
            var metaData = data["MetaData"] as IEnumerable;
            // A MetaData value that is not an IEnumerable gives null from the as-cast, and the
            // loop is skipped. Each element must be an IDictionary<string, object>, or the foreach
            // cast throws.
            if (metaData != null)
                foreach (IDictionary<string, object> meta in metaData)
                {
                    // Because of the else-if, an entry holding both keys is treated only as an
                    // order value.
                    if (meta.Keys.Contains("Attribute"))
                    {
                        // Add alone would throw on a repeated key, so Remove comes first. This
                        // lets a later Attribute entry overwrite an earlier one, and the last one
                        // wins.
                        result.Remove("OrderValue");
                        result.Add("OrderValue", await NumberValues.ConvertToDecimal(meta["Attribute"] as string));
                    }
                    else if (meta.Keys.Contains("CMCM_CODExpiryValues"))
                    {
                        // A value that is not a CMConstant yields null and is skipped. A second
                        // CMConstant entry would reach Add with an existing "ExpiryTypes" key and
                        // throw.
                        var cmcm = meta["CMCM_CODExpiryValues"] as CMConstant;
                        if (cmcm != null)
                                result.Add("ExpiryTypes", cmcm.Values);
                    }
                }

            //proceed to the main processing of assembling the response */
            var dynamicObject1 = result as IDictionary<string, object>;
            var valueStore1 = await orderManager.GetOrderSettingValuesAsync();
            // ProcessOrderSettingValues runs even when no order setting values are stored, so
            // the result always has a "Values" key.
            ProcessOrderSettingValues(data["Values"]
                as IEnumerable, dynamicObject1, valueStore1);

            // nameof gives CallBackKey the plain string "ServiceStateComplete". resultRequest is
            // still the empty list created at the start.
            return new ActionResponse<FormActionResponse>()
            {
                ResponseData = new FormActionResponse()
                {
                    CallBackKey = nameof(ActionResult.ServiceStateComplete),
                    Result = new ActionResult()
                    {
                        OutputDynamic = result,
                        RequestParamCollection = resultRequest
                    }
                }
            };

        }

        /// <summary>
        /// Turns each input value dictionary into an ExpandoObject element unless its ValueUniqueId
        /// is already stored. Example: valueStore1 holds 10 and 20, and the inputs carry ids 20 and
        /// 30. Id 20 becomes the error under "ValueUniqueId", and "Values" holds only the element
        /// for 30.
        /// </summary>
        private void ProcessOrderSettingValues(IEnumerable orderValues, 
            IDictionary<string, object> dynamicObject1,
            List<long> valueStore1)
        {
            List<dynamic> ValuesList = new List<dynamic>();
            if (orderValues != null)
                foreach (IDictionary<string, object> ord in orderValues)
                {

                    // The key test comes first, so a missing key gives null rather than
                    // KeyNotFoundException. A value of a type other than List<string> makes the
                    // cast throw.
                    var dealIds = ord.ContainsKey("DealIds") &&
                                  (List<string>)ord["DealIds"] != null
                        ? (List<string>)ord["DealIds"]
                        : null;

                    var clearanceIds = ord.ContainsKey("ClearanceIds") &&
                                       (List<string>)ord["ClearanceIds"] != null
                        ? (List<string>)ord["ClearanceIds"]
                        : null;

                    // The stored CMConstant objects are reduced to their UniqueId, giving a
                    // nullable long for the output element.
                    var expiryType =
                        ord.ContainsKey("CMCM_CODExpiryValues") &&
                        ord["CMCM_CODExpiryValues"] != null
                            ? ((CMConstant)ord["CMCM_CODExpiryValues"]).UniqueId : (long?)null;

                    var activeType =
                        ord.ContainsKey("ActiveStatus") &&
                        ord["ActiveStatus"] != null
                            ? ((CMConstant)ord["ActiveStatus"]).UniqueId : (long?)null;

                    // A value id already present in the stored settings is reported as an error
                    // under "ValueUniqueId" instead of being added to "Values". If a second
                    // input value also collides, its error replaces the earlier one.
                    if (valueStore1.Any() && valueStore1.Contains((long)ord["ValueUniqueId"]))
                        dynamicObject1["ValueUniqueId"] = new DataListErrorResult()
                        {
                            Field = "ValueUniqueId",
                            ErrrorLabel = "Policy order value already exists, please enter an appropriate increment",
                            Value = (long)ord["ValueUniqueId"]
                        };
                    else
                    {
                        // Some fields here are optional: PartnersToForward, DealIds, ClearanceIds
                        // and the two constant ids. Every other field is read by direct indexing
                        // with an unboxing cast, so it must be present with that exact boxed type,
                        // or a missing key or another type throws.
                        dynamic dynEl = new ExpandoObject();
                        dynEl.ActiveStatusUniqueId = activeType;
                        dynEl.ValueUniqueId=(long)ord["ValueUniqueId"];
                        dynEl.SequenceNumber = (int)ord["SequenceNumber"];
                        dynEl.KeepOriginalCode = (bool)ord["KeepOriginalCode"];
                        dynEl.DealsRequired = (bool)ord["DealsRequired"] ;
                        dynEl.ClearanceRequired = (bool)ord["ClearanceRequired"];
                        // GenerationCode is exposed on the element under the member name GC.
                        dynEl.GC = (string)ord["GenerationCode"];
                        dynEl.PartnersToForward = ord.ContainsKey("PartnersToForward") ?
                            (List<long>)ord["PartnersToForward"] : null;
                        dynEl.DealIds = dealIds;
                        dynEl.ClearanceIds = clearanceIds;
                        dynEl.AutoCloseDays = (int)ord["AutoCloseDays"];
                        dynEl.SetOrderExpiry = (bool)ord["SetOrderExpiry"];
                        dynEl.CMCM_CODExpiryValues = expiryType;
                        dynEl.AllowArchive = (bool)ord["AllowArchive"];
                        ValuesList.Add(dynEl);
                    }
                }

            // Add would throw if "Values" already existed. That cannot happen here, because
            // ExecuteAsync adds no such key before calling this method.
            dynamicObject1.Add("Values", ValuesList);
        }
    }
}
