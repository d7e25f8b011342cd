/*
 * Manages expense claims and their items in galmelioexpense_ tables, mostly through Select and
 * Update statements or raw parameterised SQL, with many results returned as column-to-value
 * dictionaries. An item moves through statuses: RequestApprovalAsync sets items with no status to
 * 1, ApproveExpenseItemListAsync sets items not at 2 to 3, and ConfirmExpenseItemListAsync copies
 * the expense amount into the claim amount of status 3 items. ExpenseItemAmountAsync posts claim
 * amounts as a balanced journal. Stage moves look the target stage up by status name for the
 * claim's installed app.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Expenses.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using JournalRequest = Galmelio.Transact.Accounting.Requests.Journal;
using JournalEntryRequest = Galmelio.Transact.Accounting.Requests.JournalEntry;

namespace Galmelio.Transact.Expenses.Managers
{
    /// <summary>
    /// Expense claims: their items, limits, documents, stages, reconciliation and the journal posted for approved claim amounts.
    /// </summary>
    partial class ExpenseManager
    {
        /// <summary>
        /// Unique key of the installed voucher app; its series numbers the journal and its
        /// InstalledAppId is stamped on it.
        /// </summary>
        private const string VoucherAppUniqueKey = "Galmelio_Extension_Transact_Vouchers_App_Vouchers";
        /// <summary>
        /// Unique key of the advance expense item app; items whose installedappid equals this app's
        /// installed id count as advance items.
        /// </summary>
        private const string AdvanceAppUniqueKey = "AdvanceExpenseItem_App_208f7835-104b-4a24-a11b-ce696c2d358a";

        /// <summary>
        /// Posts one journal for the approved items of a claim: each item's claim amount is debited to its
        /// category ledger and the total is credited to the employee's ledger; the journal refers to the expense id.
        /// </summary>
        public async Task<ActionResponse<ExpenseItem>> ExpenseItemAmountAsync(ActionRequest arequest, List<Requests.ExpenseItem> expenseItemObj)
        {
            var srequest = SelectRequest.FromRequest(arequest);
            // The header fields of the journal (code, expense id, employee, ledgers, branch, date)
            // come from the first item. An empty list makes First throw.
            var first = expenseItemObj.First();
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();

            // A missing voucher app, a missing series and a failed number generation all return
            // the same 417 "Series Not Found" response.
            var appInfo = await appManager.GetInstalledAppAsync(srequest, VoucherAppUniqueKey);
            if (appInfo.Result == null)
                return ActionResponse<ExpenseItem>.CreateErrorResponse("417", "Series Not Found");
            var seriesInfo = await seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(srequest, appInfo.Result.InstalledAppId, appInfo.Result.AppKeyId);
            if (seriesInfo.Result == null)
                return ActionResponse<ExpenseItem>.CreateErrorResponse("417", "Series Not Found");
            // The journal number comes from the voucher app's series for the journalno column of
            // galmeliotransact_journals, dated with the current UTC time.
            var journalNo = await seriesManager.GenerateSeriesCodeAsync(arequest, new GenerateSeries
            {
                SeriesId = seriesInfo.Result.SeriesId,
                SeriesColumnName = "journalno",
                TableName = "galmeliotransact_journals",
                TransactionDate = DateTime.UtcNow
            });
            if (journalNo.Status == ResponseStatus.Failure)
                return ActionResponse<ExpenseItem>.CreateErrorResponse("417", "Series Not Found");

            var entries = new List<JournalEntryRequest>();
            // One debit per item to its category ledger at its claim amount, then a single credit
            // of the sum to the first item's ledger with the employee as contact. Items of 100 and
            // 250 give debits of 100 and 250 and a credit of 350, so the journal balances.
            foreach (var item in expenseItemObj)
            {
                entries.Add(new JournalEntryRequest { CanInclude = true, LedgerId = item.CategoryLedgerId, Debit = item.ClaimAmount, Credit = 0, Description = item.CategoryName, RefDate = item.FromDate });
            }
            decimal total = expenseItemObj.Sum(i => i.ClaimAmount);
            entries.Add(new JournalEntryRequest { CanInclude = true, LedgerId = first.LedgerId, ContactId = first.EmployeeId, Debit = 0, Credit = total, Description = first.Code });

            var journal = new JournalRequest
            {
                JournalId = 0,
                isNew = true,
                JournalDate = DateTime.Now,
                Notes = "Expense " + first.Code,
                InstalledAppId = appInfo.Result.InstalledAppId,
                RefNo = first.Code,
                RefId = first.ExpenseId.ToString(),
                RefDate = first.FromDate,
                JournalStatusId = 2,
                FirstLedgerId = first.CategoryLedgerId,
                SecondLedgerId = first.LedgerId,
                TotalAmount = total,
                ContactId = first.EmployeeId,
                JournalNo = journalNo.Result.SeriesCode,
                SeriesId = seriesInfo.Result.SeriesId,
                IsSystemGenerated = true,
                ConversionRate = 1,
                BranchId = first.BranchId,
                ReconcileDate = DateTime.MinValue,
                BankRefDate = DateTime.MinValue,
                OperatorType = "*"
            };
            // A failed journal save returns the voucher manager's code and message unchanged.
            var saved = await voucherManager.SaveJournalAsync(arequest, journal, entries, true);
            if (saved.Status == ResponseStatus.Failure)
                return ActionResponse<ExpenseItem>.CreateErrorResponse(saved.Code, saved.Message);

            // The response carries only the first item of the claim as it stands after posting,
            // not the whole list.
            var items = await ExpenseItemsByExpenseIdAsync(SelectRequest.FromRequest(arequest), first.ExpenseId);
            return ActionResponse<ExpenseItem>.CreateSuccessResponse("Success", items.Result?.FirstOrDefault());
        }

        /// <summary>Removes a document from an expense item: its file row and the item's document reference.</summary>
        public async Task<ActionResponse<ExpenseItem>> DeleteExpenseDocumentAsync(ActionRequest request, long expenseitemid, long documentfileid, long documentid)
        {
            // The file row is deleted by its id first, whether or not the item refers to it.
            await ExecuteAsync(request, "DELETE FROM unibase_documentfiles WHERE documentfileid = @documentfileid",
                new List<Parameter> { new Parameter("@documentfileid", documentfileid) });
            // The item's reference is cleared only when it still points to documentid; a
            // mismatched documentid leaves the item as it was while the file row is already gone.
            var update = new Update("galmelioexpense_expenseitems")
                .Value("documentid", 0).Value("documentname", "")
                .Where(Exp.Eq("expenseitemid", expenseitemid) & Exp.Eq("documentid", documentid));
            await _repository.ExecuteAsync(request, update);
            var srequest = SelectRequest.FromRequest(request);
            // The item is read again so the response shows the cleared document fields.
            srequest.Filter(Exp.Eq(ExpenseItem.Property.ExpenseItemId, expenseitemid));
            var item = await GetSingleAsync<ExpenseItem>(srequest);
            return ActionResponse<ExpenseItem>.CreateSuccessResponse("Document Deleted", item.Result);
        }

        public async Task<SelectResponse<List<ExpenseItem>>> ExpenseItemsByExpenseIdAsync(SelectRequest request, long expenseId)
        {
            // The expense filter is added to the request object passed in, so a caller that reuses
            // that request afterwards carries this filter with it.
            request.Filter(Exp.Eq(ExpenseItem.Property.ExpenseId, expenseId));
            return await GetListAsync<ExpenseItem>(request);
        }

        public async Task<SelectResponse<List<ExpensesInfo>>> GetExpensesAsync(SelectRequest request)
        {
            return await GetListAsync<ExpensesInfo>(request);
        }

        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetExpenseListAsync(SelectRequest request)
        {
            // Only claims created by the current user are listed. The two subqueries sum the
            // expense and claim amounts of each claim's items, with coalesce giving 0 for a claim
            // without items; the left join keeps claims that have no stage.
            var select = new Select("galmelioexpense_expenses")
                .Columns("galmelioexpense_expenses.expenseid", "galmelioexpense_expenses.code", "galmelioexpense_expenses.expensename",
                    "galmelioexpense_expenses.fromdate", "galmelioexpense_expenses.todate", "galmelioexpense_expenses.stageid",
                    "unibase_stages.stagename", "galmelioexpense_expenses.versionguid",
                    "(SELECT coalesce(sum(i.expamount),0) FROM galmelioexpense_expenseitems i WHERE i.expenseid = galmelioexpense_expenses.expenseid) AS expamount",
                    "(SELECT coalesce(sum(i.claimamount),0) FROM galmelioexpense_expenseitems i WHERE i.expenseid = galmelioexpense_expenses.expenseid) AS claimamount")
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmelioexpense_expenses.stageid"))
                .Where(Exp.Eq("galmelioexpense_expenses.createdby", request.Identity.UserId))
                .OrderBy("galmelioexpense_expenses.expenseid", false);
            return SelectResponse<List<Dictionary<string, object>>>.CreateSuccessResponse("", Rows(await GetDataTableAsync(request, select)));
        }

        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetVehiclesAsync(SelectRequest request)
        {
            // Only vehicle types with the Active row status are listed, ordered by id, with their
            // mileage rate.
            var select = new Select("galmelioexpense_vehicletypes").Columns("vehicletypeid", "vehicletypename", "mileagerate")
                .Where(Exp.Eq("statusid", (int)RowStatus.Active)).OrderBy("vehicletypeid");
            return SelectResponse<List<Dictionary<string, object>>>.CreateSuccessResponse("", Rows(await GetDataTableAsync(request, select)));
        }

        /// <summary>Marks every pending item of the claim approved (status 3) and returns the items.</summary>
        public async Task<SelectResponse> ApproveExpenseItemListAsync(SelectRequest srequest, long expenseId)
        {
            // Every item of the claim whose status is not 2 becomes 3; items already at 2 keep
            // their status.
            var update = new Update("galmelioexpense_expenseitems").Value("statusid", 3)
                .Where(Exp.Eq("expenseid", expenseId) & Exp.NotEq("statusid", 2));
            await _repository.ExecuteAsync(srequest, update);
            // The same request is reused, so the item list gets this claim's filter added.
            var items = await ExpenseItemsByExpenseIdAsync(srequest, expenseId);
            return SelectResponse.CreateSuccessResponse("Approved", items.Result);
        }

        /// <summary>
        /// Moves the claim by what is left to claim: when the items still standing (not rejected) and the given
        /// claim amount add up to nothing, the claim goes to its app's "Rejected" stage.
        /// </summary>
        public async Task<SelectResponse> StageChangeByExpenseAmountAsync(SelectRequest srequest, long expenseId, decimal claimAmount)
        {
            // Sums the expense amounts of the claim's items whose status is not 2, with coalesce
            // giving 0 when none match.
            var select = new Select("galmelioexpense_expenseitems").Columns("coalesce(sum(expamount),0) AS amount")
                .Where(Exp.Eq("expenseid", expenseId) & Exp.NotEq("statusid", 2));
            var dt = await GetDataTableAsync(srequest, select);
            // The claim amount is added to that sum. Items totalling 500 with a claimAmount of
            // -500 give 0, and the claim moves; any non-zero result is returned as data and
            // nothing changes.
            decimal remaining = Convert.ToDecimal(dt.Rows[0]["amount"]) + claimAmount;
            if (remaining != 0)
                return SelectResponse.CreateSuccessResponse("Stage Not Changed", remaining);
            // The claim's installed app decides which "Rejected" stage applies.
            var expense = await GetDataTableAsync(srequest, new Select("galmelioexpense_expenses").Columns("installedappid").Where(Exp.Eq("expenseid", expenseId)));
            if (expense.Rows.Count == 0)
                return SelectResponse.CreateErrorResponse("404", "Expense Not Found");
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var stage = await stageManager.GetStageByStageStatusAsync(srequest, Convert.ToInt64(expense.Rows[0]["installedappid"]), "Rejected");
            if (stage.Result == null)
                return SelectResponse.CreateErrorResponse("404", "Stage Not Found");
            await _repository.ExecuteAsync(srequest, new Update("galmelioexpense_expenses").Value("stageid", stage.Result.StageId).Where(Exp.Eq("expenseid", expenseId)));
            return SelectResponse.CreateSuccessResponse("Stage Changed", stage.Result.StageId);
        }

        /// <summary>The employee's limit for the category, from the designation limit of the employee's designation.</summary>
        public async Task<SelectResponse> CheckExpenseAmountAsync(SelectRequest srequest, long expenseCategoryId, decimal expAmount, long employeeId)
        {
            // The limit row is found by joining the category's designation limits to the
            // employee's designation; only the first matching row is read.
            var select = new Select("galmelioexpense_designationexplimit d").Columns("d.explimit", "d.prooflimit")
                .InnerJoin("galmeliocrm_employees", Exp.EqColumns("galmeliocrm_employees.designationid", "d.designationid"))
                .Where(Exp.Eq("galmeliocrm_employees.employeeid", employeeId) & Exp.Eq("d.expensecategoryid", expenseCategoryId));
            var dt = await GetDataTableAsync(srequest, select);
            // A category with no limit row for the designation accepts any amount.
            if (dt.Rows.Count == 0)
                return SelectResponse.CreateSuccessResponse("No Limit", true);
            decimal limit = Convert.ToDecimal(dt.Rows[0]["explimit"]);
            // The check is strict: with a limit of 1000, an amount of 1000 passes and 1000.01
            // fails, and the limit is named in the message.
            if (expAmount > limit)
                return SelectResponse.CreateErrorResponse("1", "Amount exceeds the limit " + limit);
            return SelectResponse.CreateSuccessResponse("Within Limit", true);
        }

        /// <summary>
        /// The claim's items above the proof limit of the user's designation that carry no document; each gets
        /// its reason written on the item.
        /// </summary>
        public async Task<SelectResponse<List<ExpenseItem>>> CheckDocumentByDesignationAsync(SelectRequest srequest, long expenseId, long userId)
        {
            var designation = await GetDataTableAsync(srequest, new Select("galmeliocrm_employees").Columns("designationid").Where(Exp.Eq("employeeid", userId)));
            // The user id is looked up as an employee id; a missing employee or a null designation
            // gives 0, and only limit rows with designation 0 then match.
            long designationId = designation.Rows.Count == 0 || designation.Rows[0][0] == DBNull.Value ? 0 : Convert.ToInt64(designation.Rows[0][0]);
            var select = new Select("galmelioexpense_expenseitems i")
                .Columns("i.expenseitemid", "i.expamount", "d.prooflimit", "coalesce(i.documentid,0) AS documentid", "coalesce(i.files,'') AS files")
                .InnerJoin("galmelioexpense_designationexplimit d", Exp.EqColumns("d.expensecategoryid", "i.expensecategoryid"))
                .Where(Exp.Eq("i.expenseid", expenseId) & Exp.Eq("d.designationid", designationId));
            var dt = await GetDataTableAsync(srequest, select);
            var missing = new List<ExpenseItem>();
            foreach (DataRow dr in dt.Rows)
            {
                decimal proofLimit = Convert.ToDecimal(dr["prooflimit"]);
                // An item is flagged only when its amount is above the proof limit, its document
                // id is 0 or null and its files text is empty. With a proof limit of 500, a 750
                // item with neither gets "Document required above 500".
                if (Convert.ToDecimal(dr["expamount"]) > proofLimit && Convert.ToInt64(dr["documentid"]) == 0 && string.IsNullOrEmpty(Convert.ToString(dr["files"])))
                {
                    long itemId = Convert.ToInt64(dr["expenseitemid"]);
                    string message = "Document required above " + proofLimit;
                    // Each flagged item gets its reason written by its own update.
                    await _repository.ExecuteAsync(srequest, new Update("galmelioexpense_expenseitems").Value("reason", message).Where(Exp.Eq("expenseitemid", itemId)));
                    // Returned items carry only the id, claim id, amount and message, not the full
                    // item.
                    missing.Add(new ExpenseItem { ExpenseItemId = itemId, ExpenseId = expenseId, ExpAmount = Convert.ToDecimal(dr["expamount"]), ErrorMessage = message });
                }
            }
            return SelectResponse<List<ExpenseItem>>.CreateSuccessResponse("", missing);
        }

        /// <summary>Moves the claim to its app's "Approved" stage once no item of it is still pending (status 1).</summary>
        public async Task<ActionResponse> FinancialManagerForApprovedAsync(ActionRequest request, long ExpenseId)
        {
            var srequest = SelectRequest.FromRequest(request);
            // Any item still at status 1 blocks the move to "Approved".
            var pending = await GetDataTableAsync(srequest, new Select("galmelioexpense_expenseitems").SelectCount().Where(Exp.Eq("expenseid", ExpenseId) & Exp.Eq("statusid", 1)));
            if (Convert.ToInt64(pending.Rows[0][0]) > 0)
                return ActionResponse.CreateErrorResponse("1", "Items are pending for approval");
            var expense = await GetDataTableAsync(srequest, new Select("galmelioexpense_expenses").Columns("installedappid").Where(Exp.Eq("expenseid", ExpenseId)));
            if (expense.Rows.Count == 0)
                return ActionResponse.CreateErrorResponse("404", "Expense Not Found");
            var stage = await DependencyConfig.Resolve<IStageManager>().GetStageByStageStatusAsync(srequest, Convert.ToInt64(expense.Rows[0]["installedappid"]), "Approved");
            if (stage.Result == null)
                return ActionResponse.CreateErrorResponse("404", "Stage Not Found");
            // The stage is set without a version check, unlike RequestApprovalAsync.
            await _repository.ExecuteAsync(request, new Update("galmelioexpense_expenses").Value("stageid", stage.Result.StageId).Where(Exp.Eq("expenseid", ExpenseId)));
            return ActionResponse.CreateSuccessResponse("Approved", stage.Result.StageId);
        }

        /// <summary>Sets each approved item's claim amount to its expense amount.</summary>
        public async Task<SelectResponse> ConfirmExpenseItemListAsync(SelectRequest srequest, long expenseId)
        {
            // Only status 3 items are touched, so this takes effect after
            // ApproveExpenseItemListAsync; the claim amounts it sets are what
            // ExpenseItemAmountAsync posts.
            await ExecuteAsync(srequest, "UPDATE galmelioexpense_expenseitems SET claimamount = expamount WHERE expenseid = @expenseid AND statusid = 3",
                new List<Parameter> { new Parameter("@expenseid", expenseId) });
            var items = await ExpenseItemsByExpenseIdAsync(srequest, expenseId);
            return SelectResponse.CreateSuccessResponse("Confirmed", items.Result);
        }

        /// <summary>The advance items of a claim: its items saved through the advance expense item app.</summary>
        public async Task<SelectResponse> AdvanceItemDetailsAsync(SelectRequest srequest, long expenseId)
        {
            // Items are tied to their category by an inner join, so an item whose category row is
            // gone is not listed.
            var select = new Select("galmelioexpense_expenseitems")
                .Columns("galmelioexpense_expenseitems.expenseitemid", "galmelioexpense_expenseitems.expamount", "galmelioexpense_expenseitems.claimamount",
                    "galmelioexpense_expenseitems.reconciliationamount", "galmelioexpense_expenseitems.fromdate", "galmelioexpense_expensecategories.categoryname")
                .InnerJoin("galmelioexpense_expensecategories", Exp.EqColumns("galmelioexpense_expenseitems.expensecategoryid", "galmelioexpense_expensecategories.expensecategoryid"))
                .Where(Exp.Eq("galmelioexpense_expenseitems.expenseid", expenseId) & Exp.Eq("galmelioexpense_expenseitems.installedappid", await AdvanceAppIdAsync(srequest)));
            return SelectResponse.CreateSuccessResponse("", Rows(await GetDataTableAsync(srequest, select)));
        }

        /// <summary>The categories of the items saved through the advance expense item app.</summary>
        public async Task<SelectResponse> GetAdvanceCategoryAsync(SelectRequest srequest)
        {
            // Categories are picked by a subquery over the advance items' category ids, so each
            // appears once however many items use it.
            var select = new Select("galmelioexpense_expensecategories").Columns("expensecategoryid", "categoryname")
                .Where(Exp.InQuery("expensecategoryid", new Select("galmelioexpense_expenseitems").Columns("expensecategoryid").Where(Exp.Eq("installedappid", await AdvanceAppIdAsync(srequest)))));
            return SelectResponse.CreateSuccessResponse("", Rows(await GetDataTableAsync(srequest, select)));
        }

        private static async Task<long> AdvanceAppIdAsync(SelectRequest srequest)
        {
            // When the advance app is not installed the id is 0, and the queries above then match
            // items whose installedappid is 0.
            var app = await DependencyConfig.Resolve<IAppManager>().GetInstalledAppAsync(srequest, AdvanceAppUniqueKey);
            return app.Result == null ? 0 : app.Result.InstalledAppId;
        }

        /// <summary>The lines of business the employee's claims name.</summary>
        public async Task<SelectResponse> getlobAsync(SelectRequest srequest, long employeeId)
        {
            // The lob column of the claims created by the employee supplies the ids of the lines
            // of business listed.
            var select = new Select("galmeliocmn_lobs").Columns("galmeliocmn_lobs.lobid", "galmeliocmn_lobs.lobname")
                .Where(Exp.InQuery("galmeliocmn_lobs.lobid", new Select("galmelioexpense_expenses").Columns("lob").Where(Exp.Eq("createdby", employeeId))));
            return SelectResponse.CreateSuccessResponse("", Rows(await GetDataTableAsync(srequest, select)));
        }

        /// <summary>Moves the claim to the given stage and marks its pending items for approval.</summary>
        public async Task<ActionResponse> RequestApprovalAsync(ActionRequest request, long ExpenseId, long InstalledAppId, string VersionGuid, long StageId)
        {
            var srequest = SelectRequest.FromRequest(request);
            // A claim with no items is refused before anything is written.
            var items = await GetDataTableAsync(srequest, new Select("galmelioexpense_expenseitems").SelectCount().Where(Exp.Eq("expenseid", ExpenseId)));
            if (Convert.ToInt64(items.Rows[0][0]) == 0)
                return ActionResponse.CreateErrorResponse("Error", "Please Add atleast one Item");
            // The stage update also matches the installed app and the version guid, so a stale
            // guid updates no claim. The item update below still runs and success is still
            // returned.
            await _repository.ExecuteAsync(request, new Update("galmelioexpense_expenses").Value("stageid", StageId)
                .Where(Exp.Eq("expenseid", ExpenseId) & Exp.Eq("installedappid", InstalledAppId) & Exp.Eq("versionguid", VersionGuid)));
            // Only items with no status are set to 1; items already approved (3) or at 2 keep
            // their status.
            await _repository.ExecuteAsync(request, new Update("galmelioexpense_expenseitems").Value("statusid", 1)
                .Where(Exp.Eq("expenseid", ExpenseId) & Exp.Null("statusid")));
            return ActionResponse.CreateSuccessResponse("Request Sent For Approval", StageId);
        }

        public async Task<ActionResponse> getEmployeeDetailsAsync(ActionRequest request, long EmployeeId)
        {
            var contactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
            // The employee comes from the contact manager, and a null result returns 404.
            var employee = await contactManager.GetEmployeeAsync(SelectRequest.FromRequest(request), EmployeeId);
            if (employee.Result == null)
                return ActionResponse.CreateErrorResponse("404", "Employee Not Found");
            return ActionResponse.CreateSuccessResponse("", employee.Result);
        }

        public async Task<SelectResponse> ReconciliationDetailsAsync(SelectRequest srequest, long expenseId)
        {
            // Every column of every reconciliation row of the claim is returned.
            var select = new Select("galmelioexpense_reconciliation r").AllColumns().Where(Exp.Eq("r.expenseid", expenseId));
            return SelectResponse.CreateSuccessResponse("", Rows(await GetDataTableAsync(srequest, select)));
        }

        /// <summary>Expense categories whose name holds the term; ExpenseCategoryId, when given, narrows to those ids.</summary>
        public async Task<SelectResponse<List<Option>>> GetCategoryAutoCompleteAsync(SelectRequest srequest, string ExpenseCategoryId, long userId, string term, string authToken)
        {
            var select = new Select("galmelioexpense_expensecategories").Columns("expensecategoryid", "categoryname");
            // The term is wrapped in % on both sides, so it matches anywhere in the category name.
            if (!string.IsNullOrEmpty(term))
                select.Where(Exp.Like("categoryname", "%" + term + "%"));
            if (!string.IsNullOrEmpty(ExpenseCategoryId))
                select.Where(Exp.In("expensecategoryid", ExpenseCategoryId.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToArray()));
            var dt = await GetDataTableAsync(srequest, select);
            var options = new List<Option>();
            foreach (DataRow dr in dt.Rows)
                options.Add(new Option(dr[1].ToString(), dr[1].ToString(), dr[0].ToString()));
            return SelectResponse<List<Option>>.CreateSuccessResponse("", options);
        }

        /// <summary>The payment modes allowed for the journal type.</summary>
        public async Task<SelectResponse> getPaymentTypeAsync(SelectRequest srequest, long JournaltypeId, long userId)
        {
            // Returns the row of that journal type, including its payment mode id.
            var select = new Select("galmeliotransact_journaltypes").Columns("journaltypeid", "journaltypename", "paymentmodeid")
                .Where(Exp.Eq("journaltypeid", JournaltypeId));
            return SelectResponse.CreateSuccessResponse("", Rows(await GetDataTableAsync(srequest, select)));
        }

        public async Task<SelectResponse> GetDocumentDetailsAsync(SelectRequest srequest, long ExpenseItemId)
        {
            // Returns the document id, type, name and files text of that item.
            var select = new Select("galmelioexpense_expenseitems").Columns("expenseitemid", "documentid", "documenttypeid", "documentname", "files")
                .Where(Exp.Eq("expenseitemid", ExpenseItemId));
            return SelectResponse.CreateSuccessResponse("", Rows(await GetDataTableAsync(srequest, select)));
        }

        /// <summary>The tiers, the designations and the limits set for the category.</summary>
        public async Task<SelectResponse<Tires>> getTiresAsync(SelectRequest srequest, long ExpenseCategoryId)
        {
            // The three lists start empty, so a missing tier, designation or limit gives an empty
            // list rather than null.
            var tires = new Tires { TiresList = new List<TiresList>(), Designationslist = new List<Designations>(), DesignationExpLimit = new List<DesignationExpLimit>() };
            foreach (DataRow dr in (await GetDataTableAsync(srequest, new Select("galmelioexpense_tires").Columns("tireid", "tirename").OrderBy("tireid"))).Rows)
                tires.TiresList.Add(new TiresList { TireId = Convert.ToInt64(dr["tireid"]), TireName = Convert.ToString(dr["tirename"]) });
            foreach (DataRow dr in (await GetDataTableAsync(srequest, new Select("galmeliocrm_designations").Columns("designationid", "designationname").OrderBy("designationid"))).Rows)
                tires.Designationslist.Add(new Designations { DesignationId = Convert.ToInt64(dr["designationid"]), DesignationName = Convert.ToString(dr["designationname"]) });
            // The category filter is added to the request passed in before the limits are read.
            srequest.Filter(Exp.Eq(ExpDesignationLimit.Property.ExpenseCategoryId, ExpenseCategoryId));
            foreach (var limit in (await GetListAsync<ExpDesignationLimit>(srequest)).Result)
                tires.DesignationExpLimit.Add(new DesignationExpLimit { DesignationId = limit.DesignationId, TireId = limit.TireId, ExpLimit = limit.ExpLimit, ProofLimit = limit.ProofLimit });
            return SelectResponse<Tires>.CreateSuccessResponse("", tires);
        }

        public async Task<SelectResponse<ExpDesignationLimit>> GetDesignationExpLimit(SelectRequest sRequest, long TireId, long DesignationId, long ExpenseCategoryId)
        {
            // All three ids must match, so at most the limit for one tier, designation and
            // category pairing is sought.
            sRequest.Filter(Exp.Eq(ExpDesignationLimit.Property.TireId, TireId) & Exp.Eq(ExpDesignationLimit.Property.DesignationId, DesignationId)
                & Exp.Eq(ExpDesignationLimit.Property.ExpenseCategoryId, ExpenseCategoryId));
            return await GetSingleAsync<ExpDesignationLimit>(sRequest);
        }

        /// <summary>Whether the claim can be reconciled: it has items with a claim amount and no open reconciliation.</summary>
        public async Task<SelectResponse> ReconcilileButtonDetailsAsync(SelectRequest srequest, long ExpenseId)
        {
            var claimed = await GetDataTableAsync(srequest, new Select("galmelioexpense_expenseitems").SelectCount().Where(Exp.Eq("expenseid", ExpenseId) & Exp.Gt("claimamount", 0)));
            var open = await GetDataTableAsync(srequest, new Select("galmelioexpense_reconciliation").SelectCount().Where(Exp.Eq("expenseid", ExpenseId)));
            // The button shows only when at least one item has a claim amount above 0 and the
            // claim has no reconciliation row at all.
            bool show = Convert.ToInt64(claimed.Rows[0][0]) > 0 && Convert.ToInt64(open.Rows[0][0]) == 0;
            return SelectResponse.CreateSuccessResponse("", show);
        }

        /// <summary>An item of the claim with what is left to reconcile (claim amount less the reconciled amount).</summary>
        public async Task<SelectResponse> ReconciliationAddDetailsAsync(SelectRequest srequest, long expenseitemId, long expenseId)
        {
            // The balance is the claim amount less the reconciled amount, with nulls taken as 0: a
            // claim of 800 with 300 reconciled leaves 500.
            var select = new Select("galmelioexpense_expenseitems")
                .Columns("expenseitemid", "expenseid", "expensecategoryid", "expamount", "claimamount", "coalesce(reconciliationamount,0) AS reconciliationamount",
                    "coalesce(claimamount,0) - coalesce(reconciliationamount,0) AS balanceamount", "deviation", "reason")
                .Where(Exp.Eq("expenseitemid", expenseitemId) & Exp.Eq("expenseid", expenseId));
            return SelectResponse.CreateSuccessResponse("", Rows(await GetDataTableAsync(srequest, select)));
        }

        private static List<Dictionary<string, object>> Rows(DataTable dt)
        {
            var rows = new List<Dictionary<string, object>>();
            // Each row becomes a dictionary keyed by column name, with database nulls turned into
            // null.
            foreach (DataRow dr in dt.Rows)
                rows.Add(dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => dr[c] == DBNull.Value ? null : dr[c]));
            return rows;
        }
    }
}
