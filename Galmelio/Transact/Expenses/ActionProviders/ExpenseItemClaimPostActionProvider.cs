/*
 * Runs after an expense claim form is saved. It reads the expense and item document parameters,
 * then loads every item of the expense. For each item it finds the ledger settings of the item's
 * category, resolves a "Sundry Debtors" ledger named after the calling user's contact, and sets
 * the expense to its Draft stage when a setting's branch equals the user's default branch. Once
 * all items pass, it stamps the expense with the earliest and latest item dates and writes the
 * days and limit values onto all its items. A missing setting, branch match or Draft stage ends
 * the call with an error response.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Expenses.Infos;
using Galmelio.Transact.Expenses.Managers.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Expenses.ActionProviders
{
    /// <summary>
    /// Form action provider tied to the "ExpenseItemClaim" form action; the work is done in
    /// ExecuteAsync.
    /// </summary>
    public class ExpenseItemClaimPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.ActionProviders.Expenses.ExpenseItemClaimPostActionProvider";
        public string FormActionName => "ExpenseItemClaim";
        public string Description => "ExpenseItemClaim PostActionProvider";
        public int ActionType => 2;
        public UniqueKey UniqueId => Actions.ExpenseItemClaimPostActionProvider;

        /// <summary>
        /// Builds a new one-element list on each read, holding this provider's own key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey> { Actions.ExpenseItemClaimPostActionProvider }; }
        }

        /// <summary>
        /// Works in two phases: a per-item check loop that may return an error early, then bulk
        /// updates to the expense and its items that run only if every item passed.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            ExpenseItem userdata = new ExpenseItem();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = obj;
            IExpenseManager expenseManager = DependencyConfig.Resolve<IExpenseManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();
            IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            // Becomes 0 when the identity carries no settings; otherwise it is parsed from the
            // "branchid" setting.
            long branchid = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);
            // The request object must carry "DocParameters" and "RequestObj" entries; reading an
            // absent key through the ExpandoObject dictionary throws KeyNotFoundException.
            List<DocParameter> docParameters = dictObj["DocParameters"];
            ConnectionInfo connection = GetConnectionAsync(request);
            ExpandoObject obj1 = dictObj["RequestObj"];
            IDictionary<string, dynamic> req = obj1;
            // The parameters must hold an expenses entry, because Find returns null when none
            // matches and the next line would then throw.
            var expenseInfo = docParameters.Find(x => x.DocType == "galmelioexpense_expenses");
            long expenseId = Convert.ToInt64(expenseInfo.Parameters["expenseid"]);
            long expTypeId = Convert.ToInt64(expenseInfo.Parameters["expensetypeid"]);
            // The items entry is optional: when it is absent, category id, limit and days stay 0,
            // and those zeros are later written onto every item.
            var expenseItemInfo = docParameters.Find(x => x.DocType == "galmelioexpense_expenseitems");
            long ExpenseCategoryId = 0;
            if (expenseItemInfo != null)
            {
                ExpenseCategoryId = Convert.ToInt64(expenseItemInfo.Parameters["expensecategoryid"]);
            }
            string categoryName = "";
            long expenselimit = expenseItemInfo == null ? 0 : Convert.ToInt64(expenseItemInfo.Parameters["expenselimit"]);
            long nodays = expenseItemInfo == null ? 0 : Convert.ToInt64(expenseItemInfo.Parameters["nodays"]);
            long installedAppId = Convert.ToInt64(expenseInfo.Parameters["installedappid"]);
            string versionGuid = Convert.ToString(expenseInfo.Parameters["versionguid"]);
            string code = "";
            string errormsg = "";
            long amount = 0;
            // Returns one row per item of the expense, with its amount, date, category name and
            // the parent expense code; the inner joins drop items whose category or expense row is
            // missing.
            Select sql = new Select("galmelioexpense_expenseitems")
                                .Columns("galmelioexpense_expenseitems.expamount", "galmelioexpense_expenseitems.expenseid", "galmelioexpense_expenseitems.fromdate as expensedate", "galmelioexpense_expenses.code", "galmelioexpense_expenseitems.expensecategoryid", "galmelioexpense_expensecategories.categoryname")
                                .InnerJoin("galmelioexpense_expensecategories", Exp.EqColumns("galmelioexpense_expenseitems.expensecategoryid", "galmelioexpense_expensecategories.expensecategoryid"))
                                .InnerJoin("galmelioexpense_expenses", Exp.EqColumns("galmelioexpense_expenses.expenseid", "galmelioexpense_expenseitems.expenseid"))
                                .Where("galmelioexpense_expenseitems.expenseid", expenseId);
            List<Parameter> categoryparam = new List<Parameter>();
            categoryparam.Add(new Parameter("@galmelioexpense_expenseitems.expenseid", expenseId));
            DataTable categorydt = await GetDataTableAsync(srequest, sql, categoryparam);
            // categoryName, amount and code are overwritten on each pass, so after the loop they
            // hold the last item's values.
            for (int i = 0; i < categorydt.Rows.Count; i++)
            {
                categoryName = Convert.ToString(categorydt.Rows[i]["categoryname"]);
                amount = Convert.ToInt64(categorydt.Rows[i]["expamount"]);
                DateTime expenseDate = Convert.ToDateTime(categorydt.Rows[i]["expensedate"]);
                code = Convert.ToString(categorydt.Rows[i]["code"]);
                // Settings are matched by category name, not id, and the inner join gives no rows
                // for a category without any ledger setting, which leads to the error below.
                Select select = new Select("galmelioexpense_expensecategories")
                                .Columns("galmelioexpense_expensecategories.expensecategoryid,galmelioexpense_expensecategories.categoryname,coalesce(galmelioexpense_expledgersettings.expledgersettingid,0) as expledgersettingid,galmelioexpense_expledgersettings.ledgerid as settingledgerid,galmelioexpense_expledgersettings.branchid")
                                .InnerJoin("galmelioexpense_expledgersettings", Exp.EqColumns("galmelioexpense_expensecategories.expensecategoryid", "galmelioexpense_expledgersettings.expensecategoryid"))
                                .Where("galmelioexpense_expensecategories.categoryname", categoryName);
                List<Parameter> japaram = new List<Parameter>();
                japaram.Add(new Parameter("@galmelioexpense_expensecategories.categoryname", categoryName));
                DataTable dt = await GetDataTableAsync(srequest, select, japaram);
                if (dt.Rows.Count != 0)
                {
                    // userId and branch are shared across all setting rows of one item; branch
                    // records whether any row matched the user's default branch.
                    long userId = 0;
                    bool branch = false;
                    // The contact and ledger lookups below repeat for every setting row, always
                    // with the same calling user.
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        long settingBranchId = Convert.ToInt64(dt.Rows[j]["branchid"]);
                        long settingLedgerId = Convert.ToInt64(dt.Rows[j]["settingledgerid"]);
                        long ledgerId = 0;
                        string ledgerGroupName = "";
                        string shortCode = "";
                        long ledgerGroupId = 0;
                        userId = srequest.Identity.UserId;
                        // The contact found for the user supplies both the ledger name and the
                        // default branch, so its Result is expected to be non-null.
                        SelectResponse<Galmelio.CRM.Contacts.Infos.Contact> userInfo = await contactManager.GetContactByUseridAsync(srequest, userId);
                        string ledgerName = userInfo.Result.ContactName;
                        // Asks the ledger manager for a ledger with the contact's name under the
                        // "Sundry Debtors" group; its group and code fill the locals only when a
                        // ledger comes back.
                        SelectResponse<Galmelio.Transact.Accounting.Infos.Ledger> ledgerInfo = await ledgerManager.GetorCreateLedgerAsync(srequest, ledgerName, "Sundry Debtors", "EB", userId);
                        long defaultBranchId = userInfo.Result.DefaultBranchId;
                        if (ledgerInfo.Result != null)
                        {
                            ledgerGroupName = ledgerInfo.Result.LedgerGroupName;
                            shortCode = ledgerInfo.Result.ShortCode;
                            ledgerGroupId = ledgerInfo.Result.LedgerGroupId;
                            ledgerId = ledgerInfo.Result.LedgerId;
                        }
                        // Example: setting rows for branches 3 and 5 with a default branch of 5
                        // update the stage only on the second row. Several matching rows repeat
                        // the same update.
                        if (settingBranchId == defaultBranchId)
                        {
                            string stageStatusName = "Draft";
                            // The Draft stage is looked up within the installed app taken from the
                            // expense parameters.
                            SelectResponse<Stage> stage = await stageManager.GetStageByStageStatusAsync(srequest, installedAppId, stageStatusName);
                            if (stage.Result != null)
                            {
                                long NewStageId = stage.Result.StageId;
                                // Moves the whole expense, not just this item, to the Draft stage.
                                Update UpdateStage = new Update("galmelioexpense_expenses")
                                                        .Value("stageid", NewStageId)
                                                        .Where(Exp.Eq("expenseid", expenseId));
                                var UpdateResponce = await _repository.ExecuteAsync(request, UpdateStage);
                                branch = true;
                            }
                            else
                            {
                                // Ends the whole call at the first matching row whose app has no
                                // Draft stage.
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Not Found  For Approval");
                            }
                        }
                    }
                    // No setting row of this category matched the user's default branch, so the
                    // category name is reported.
                    if (branch == false)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Related branch does not exists  for " + categoryName);
                    }
                    SelectResponse<List<ExpenseItem>> result = await expenseManager.CheckDocumentByDesignationAsync(srequest, expenseId, userId);
                }
                else
                {
                    // The category has no ledger settings at all.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure the Ledger settings for " + categoryName);
                }
            }
            // Without GROUP BY, the MIN/MAX query always yields exactly one row, so Rows[0]
            // exists; with no items both values are DBNull, and that is what gets written.
            Select datesql = new Select("galmelioexpense_expenseitems")
                                .Columns("MAX(fromdate) AS max_date, MIN(fromdate) AS min_date")
                                .Where("galmelioexpense_expenseitems.expenseid", expenseId);
            List<Parameter> dateparm = new List<Parameter>();
            dateparm.Add(new Parameter("@galmelioexpense_expenseitems.expenseid", expenseId));
            DataTable datedt = await GetDataTableAsync(srequest, datesql, dateparm);
            var todate = datedt.Rows[0]["max_date"];
            var fromdate = datedt.Rows[0]["min_date"];
            // Example: items dated the 3rd, 1st and 7th give the expense a fromdate of the 1st and
            // a todate of the 7th.
            Dictionary<string, object> updateDate = new Dictionary<string, object>();
            updateDate.Add("fromdate", fromdate);
            updateDate.Add("todate", todate);
            var updateQry = new Update("galmelioexpense_expenses").Values(updateDate).Where(Exp.Eq("expenseid", expenseId));
            var ds = await _repository.ExecuteAsync(request, updateQry);
            // Every item of the expense gets the same days and limit from the item parameters, and
            // its reason is set to an empty string.
            Dictionary<string, object> updateexp = new Dictionary<string, object>();
            updateexp.Add("nodays", nodays);
            updateexp.Add("expenselimit", expenselimit);
            updateexp.Add("reason", "");
            var updateexpQry = new Update("galmelioexpense_expenseitems").Values(updateexp).Where(Exp.Eq("expenseid", expenseId));
            var exds = await _repository.ExecuteAsync(request, updateexpQry);
            FormActionResponse returnresponse = new FormActionResponse();
            // Sends the incoming request dictionary back unchanged as the response object,
            // together with the provider's default primary key value.
            returnresponse.Obj = (dictObj) as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            // errormsg is never assigned after its declaration, so the message is always
            // "success".
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success" + errormsg, returnresponse);
        }
    }
}
