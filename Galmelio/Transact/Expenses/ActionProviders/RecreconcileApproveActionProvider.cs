/*
 * Sets status 3 on each expense item sent in the request's RecreconcileApprove entry, then moves
 * one reconciliation row to the stage named FinancialManagerForApproved. The entry's JSON text is
 * deserialized into ExpenseItem objects. Each item is saved back to galmelioexpense_expenseitems
 * through the inherited _repository. After that, the installed app's stage is looked up through
 * IStageManager. Items are saved before the stage lookup, so a missing stage returns an error
 * after the item rows have already been written.
 */
using System.Dynamic;

namespace Galmelio.Transact.Expenses.ActionProviders
{
    using System;
    using Galmelio.Transact.Expenses.Infos;
    using Galmelio.Transact.Expenses.Managers.Interfaces;
    using Unibase.Dependency;
    using Unibase.Core.Helpers;
    using Unibase.Platform.Apps.Infos;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;

    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Unibase.Platform.Forms.Requests;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using Unibase.Platform.Managers;

    /// <summary>
    /// Form action registered under Actions.RecreconcileApprove. ExecuteAsync does all the work and
    /// uses _repository, which comes from BaseFormActionProvider.
    /// </summary>
    internal class RecreconcileApproveActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass =>
            " Galmelio.Transact.Expenses.ActionProviders.RecreconcileApproveActionProvider";

        public string FormActionName => "RecreconcileApprove";
        public string Description => "Recreconcile Approve ActionProvider";

        public UniqueKey UniqueId => Actions.RecreconcileApprove;
        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.RecreconcileApprove };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var srequest = SelectRequest.FromRequest(request);
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            var expenseManager = DependencyConfig.Resolve<IExpenseManager>();
            // The request object is treated as a string-keyed dictionary. If the
            // RecreconcileApprove key is absent, the indexer on the next line throws instead of
            // yielding an empty list.
            var dictObj = (IDictionary<string, object>)obj;
            
            List<ExpenseItem> approvalRecreconcileObj = new List<ExpenseItem>();
            var data = dictObj["RecreconcileApprove"].ToString();
            approvalRecreconcileObj = JsonHelper.DeserializeJson<List<ExpenseItem>>(data);

            long InstalledAppdId = 0;
            long reconciliationId = 0;
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

            string appUniqueName = "Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205";
            // The reconciliation app is found by its unique name. If it is not installed,
            // InstalledAppdId stays 0, and that 0 is still passed to the stage lookup below.
            SelectResponse<InstalledApp> installedAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (installedAppInfo.Result != null)
                InstalledAppdId = installedAppInfo.Result.InstalledAppId;
            if (approvalRecreconcileObj != null && approvalRecreconcileObj.Count > 0)
            {
                foreach (ExpenseItem approvalRecreconcile in approvalRecreconcileObj)
                {
                    // This is overwritten on every pass, so after the loop it holds only the last
                    // item's ExpenseId, and the single stage update targets that reconciliation.
                    // An empty or null list leaves it at 0.
                    reconciliationId = approvalRecreconcile.ExpenseId;

                    var isNewEntity = false;
                    // Each item updates an existing row matched on expenseitemid = ExpenseItemId.
                    // The row is not excluded from audit.
                    var options = new EntityOptions
                    {
                        Id = approvalRecreconcile.ExpenseItemId,
                        IsIdentity = false,
                        IsNewEntity = isNewEntity,
                        TableName = "galmelioexpense_expenseitems",
                        PkColumn = "expenseitemid",
                        IsExcludeFromAudit = false
                    };

                    var parameters = new Dictionary<string, object>();
                    if (isNewEntity)
                    {
                        parameters.Add("__IsNewEntity", isNewEntity);
                        parameters.Add("__Id", 0);
                    }
                    // Only expenseid, expamount and StatusId are written. StatusId is always 3
                    // here, whatever status the incoming item carries.
                    parameters.Add("expenseid", approvalRecreconcile.ExpenseId);
                    parameters.Add("expamount", approvalRecreconcile.ExpAmount);
                    parameters.Add("StatusId", 3);
                    var result = await _repository.SaveAsync(request, options, parameters);

                }
            }
            string stageStatusName = "FinancialManagerForApproved";
            // The stage is resolved by its status name within the installed app. A null Result
            // means no such stage, and the else branch handles that case.
            SelectResponse<Stage> stage = await stageManager.GetStageByStageStatusAsync(srequest, InstalledAppdId, stageStatusName);
            if (stage.Result != null)
            {
                long NewStageId = stage.Result.StageId;
                // Writes the found stageid to the galmelioexpense_reconciliation row whose
                // reconciliationid equals the last item's ExpenseId.
                var UpdateStage = new Update("galmelioexpense_reconciliation").Value("stageid", NewStageId).Where(Exp.Eq("reconciliationid", reconciliationId));
                await _repository.ExecuteAsync(request, UpdateStage);
            }
            else
            {
                // This error is returned after all item saves have already run, so the items keep
                // status 3 while the reconciliation's stage is unchanged.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Not Found  For Approval");
            }

            // A successful response carries no object. It returns only the caller's DefaultPKValue
            // as PkValue.
            FormActionResponse returnresponse = new FormActionResponse(); 
            returnresponse.Obj = null;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Approve Reconcile Successfully", returnresponse);



        }
    }
}
