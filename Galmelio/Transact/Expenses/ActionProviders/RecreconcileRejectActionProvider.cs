/*
 * Saves each expense item from the request's RecreconcileReject entry with a status chosen by its
 * description, then moves one reconciliation row to the stage named Rejected. The entry's JSON is
 * deserialized into ExpenseItem objects. Each item is written to galmelioexpense_expenseitems
 * through the inherited _repository, including its check flag and description. The installed app's
 * Rejected stage is then applied to the reconciliation identified by the last item's ExpenseId.
 * Because the items are saved first, a missing stage returns an error after the item rows have
 * already changed.
 */
namespace Galmelio.Transact.Expenses.ActionProviders
{
    using System;
    using System.Collections.Generic;
    using Galmelio.Transact.Expenses.Managers.Interfaces;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using Unibase.Dependency;
    using Unibase.Core.Helpers;
    using Unibase.Platform.Apps.Infos;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Managers;

    using System.Threading.Tasks;
    using Unibase.Platform.Forms.Requests;
    using System.Dynamic;
    using Galmelio.Transact.Expenses.Infos;
   

    /// <summary>
    /// Form action registered under Actions.RecreconcileReject. ExecuteAsync relies on _repository
    /// from BaseFormActionProvider for both the item saves and the stage update.
    /// </summary>
    internal class RecreconcileRejectActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass =>
            " Galmelio.Transact.Expenses.ActionProviders.RecreconcileRejectActionProvider";

        public string FormActionName => "RecreconcileReject";
        public string Description => "Recreconcile Reject ActionProvider";

        public UniqueKey UniqueId => Actions.RecreconcileReject;
        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.RecreconcileReject };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var srequest = SelectRequest.FromRequest(request);

            var expenseManager = DependencyConfig.Resolve<IExpenseManager>();
            var dictObj = (IDictionary<string, object>)obj; 
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

            long InstalledAppdId = 0;
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            string appUniqueName = "Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205";
            // The reconciliation app is looked up by its unique name. If it is not installed,
            // InstalledAppdId stays 0, and the stage lookup is still attempted with that 0.
            SelectResponse<InstalledApp> installedAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (installedAppInfo.Result != null)
                InstalledAppdId = installedAppInfo.Result.InstalledAppId;
            string Description = "";
            int StatusId = 0;
            long reconciliationId = 0;
            List<ExpenseItem> rejectreconcileObj = new List<ExpenseItem>();
            // If the RecreconcileReject key is absent from the request dictionary, the indexer
            // throws before any item is processed.
            var data = dictObj["RecreconcileReject"].ToString();
            rejectreconcileObj = JsonHelper.DeserializeJson<List<Expenses.Infos.ExpenseItem>>(data);
            if (rejectreconcileObj != null && rejectreconcileObj.Count > 0)
            {
                foreach (ExpenseItem rejectreconcile in rejectreconcileObj)
                {
                    // This is reassigned on every pass, so only the last item's ExpenseId reaches
                    // the stage update. With an empty or null list it remains 0.
                    reconciliationId = rejectreconcile.ExpenseId;
                    Description = rejectreconcile.Description;
                    // Picks the status per item. A non-empty description gives StatusId 2, and an
                    // empty string gives 3. A null description is not equal to "", so it also
                    // gives 2. For example, items with descriptions "missing receipt" and "" are
                    // saved with 2 and 3.
                    if (Description != "")
                    {
                        StatusId = 2;
                    }
                    else
                    {
                        StatusId = 3;
                    }
                    var isNewEntity = false;
                    // Updates the existing item row matched on expenseitemid = ExpenseItemId. The
                    // change is not excluded from audit.
                    var options = new EntityOptions
                    {
                        Id = rejectreconcile.ExpenseItemId,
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
                    // Unlike the approve action, this also writes checkexpenseitem and
                    // description, so the incoming values replace what the row held.
                    parameters.Add("expenseid", rejectreconcile.ExpenseId);
                    parameters.Add("expamount", rejectreconcile.ExpAmount);
                    parameters.Add("statusid", StatusId);
                    parameters.Add("checkexpenseitem", rejectreconcile.CheckExpenseItem);
                    parameters.Add("description", rejectreconcile.Description);
                    var result = await _repository.SaveAsync(request, options, parameters);

                }
            }
            string stageStatusName = "Rejected";
            // The Rejected stage is looked up within the installed app. A null Result sends
            // control to the error branch.
            SelectResponse<Stage> stage = await stageManager.GetStageByStageStatusAsync(srequest, InstalledAppdId, stageStatusName);
            if (stage.Result != null)
            {
                long NewStageId = stage.Result.StageId;
                // Sets stageid on the galmelioexpense_reconciliation row whose reconciliationid
                // equals the last item's ExpenseId.
                var UpdateStage = new Update("galmelioexpense_reconciliation").Value("stageid", NewStageId).Where(Exp.Eq("reconciliationid", reconciliationId));
                await _repository.ExecuteAsync(request, UpdateStage);
            }
            else
            {
                // This runs after every item save, so the item statuses stay written even though
                // the reconciliation's stage is not moved.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Not Found  For Approval");
            }
            // On success no object is returned. PkValue echoes the caller's DefaultPKValue.
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = null;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Reconcile Reject Successfully", returnresponse);
            
        }
    }
}
