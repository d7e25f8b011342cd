/*
 * Handles the LedgerMerger form post action: it reads the form, customer, scope and merge-target
 * ledger ids from the request, then runs a doc request through IDocManager to load the master
 * record for that ledger. Only when that request succeeds with a result entry does it call
 * UpdateTransactionLedgers on a LedgerManager. It then returns client actions that close the popup
 * and refresh the grid. Any other outcome returns a failed or passed-through status without
 * touching ledgers.
 */
using System.Collections.Generic;
using System.Dynamic;
using Galmelio.Transact.Accounting.Managers;
using System.Threading.Tasks;
using Galmelio.Transact.Ledgers.Models;
using Unibase.Platform.Core.Ledgers.Models;
using Unibase.Platform.Keys;
using Unibase.Platform.CRM.Parties.Models;
using Galmelio.Platform.Transact.Ledgers.Models;
using Unibase.Platform.Objects.Pagination;
using Unibase.Platform.Data;
using Unibase.Platform.Core.Ledgers.Managers;
using Unibase.Core;
using Unibase.Platform.Forms.Models;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Accounting.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Data;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public partial class LedgermergerPostActionprovider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass { get => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerMergerPostActionProvider"; }
        public string FormActionName { get => "LedgerMerger"; }
        public override string Description { get => "LedgerMerger Post ActionProvider"; }
        /// <summary>
        /// UniqueId and AppliedApps both return Actions.LedgerMergerPostAction, so the provider is
        /// keyed and applied under the same action key.
        /// </summary>
        public override UniqueKey UniqueId { get => Actions.LedgerMergerPostAction; }
        public override int ActionType { get => 2; }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Form, customer and scope ids come from request.Parameters, while the merge-target
            // values below come from request.Params.
            long formId = ObjectHelper.GetPropertyValue<long>(request.Parameters, "FormId");
            long CustomerId = ObjectHelper.GetPropertyValue<long>(request.Parameters, "CustomerId");
            int scopeId = ObjectHelper.GetPropertyValue<int>(request.Parameters, Constants.ApplicationScopeParameter);
            // Stays 0 when Params lacks MergeLedgerCustomerId or holds null there; that 0 is then
            // sent both as the LedgerId doc parameter and as @LedgerId.
            long MergeLedgerCustomerId = 0.ToLong();
            ExpandoObject MergeLedgerCustomerObj = new ExpandoObject();
            List<ExpandoObject> ledgersToBeMerged = new List<ExpandoObject>();
            if (request.Params.ContainsKey("MergeLedgerCustomerId") == true && request.Params["MergeLedgerCustomerId"] != null)
            {
                MergeLedgerCustomerId = ObjectHelper.GetPropertyValue<long>(request.Params, "MergeLedgerCustomerId");
            }

            if (request.Params.ContainsKey("MergeLedgerCustomerObj") == true && request.Params["MergeLedgerCustomerObj"] != null)
            {
                MergeLedgerCustomerObj = ObjectHelper.GetPropertyValue<ExpandoObject>(request.Params, "MergeLedgerCustomerObj");
                if (MergeLedgerCustomerObj != null)
                {
                    // Only the presence of the use-existing-ledgers key in the _tag dictionary
                    // matters; its value is not read, and nothing here sets UseExistingLedgers
                    // back to false.
                    MergeLedgerCustomerObj.getPropertyValue("_tag", out IDictionary<string, object> _tagProperties);
                    if (_tagProperties != null && _tagProperties.ContainsKey("use-existing-ledgers") == true)
                    {
                        UseExistingLedgers = true;
                    }
                }
            }

            // Unlike the two keys above, a null value is not filtered out; the cast accepts only a
            // List<ExpandoObject> or null.
            if (request.Params.ContainsKey("ledgersToBeMerged"))
            {
                ledgersToBeMerged = (List<ExpandoObject>)request.Params["ledgersToBeMerged"];
            }

            var response = new ActionResponse<FormActionResponse>(new FormActionResponse());
            List<DocParameter> DocParameters = new List<DocParameter>() { };
            // The doc request asks for the master record: master=true, LedgerId set to the merge
            // target and ScopeId to the scope.
            var docParameter = new DocParameter()
            {
                ParameterName = "master",
                ParameterType = "Boolean",
                ParameterValue = true
            };
            DocParameters.Add(docParameter);
            DocParameters.Add(new DocParameter() { ParameterName = "LedgerId", ParameterValue = MergeLedgerCustomerId, ParameterType = "Number" });
            DocParameters.Add(new DocParameter() { ParameterName = "ScopeId", ParameterValue = scopeId, ParameterType = "Number" });

            var _docRequest = new DocRequest
            {
                FormId = formId,
                Parameters = DocParameters
            };

            // Three outcomes follow. A null docResponse gives Failed with reason Error. A
            // non-success or null result passes the doc's own status and reason back. A success
            // whose result entry is null gives Failed with reason Failed.
            var docResponse = await GetRequiredManager<IDocManager>().ExecuteDocAsync(_docRequest);
            if (docResponse != null)
            {
                IDictionary<string, object> masterParameters = null;
                if (docResponse.Status == ResponseStatus.Success && docResponse.Result != null)
                {
                    var showFormResult = new System.Dynamic.ExpandoObject() as IDictionary<string, object>;
                    var dynLedgerBalance = new System.Dynamic.ExpandoObject() as IDictionary<string, object>;
                    showFormResult = docResponse.Result;
                    // The doc result must hold a result entry castable to a dictionary; a missing
                    // key throws here instead of reaching the Failed path.
                    masterParameters = (IDictionary<string, object>)showFormResult["result"];
                }

                else
                {
                    response.ReasonPhrase = docResponse.ReasonPhrase;
                    response.Status = docResponse.Status;
                    return response;
                }

                if (masterParameters != null)
                {


                    var ledgerObj = masterParameters;
                    List<Parameter> parameters = new List<Parameter>() { };
                    // @ObjectTypeId receives the CustomerId value, alongside the merge-target
                    // ledger and scope; the same three ids are also passed as plain arguments.
                    var param = new Parameter("@ObjectTypeId", CustomerId);
                    var param1 = new Parameter("@LedgerId", MergeLedgerCustomerId);
                    var param2 = new Parameter("@ScopeId", scopeId);
                    parameters.Add(param);
                    parameters.Add(param1);
                    parameters.Add(param2);
                    // A new LedgerManager is built per call from a ConnectionInfo naming
                    // DefaultConnectionString, not resolved through GetRequiredManager as the doc
                    // manager is. Success is reported whenever UpdateTransactionLedgers completes
                    // without throwing.
                    var connectionInfo = new ConnectionInfo { ConnectionString = "DefaultConnectionString" };
                    ILedgerManager _ledgerManager = new LedgerManager(connectionInfo);
                    var result = await _ledgerManager.UpdateTransactionLedgers(CustomerId, scopeId, MergeLedgerCustomerId, connectionInfo, parameters);

                    // Both client actions fire on OnPrepareToSubmit: the first closes the popup
                    // with a success message and title, the second refreshes the grid.
                    response.Result.ClientActions.Add(new ClientAction()
                    {
                        On = Trigger.OnPrepareToSubmit.ToString(),
                        ActionType = ClientActionType.ClosePopup,
                        ActionProperties = new Dictionary<string, object> { { DynamicConstants.Message, "Merged ledger customers successfully!!" }, { DynamicConstants.Title, "Success" } }
                        }
                        
                    );

                    response.Result.ClientActions.Add(new ClientAction()
                    {
                        On = Trigger.OnPrepareToSubmit.ToString(),
                        ActionType = ClientActionType.RefreshGrid,
                        ActionProperties = new Dictionary<string, object> { { DynamicConstants.Message, "success" } }
                    }
                    );
                        // Warnings and UserMessage are cleared on each exit that sets its own
                        // status, so Status and ReasonPhrase alone carry the outcome.
                        response.Status = ResponseStatus.Success;
                    response.ReasonPhrase = "Success";
                    response.Warnings = null;
                    response.UserMessage = null;
                    return response;
                }

                response.Status = ResponseStatus.Failed;
                response.ReasonPhrase = "Failed";
                response.Warnings = null;
                response.UserMessage = null;
                return response;
            }

            // Reached only when ExecuteDocAsync returned null.
            response.Status = ResponseStatus.Failed;
            response.ReasonPhrase = "Error";
            response.Warnings = null;
            response.UserMessage = null;
            return response;
        }
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey> { Actions.LedgerMergerPostAction }; }
    }
}
