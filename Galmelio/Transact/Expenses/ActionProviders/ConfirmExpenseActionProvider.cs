/*
 * Confirms an expense or reconciliation by posting a two-entry journal and then moving the records
 * to a "Reimbursed" stage. ExecuteAsync reads ids and payment fields from the request object and
 * totals the expense items. It then finds or creates a ledger for the employee who created the
 * expense and draws a journal number from the configured expense series. Next it saves the journal
 * through the voucher manager and sets the system lock on the matching voucher row. Stage updates
 * for the expense and the reconciliation run only when their keys are present in the request, and
 * several steps end the action early with an error response.
 */
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Expenses.Entities;
using Galmelio.Transact.Expenses.Infos;
using Galmelio.Transact.Expenses.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.Transact.Expenses.ActionProviders
{

    /// <summary>
    /// Form action provider for the ConfirmExpense action; its properties describe it to the form
    /// action framework, and ExecuteAsync does all the work.
    /// </summary>
    public class ConfirmExpenseActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => " Galmelio.Transact.Expenses.ActionProviders.ConfirmExpenseActionProvider";
        public string FormActionName => "ConfirmExpense";
        public string Description => "Confirm Expense Action Provider";
        public UniqueKey UniqueId => Actions.ConfirmExpense;
        public int ActionType => 1;
        /// <summary>
        /// Each read returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        /// <summary>
        /// Returns a success response whose PkValue is the provider object's DefaultPKValue and
        /// whose Obj is null; failures come back as error responses with code "417" or "1".
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject objClient = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long providerObjectPK = providerObject.DefaultPKValue;

            // The same ExpandoObject viewed as a dictionary, so fields can be tested and read by
            // key; keys match exactly as written, in lowercase.
            IDictionary<string, object> dictRequest = objClient;

            var sRequest = SelectRequest.FromRequest(request);

            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            string code = "";
            long ExpenseId = 0;
            long ReconciliationId = 0;
            long JournalId = 0;
            // When a key is missing, its id stays 0; when present, the value goes through ToString
            // and Convert.ToInt64, so a non-numeric value throws.
            if (dictRequest.ContainsKey("expenseid"))
            {
                ExpenseId = Convert.ToInt64(dictRequest["expenseid"].ToString());
            }

            if (dictRequest.ContainsKey("reconciliationid"))
            {
                ReconciliationId = Convert.ToInt64(dictRequest["reconciliationid"].ToString());
            }

            var Journalinfo = await voucherManager.GetJournalAsync(sRequest, JournalId);

            var seriessettingInfo = new Select().AllColumns().From("galmelioexpense_expensesettingseries");

            var seriesDt = await GetDataTableAsync(sRequest, seriessettingInfo);
            long JournalSeriesId = 0;
            // If several setting rows exist, the loop overwrites the value and the last row's
            // settingseriesid is used; with no rows the action returns 417 "Series Not Found"
            // before anything is written.
            if (seriesDt.Rows.Count > 0)
            {
                foreach (DataRow sdt in seriesDt.Rows)
                {
                    JournalSeriesId = Convert.ToInt64(sdt["settingseriesid"]);
                }
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Series Not Found");
            }

            long InstalledRecAppdId = 0;
            // The reconciliation app is looked up by this unique name; if it isn't installed,
            // InstalledRecAppdId stays 0, and that 0 is used for the later reconciliation stage
            // lookup.
            string apprecUniqueName = "Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205";
            var installedAppInfo = await _appManager.GetInstalledAppAsync(sRequest, apprecUniqueName);

            if (installedAppInfo.Result != null)
                InstalledRecAppdId = installedAppInfo.Result.InstalledAppId;

            long vInstalledAppdId = 0;
            long voucherstageid = 0;
            int JournalTypeId = 0;
            long contactId = 0;
            long SecondLedgerId = 0;
            // The journal header gets this current local time, not the expense's fromdate read
            // further down.
            DateTime journalDate = DateTime.Now;
            // Sums expamount over the items of this one expense, grouped by the parent expense's
            // installedappid, which gives one group; for example, items of 100 and 150 yield
            // expamount 250.
            var select1 = new Select("galmelioexpense_expenseitems").Columns("sum(galmelioexpense_expenseitems.expamount) as expamount,galmelioexpense_expenses.installedappid")
                     .InnerJoin("galmelioexpense_expenses", Exp.EqColumns("galmelioexpense_expenseitems.expenseid", "galmelioexpense_expenses.expenseid"))
                     .Where("galmelioexpense_expenseitems.expenseid", ExpenseId)
                     .GroupBy("galmelioexpense_expenses.installedappid");

            List<Parameter> amountdata = new List<Parameter>();
            amountdata.Add(new Parameter("galmelioexpense_expenseitems.expenseid", ExpenseId));
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var dt1 = await _dbContext.GetTableAsync(GetConnectionAsync(sRequest), select1.ToString(), InstructionType.Sql, amountdata);

            // Reads the first row directly; the sign of TotalAmount decides which ledger is
            // debited and which is credited.
            decimal TotalAmount = Convert.ToDecimal(dt1.Rows[0]["expamount"]);
            // This is the expense's own app id, later used to find its "Reimbursed" stage.
            long InstalledAppId = Convert.ToInt64(dt1.Rows[0]["installedappid"]);

            // Joins the expense's createdby to the employee and concatenates first and last name
            // with no separator, using coalesce for nulls, so "Ann" and "Lee" give "AnnLee" and
            // "Ann" with a null last name gives "Ann".
            var select = new Select("galmeliocrm_employees").Columns(" coalesce(galmeliocrm_employees.firstname,'')||coalesce(galmeliocrm_employees.lastname,'') as employeename,galmeliocrm_employees.employeeid,galmelioexpense_expenses.fromdate")
                       .InnerJoin("galmelioexpense_expenses", Exp.EqColumns("galmelioexpense_expenses.createdby", "galmeliocrm_employees.employeeid"))
                       .Where("galmelioexpense_expenses.expenseid", ExpenseId);
            List<Parameter> japaram = new List<Parameter>();
            japaram.Add(new Parameter("@galmelioexpense_expenses.expenseid", ExpenseId));
            var dt = await GetDataTableAsync(sRequest, select, japaram);



            var stageManager = DependencyConfig.Resolve<IStageManager>();
            // The vouchers app id goes on the journal header and both entries, and the stage whose
            // StageStatusName is "Confirmed" becomes the journal's stage; both stay 0 if the app
            // or the stage isn't found.
            string appUniqueName = "Galmelio_Extension_Transact_Vouchers_App_Vouchers";
            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(sRequest, appUniqueName);
            if (InstalledAppInfo.Result != null)
            {
                vInstalledAppdId = InstalledAppInfo.Result.InstalledAppId;
                var stageInfo = await stageManager.GetStagesAsync(sRequest, vInstalledAppdId);
                if (stageInfo.Result != null)
                {
                    var _stagedata = stageInfo.Result.Find(o => o.StageStatusName.ToString() == "Confirmed");
                    if (_stagedata != null)
                    {
                        voucherstageid = _stagedata.StageId;
                    }
                }
            }

            // With no matching employee row, contactId and SecondLedgerId stay 0.
            if (dt.Rows.Count > 0)
            {
                string ledgerName = Convert.ToString(dt.Rows[0]["employeename"]);
                contactId = Convert.ToInt64(dt.Rows[0]["employeeid"]);
                DateTime journaldate = Convert.ToDateTime(dt.Rows[0]["fromdate"]);
                // Uses the concatenated employee name as the ledger name, under "Sundry Debtors",
                // tied to the employee id as contact.
                var ledgerInfo = await ledgerManager.GetorCreateLedgerAsync(sRequest, ledgerName, "Sundry Debtors", "EB", contactId);
                if (ledgerInfo.Result != null)
                {
                    SecondLedgerId = ledgerInfo.Result.LedgerId;
                }
            }

            long RefNo = Convert.ToInt64(ExpenseId);
            // These fields are read without a ContainsKey check, so a request lacking "reason",
            // "paymentmode" or "ledgerid" throws; ledgerid becomes the journal's first ledger.
            object Description = Convert.ToString(dictRequest["reason"].ToString());
            int PaymentMode = Convert.ToInt32(dictRequest["paymentmode"].ToString());
            long LedgerId = Convert.ToInt64(dictRequest["ledgerid"].ToString());
            List<Parameter> param = new List<Parameter>();
            EntityOptions Confirmoptions = new EntityOptions();
            Dictionary<string, object> dict = new Dictionary<string, object>();

            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            // Asks for the next code in the journalno column of galmeliotransact_journals under
            // the series found above, dated now.
            var generateSeries = new GenerateSeries
            {
                SeriesId = JournalSeriesId,
                SeriesColumnName = "journalno",
                TableName = "galmeliotransact_journals",
                TransactionDate = DateTime.Now
            };

            // Called with the original request; on error the series manager's message is returned
            // with code 417, before this method has saved anything.
            var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
            if (seriesInfo.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", seriesInfo.Message);
            }
            var JournalNo = seriesInfo.Result.SeriesCode;

            Journal journalReq = new Journal();
            List<JournalEntry> journalEntries = new List<JournalEntry>();
            List<JournalAlloc> journalAlloc = new List<JournalAlloc>();
            var Journaltypeinfo = await voucherManager.GetJournalTypesAsync(sRequest);

            // The journal type is picked by its system name; an empty type list leaves
            // JournalTypeId at 0.
            if (Journaltypeinfo.Result.Count > 0)
                JournalTypeId = Journaltypeinfo.Result.Find(o => o.SystemName == "Galmelio_Extension_Transact_Transact_Journals").JournalTypeId;

            // The header ties the journal back to the expense through RefId, the expense id as a
            // string, and takes BranchId from the identity's "branchid" setting.
            journalReq = new Journal()
            {
                JournalId = JournalId,
                FirstLedgerId = LedgerId,
                SecondLedgerId = SecondLedgerId,
                TotalAmount = TotalAmount,
                ContactId = contactId,
                JournalDate = journalDate,
                JournalNo = JournalNo,
                RefNo = "",
                InstalledAppId = vInstalledAppdId,
                JournalStatusId = 2,
                BranchId = sRequest.Identity.GetSetting<long>("branchid"),
                JournalTypeId = JournalTypeId,
                SeriesId = JournalSeriesId,
                StageId = Convert.ToInt64(voucherstageid),
                RefId = Convert.ToString(ExpenseId),
                ConversionRate = 1.00M,
            };

            // Entry on the request's ledger: a positive total is credited here, so TotalAmount 250
            // gives Credit 250 and Debit 0, while -40 gives Debit 40 and Credit 0.
            journalEntries.Add(new JournalEntry()
            {
                CanInclude = true,
                JournalId = JournalId,
                ContactId = contactId,
                Credit = TotalAmount >= 0 ? TotalAmount : 0,
                Debit = TotalAmount < 0 ? -TotalAmount : 0,
                JournalEntryId = 0,
                LedgerId = LedgerId,
                JournalAllocations = journalAlloc,
                InstalledAppId = vInstalledAppdId,

            });

            // Mirror entry on the employee ledger, so the two entries balance: 250 gives Debit 250
            // here, and -40 gives Credit 40.
            journalEntries.Add(new JournalEntry()
            {
                CanInclude = true,
                JournalId = JournalId,
                Credit = TotalAmount < 0 ? -TotalAmount : 0,
                Debit = TotalAmount >= 0 ? TotalAmount : 0,
                JournalEntryId = 0,
                LedgerId = SecondLedgerId,
                InstalledAppId = vInstalledAppdId
            });

            // If the save reports an error, its message is returned with code 417 and no stage or
            // lock updates run.
            var vouchergInfo1 = await voucherManager.SaveJournalAsync(request, journalReq, journalEntries, true);
            if (vouchergInfo1.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", vouchergInfo1.Message);
            }

            // Reads the saved journal back by its generated number to get the id assigned on save,
            // since the journal was sent with JournalId 0.
            var vousql = new Select("galmeliotransact_journals").AllColumns().Where("galmeliotransact_journals.journalno", JournalNo);

            List<Parameter> voudata = new List<Parameter>();
            voudata.Add(new Parameter("galmeliotransact_journals.journalno", Convert.ToString(JournalNo)));
            var _vouContext = DependencyConfig.Resolve<IDbContext>();
            var voudt = await _vouContext.GetTableAsync(GetConnectionAsync(sRequest), vousql.ToString(), InstructionType.Sql, voudata);
            // The journal id read back is matched against voucherid in galmeliotransact_vouchers,
            // and that row's issystemlock is set to true.
            decimal journalid = Convert.ToDecimal(voudt.Rows[0]["journalid"]);
            bool issystemlock = true;
            var UpdateVochStage = new Update("galmeliotransact_vouchers").Value("issystemlock", issystemlock)
                                 .Where(Exp.Eq("voucherid", journalid));
            await BaseManager._repository.ExecuteAsync(request, UpdateVochStage);

            // Moves the expense to the "Reimbursed" stage of the expense's app; if no such stage
            // exists, the action returns code "1", and the journal saved above remains.
            if (dictRequest.ContainsKey("expenseid"))
            {
                string stageStatusName = "Reimbursed";
                var stage = await stageManager.GetStageByStageStatusAsync(sRequest, InstalledAppId, stageStatusName);
                if (stage != null && stage.Result != null)
                {
                    long NewStageId = stage.Result.StageId;
                    var UpdateStage = new Update("galmelioexpense_expenses").Value("stageid", NewStageId)
                                     .Where(Exp.Eq("expenseid", ExpenseId));
                    await BaseManager._repository.ExecuteAsync(request, UpdateStage);
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Not Found  For Rejected");
                }
            }

            // Same stage move for the reconciliation record, using the reconciliation app's id
            // found earlier and the reconciliationid from the request.
            if (dictRequest.ContainsKey("reconciliationid"))
            {
                string stageStatusName = "Reimbursed";
                var stage = await stageManager.GetStageByStageStatusAsync(sRequest, InstalledRecAppdId, stageStatusName);
                if (stage != null && stage.Result != null)
                {
                    long NewStageId = stage.Result.StageId;
                    var UpdateStage = new Update("galmelioexpense_reconciliation").Value("stageid", NewStageId)
                                     .Where(Exp.Eq("reconciliationid", ReconciliationId));
                    await BaseManager._repository.ExecuteAsync(request, UpdateStage);
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stage Not Found  For Rejected");
                }
            }

            // Success returns no object, only the provider's default primary key value.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = null;
            formAction_res.PkValue = providerObjectPK;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Manager Approved Successfully", formAction_res);

           
        }


    }
}
