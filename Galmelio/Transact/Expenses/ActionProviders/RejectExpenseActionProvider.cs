/*
 * Rejects a batch of expense items posted from a form. It reads a JSON array of items from the
 * request object and saves each item's status, amount and description back to the expense-items
 * table as an existing row. After each save it asks the expense manager to move the parent
 * expense's stage, passing a zero claim amount. The response carries no object, only the default
 * primary key supplied by the caller.
 */
using Galmelio.Transact.Expenses.Infos;
using Galmelio.Transact.Expenses.Managers.Interfaces;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Expenses.ActionProviders
{
    class RejectExpenseActionProvider: BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return " Galmelio.Transact.Expenses.ActionProviders.RejectExpenseActionProvider"; } }
        public string FormActionName { get { return "RejectExpense"; } }
        public string Description { get { return "Reject Expense Action Provider"; } }
        public UniqueKey UniqueId { get { return Actions.RejectExpense; } }
        public int ActionType { get { return 1; } }
        /// <summary>
        /// A new list is built on every read, holding only the same key as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.RejectExpense }; } }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // Built once from the action request and reused for every stage-change call in the
            // loop below.
            var srequest = SelectRequest.FromRequest(request);

            IExpenseManager expenseManager = DependencyConfig.Resolve<IExpenseManager>();
            IDictionary<string, dynamic> dictObj = obj;

            DateTime expenseDate;
            DateTime approveDate;
            string approvalBy = "";
            long ExpenseId = 0;
            List<ExpenseItem> approvalExpenseItemsObj = new List<ExpenseItem>();

            // The date and approver keys are optional: when absent the variables stay unassigned
            // or empty, and none of them feeds the save below.
            if (dictObj.ContainsKey("fromdate"))
                expenseDate = Convert.ToDateTime(dictObj["fromdate"].ToString());

            if (dictObj.ContainsKey("approvaldate"))
                approveDate = Convert.ToDateTime(dictObj["approvaldate"].ToString());

            if (dictObj.ContainsKey("approvalby"))
                approvalBy = Convert.ToString(dictObj["approvalby"].ToString());

            // Unlike the keys above, RejectExpense is read without a presence check, so the
            // request object must carry it; its text is deserialized as a JSON array of
            // ExpenseItem.
            var data = dictObj["RejectExpense"].ToString();

            approvalExpenseItemsObj = JsonHelper.DeserializeJson<List<ExpenseItem>>(data);

            string Description = "";
            int StatusId = 0;
            // A null result or an empty array skips all saving and stage changes, yet the same
            // success response is still returned.
            if (approvalExpenseItemsObj != null && approvalExpenseItemsObj.Count > 0)
            {
                foreach (var approvalExpenseItems in approvalExpenseItemsObj)
                {
                    // The request object's id keys are overwritten with the current item's ids
                    // only when they already exist, so no keys are added.
                    if (dictObj.ContainsKey("expenseitemid")) dictObj["expenseitemid"] = approvalExpenseItems.ExpenseItemId;
                    if (dictObj.ContainsKey("expenseid")) dictObj["expenseid"] = approvalExpenseItems.ExpenseId;
                    ExpenseId = approvalExpenseItems.ExpenseId;

                    Description = approvalExpenseItems.Description;

                    // Status follows the description: any non-empty text gives 2 and an empty
                    // string gives 3; a null description is not equal to the empty string, so it
                    // also gives 2.
                    if(Description != "") { 
                        StatusId = 2;
                    } 
                    else
                    {
                        StatusId = 3;
                    }

                    var isNewEntity = false;

                    // Targets the existing row in galmelioexpense_expenseitems whose expenseitemid
                    // equals the item's id; the id is supplied rather than generated, and the
                    // change is not excluded from audit.
                    var options = new EntityOptions()
                    {
                        Id = approvalExpenseItems.ExpenseItemId,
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
                    parameters.Add("expenseid", approvalExpenseItems.ExpenseId);
                    parameters.Add("expamount", approvalExpenseItems.ExpAmount);
                    parameters.Add("statusid", StatusId);
                    // reason is set to an empty string whatever the item carries.
                    parameters.Add("reason", "");
                    parameters.Add("checkexpenseitem", approvalExpenseItems.CheckExpenseItem);
                    parameters.Add("description", approvalExpenseItems.Description);

                    // _repository comes from BaseFormActionProvider; its result is not inspected,
                    // so the stage change below runs after every save that returns.
                    var result = await _repository.SaveAsync(request, options, parameters);

                   
                    // Runs once per item with a claim amount of zero, so items sharing an
                    // ExpenseId trigger the stage change for that expense more than once.
                    var stagechange = await expenseManager.StageChangeByExpenseAmountAsync(srequest, ExpenseId, decimal.Zero);
                }

                
            }

            // PkValue echoes defaultPKValue from the provider object, not any saved item id.
            var returnresponse = new FormActionResponse();
            returnresponse.Obj = null;
            returnresponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Expense Rejected Successfully", returnresponse);
        }
    }
}
