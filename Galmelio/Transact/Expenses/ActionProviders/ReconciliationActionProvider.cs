/*
 * Handles a reconciliation form action. It reads a reconcile type, a reconciliation id and a JSON
 * list of expense items from the nested request object, and saves each item as an insert or an
 * update in the expense items table. It then moves the reconciliation row to the approval or draft
 * stage. Installed app ids are looked up first: the advance expense app id is stamped on each
 * saved item, and the reconciliation app id is used to find the stage. A missing stage ends the
 * action with an error response after the items are already saved; otherwise the request object
 * and the default key are returned.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Expenses.Infos;
using Galmelio.Transact.Expenses.Managers.Interfaces;
using Unibase.Core.Helpers;
using Unibase.Dependency; 
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers; 
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Expenses.ActionProviders
{
    internal class ReconciliationActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => " Galmelio.Transact.Expenses.ActionProviders.ReconciliationActionProvider";
        public string FormActionName => "Reconciliation";
        public string Description => "Reconciliation Action Provider";
        public UniqueKey UniqueId => Actions.Reconciliation;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Reconciliation};
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            var srequest = SelectRequest.FromRequest(request);
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var expenseManager = DependencyConfig.Resolve<IExpenseManager>();

            IDictionary<string, object> dictObj = obj;
            List<ExpenseItem> reconciliationObj = new List<ExpenseItem>();
            // The fields are read from a nested RequestObj entry, not from the top-level object. A
            // missing key throws KeyNotFoundException, and a null value fails at its ToString
            // call.
            dynamic reqObj = dictObj["RequestObj"];
            ExpandoObject reqExpando = reqObj;
            IDictionary<string, object> req = reqExpando;
            // The value is parsed from its text, so "1" and 1 both give 1. Only 1 leads to the
            // approval stage; any other number leads to draft.
            int type = System.Convert.ToInt32(req["reconciletype"].ToString());
            long reconciliationId = System.Convert.ToInt64(req["reconciliationid"].ToString());
            string data = req["reconciliation"].ToString();
            reconciliationObj = JsonHelper.DeserializeJson<List<ExpenseItem>>(data);

            var _appManager = DependencyConfig.Resolve<IAppManager>();
            // Zero means the app was not found. These ids stay zero when a lookup returns no
            // result and are still used below as they are.
            var InstalledAppdId = (long)0;
            var ExpInstalledAppdId = (long)0;

            string appUniqueName = "Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205";
            var installedAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (installedAppInfo.Result != null)
                InstalledAppdId = installedAppInfo.Result.InstalledAppId;

            string AdvanceExpappName = "AdvanceExpenseItem_App_208f7835-104b-4a24-a11b-ce696c2d358a";
            var AdvanceExpinstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, AdvanceExpappName);
            if (AdvanceExpinstalledAppInfo.Result != null)
                ExpInstalledAppdId = AdvanceExpinstalledAppInfo.Result.InstalledAppId;


            // A null or empty list skips saving, but the stage update below still runs.
            if (reconciliationObj != null && reconciliationObj.Count > 0)
            {
                foreach (ExpenseItem reconciliation in reconciliationObj)
                {
                    var IsIdentity = false;
                    var IsNewEntity = false;

                    // Only keys already present in the request object are overwritten. After the
                    // loop they hold the ids of the last item, and they go back in the response.
                    if (dictObj.ContainsKey("expenseitemid")) dictObj["expenseitemid"] = reconciliation.ExpenseItemId;
                    if (dictObj.ContainsKey("expenseid")) dictObj["expenseid"] = reconciliation.ExpenseId;
                    // An ExpenseItemId of zero marks a new row, which is saved as an insert with
                    // an identity key. Any other id updates that existing row.
                    if (reconciliation.ExpenseItemId == 0) { IsIdentity = true; IsNewEntity = true; }

                    var options = new EntityOptions
                    {
                        IsIdentity = IsIdentity,
                        IsNewEntity = IsNewEntity,
                        TableName = "galmelioexpense_expenseitems",
                        PkColumn = "expenseitemid",
                        IsExcludeFromAudit = false,
                        Id = reconciliation.ExpenseItemId
                    };


                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("expenseid", reconciliation.ExpenseId);
                    parameters.Add("expamount", reconciliation.ExpAmount);
                    parameters.Add("statusid", 1);
                    parameters.Add("reconciliationamount", reconciliation.ReconciliationAmount);
                    parameters.Add("deviation", reconciliation.Deviation);
                    parameters.Add("reason", reconciliation.Reason);
                    parameters.Add("expensecategoryid", reconciliation.ExpenseCategoryId);
                    // Items are tagged with the advance expense app's installed id, not the
                    // reconciliation app's.
                    parameters.Add("installedappid", ExpInstalledAppdId);

                    // Items are saved one at a time in list order. The returned result is not
                    // read, so the remaining items and the stage update go ahead either way.
                    var result = await _repository.SaveAsync(request, options, parameters);
                }
            }

            // Both branches look up a stage by its status name within the reconciliation app and
            // write that stage's id to the reconciliation row.
            if (type == 1)
            {
                string stageStatusName = "Approval";
                var stage = await stageManager.GetStageByStageStatusAsync(srequest, InstalledAppdId, stageStatusName);
                if (stage.Result != null)
                {
                    var NewStageId = stage.Result.StageId;
                    // Only the row whose reconciliationid matches the requested id receives the
                    // new stage.
                    Update UpdateStage = new Update("galmelioexpense_reconciliation").Value("stageid", NewStageId).Where(Exp.Eq("reconciliationid", reconciliationId));
                    await _repository.ExecuteAsync(request, UpdateStage);
                }
                else
                {
                    // Returning here leaves the item saves made above in place.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Not Found  For Approval");
                }
            }
            else
            {
                string stageStatusName = "Draft";
                var stage = await stageManager.GetStageByStageStatusAsync(srequest, InstalledAppdId, stageStatusName);
                if (stage.Result != null)
                {
                    var NewStageId = stage.Result.StageId;
                    Update UpdateStage = new Update("galmelioexpense_reconciliation").Value("stageid", NewStageId).Where(Exp.Eq("reconciliationid", reconciliationId));
                    await _repository.ExecuteAsync(request, UpdateStage);
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Not Found  For Approval");
                }
            }

            FormActionResponse returnresponse = new FormActionResponse();
            // The response carries the request object, including any id keys overwritten in the
            // loop. PkValue is the provider's default key, not an id produced by the saves.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Create Reconcile Successfully", returnresponse);
        }
    }
}
