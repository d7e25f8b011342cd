/*
 * Closes out a payroll run as a form action: it moves the run's workflow stage, posts an
 * accounting journal for the run's salary totals, and marks the paid employees. ExecuteAsync reads
 * the run id and current stage from the request's RequestObj. It picks the "partialpaid" stage
 * when any employee row has status 2 and "completed" otherwise, and stops if the stage change
 * fails. It then sums the salary components of status 1 employees and builds credit lines per
 * ledger plus one debit line for the total expense. These are saved as a journal keyed by the run
 * id, reusing a journal already linked to the run. Finally it sets ispayment on status 1 employees
 * and returns the incoming object with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using System.Linq;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Keys;
using Galmelio.HRMS.Payroll;
using Newtonsoft.Json.Linq;
using Unibase.Dependency;
using System.Data;
using Galmelio.Transact.Accounting.Requests;
using System.Collections.Concurrent;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Entities;
using System.Text.Json;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Unibase.Platform.Apps.Requests;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    /// <summary>
    /// Form action bound to the UpdatePayrunStageChange action key; all of its work happens in
    /// ExecuteAsync.
    /// </summary>
    class UpdatePayrunStageChangeActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get => "Galmelio.Hrms.ActionProviders.UpdatePayrunStageChangeActionProvider"; }
        public string FormActionName { get => "UpdatePayrunStageChange"; }
        public string Description { get => "UpdatePayrunStageChangeActionProvider"; }
        public UniqueKey UniqueId { get => Actions.UpdatePayrunStageChange; }
        public int ActionType { get => 2; }
        /// <summary>
        /// A fresh list is built on each read, and it holds only the same key as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey>() { Actions.UpdatePayrunStageChange }; }
        /// <summary>
        /// Synchronous entry point with no logic; it returns null, so a caller gets no response
        /// object from it.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            // The payload is expected under the "RequestObj" key. A missing key throws
            // KeyNotFoundException, and a value that is not a dictionary leaves requestObj null,
            // so the reads below fail.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            // srequest is passed to the read calls. The original request goes to the calls that
            // write: stage change, series generation, journal save and entity saves.
            var srequest = SelectRequest.FromRequest(request);
            // The raw connection is used only for the final ispayment update, which runs through
            // _dbContext instead of the repository.
            var connection = GetConnection(request);
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            var appManager = DependencyConfig.Resolve<IAppManager>();

            string appUniqueKey = string.Empty;
            long installedAppId = 0;
            string Versionguid = "";

            // Because the value is parsed to a long, only a number reaches the SQL text that is
            // built by concatenation below.
            long payrunId = Convert.ToInt64(requestObj["payrunid"].ToString());
            var select = new Select().Columns("payrunid").From("galmeliopayroll_payrun").Where("payrunid", payrunId);
            var japaram = new List<Unibase.Data.Parameter>();
            japaram.Add(new Unibase.Data.Parameter("@payrunid", payrunId));

            var dt = await GetDataTableAsync(srequest, select, japaram);
            appUniqueKey = "Galmelio_Extension_HRMs_PayRun_App_PayRun";
            // Looks up installations of the payrun app; the installation's id selects whose stages
            // are searched by status name below.
            SelectResponse<List<InstalledApp>> installedAppInfoAsync = await appManager.GetInstalledAppsAsync(srequest, appUniqueKey);
            List<InstalledApp> installedAppInfo = installedAppInfoAsync.Result;

            int ActiveAndSkipEmployeeCount = 0;
            int totalEmployeeCount = 0;

            if (installedAppInfo != null)
            {
                // The first installation is taken. A non-null empty list makes FirstOrDefault
                // return null and this read throw, while a null list leaves installedAppId at 0.
                installedAppId = installedAppInfo.FirstOrDefault().InstalledAppId;
            }

            // Result is read as a pair: element 0 is a count and element 1 a version guid string.
            // The guid is overwritten by the next call whenever that call returns a result.
            SelectResponse<List<string>> ActiveAndSkipEmployeeCountData = await payrollManager.GetEmployeeCountByPayrunIdOnStatusIdAsync(srequest, payrunId);
            if (ActiveAndSkipEmployeeCountData.Result != null && ActiveAndSkipEmployeeCountData.Result.Count > 0)
            {
                ActiveAndSkipEmployeeCount = Convert.ToInt32(ActiveAndSkipEmployeeCountData.Result[0]);
                Versionguid = Convert.ToString(ActiveAndSkipEmployeeCountData.Result[1]);
            }
            else
            {
                ActiveAndSkipEmployeeCount = 0;
            }


            // Uses the same pair layout; when Result is present, its guid is the one sent with the
            // stage change.
            SelectResponse<List<string>> totalEmployeeCountData = await payrollManager.GetAllEmployeeCountByPayrunIdAsync(srequest, payrunId);
            if (totalEmployeeCountData != null)
            {
                if (totalEmployeeCountData.Result != null)
                {
                    totalEmployeeCount = Convert.ToInt32(totalEmployeeCountData.Result[0]);
                    Versionguid = Convert.ToString(totalEmployeeCountData.Result[1]);
                }
                else
                {
                    ActiveAndSkipEmployeeCount = 0;
                }
            }

            // The stage the run is in now, sent as OldStageId alongside the target stage.
            long oldStageId = Convert.ToInt64(requestObj["stageid"].ToString());

            // If any employee row in the run still has payrunstatusid 2, the run goes to
            // "partialpaid"; with none, it goes to "completed". For example, 10 employees with 2
            // of them at status 2 gives partialpaid.
            var payrunselect = "select * from galmeliopayroll_payrunemployees where payrunid=" + payrunId.ToString() + " and payrunstatusid=2 ";
            var selectSQL = new Select().FromQuery(payrunselect).AllColumns();
            var payrunempinfo = await GetDataTableAsync(srequest, selectSQL, null);
            if (payrunempinfo.Rows.Count > 0)
            {
                String stageStatusName = "partialpaid";
                SelectResponse<Stage> stage = await stageManager.GetStageByStageStatusAsync(srequest, installedAppId, stageStatusName);
                // A stage with this status name must exist for the installed app; a null Result
                // throws here, before any change is made.
                long NewStageId = stage.Result.StageId;
                ChangeStage stageChangeReq = new ChangeStage()
                {
                    VersionGuid = Versionguid,
                    StageId = NewStageId,
                    InstalledAppId = installedAppId,
                    OldStageId = oldStageId
                };
                // A failed move to "partialpaid" stops the action before any journal is touched.
                var changedStageInfo = await stageManager.ChangeStageAsync(request, stageChangeReq);
                if (changedStageInfo.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", changedStageInfo.Message);
                }
            }
            else
            {
                String stageStatusName = "completed";
                SelectResponse<Stage> stage = await stageManager.GetStageByStageStatusAsync(srequest, installedAppId, stageStatusName);
                long NewStageId = stage.Result.StageId;
                ChangeStage stageChangeReq = new ChangeStage()
                {
                    VersionGuid = Versionguid,      
                    StageId = NewStageId,
                    InstalledAppId = installedAppId,
                    OldStageId = oldStageId
                };
                var changedStageInfo = await stageManager.ChangeStageAsync(request, stageChangeReq);
                // A failed move to "completed" stops the action before any journal is touched.
                if (changedStageInfo.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", changedStageInfo.Message);
                }
            }



            // If the payroll query returns no rows, the ledger ids and the expense total stay at
            // 0. The journal is then still built, with a single zero debit line on ledger 0.
            long payrunLedgerId = 0;
            long paygroupid = 0;
            decimal salaryExpAmt = 0;

            long tdsLedgerId = 0;
            long EPFLedgerId = 0;

            long ExpenseLedgerId = 0;
            // Groups the salary component amounts of status 1 employees by payslip name, component
            // type, component ledger (firstledgerid) and run ledger (secondledgerid). The netpay,
            // taxes and benefits columns are run-wide sums over status 1 employees, so every row
            // repeats the same three totals.
            var payrollquery = " select  componenttypeid, payslipname,sum(amount) as amount,firstledgerid,secondledgerid,(select sum(netpay) from galmeliopayroll_payrunemployees where payrunid=p.payrunid  and payrunstatusid = 1 ) as netpay,(select sum(taxes) from galmeliopayroll_payrunemployees where payrunid=p.payrunid  and payrunstatusid = 1 ) as taxes,(select sum(benefits) from galmeliopayroll_payrunemployees where payrunid=p.payrunid  and payrunstatusid = 1 ) as benefits from(select  bsc.componenttypeid,c.contactname,p.payrunname,p.payrunid,bsc.payslipname,sc.amount,replace(bsc.payslipname,' ','') as  pivotcolumn,employeeid,bsc.ledgerid as firstledgerid,p.ledgerid as secondledgerid,pe.netpay from galmeliopayroll_payrunemployeesalarycomponents sc inner join  galmeliopayroll_payrunemployees pe on sc.payrunemployeeid=pe.payrunemployeeid inner join galmeliopayroll_payrun p on pe.payrunid=p.payrunid inner join galmeliocrm_contacts c on pe.employeeid=c.contactid inner join galmeliopayroll_salarycomponents bsc on sc.salarycomponentid=bsc.salarycomponentid where pe.payrunstatusid = 1  and  p.payrunid=" + payrunId.ToString() + " ) p group by payslipname,firstledgerid,secondledgerid ,payrunid,componenttypeid";
            var selectSQL_ = new Select().FromQuery(payrollquery).AllColumns();
            var payrollInfo = await GetDataTableAsync(srequest, selectSQL_, null);
            if (payrollInfo != null)
            {
                if (payrollInfo.Rows.Count > 0)
                {
                    // Only the first row's ledgers are read: the run ledger becomes the expense
                    // side, and that row's component ledger becomes the payable side.
                    ExpenseLedgerId = Convert.ToInt64(payrollInfo.Rows[0]["secondledgerid"]);
                    payrunLedgerId = Convert.ToInt64(payrollInfo.Rows[0]["firstledgerid"]);
                    // Each total is read as a decimal with its fractional part kept. A database
                    // NULL, such as when no employee has status 1, throws here.
                    decimal netPayAmt = Convert.ToDecimal(payrollInfo.Rows[0]["netpay"]);
                    decimal taxPayableAmt = Convert.ToDecimal(payrollInfo.Rows[0]["taxes"]);
                    decimal benfitsPayableAmt = Convert.ToDecimal(payrollInfo.Rows[0]["benefits"]);
                    // Example: netpay 900, taxes 60 and benefits 40 give a salary expense of 1000,
                    // which becomes the single debit line.
                    salaryExpAmt = netPayAmt + taxPayableAmt + benfitsPayableAmt;
                } 
                #region voucher

                long JournalId = 0;
                decimal amount = 0;
                string _journalNo = string.Empty;
                // A journal already linked to this run through refid supplies its id and number,
                // and the save below then gets isNew false for it.
                var voucherquery = "select journalid,journalno from galmeliotransact_journals where refid='" + payrunId.ToString() + "'";
                var _vselectSQL2 = new Select().FromQuery(voucherquery).AllColumns();
                var JInfo = await GetDataTableAsync(srequest, _vselectSQL2, null);
                if (JInfo.Rows.Count > 0)
                {
                    JournalId = Convert.ToInt64(JInfo.Rows[0]["journalid"]);
                    _journalNo = JInfo.Rows[0]["journalno"].ToString();
                }

                long BranchId = 0;

                var jmanager = DependencyConfig.Resolve<IVoucherManager>();
                var itemmanager = DependencyConfig.Resolve<IItemManager>();
                ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                bool _isnew = false;
                if (JournalId == 0)
                {
                    _isnew = true;
                }

                // Only this object's JournalId is read later, to decide whether the voucher row
                // gets the template update.
                var journalObj = new Galmelio.Transact.Accounting.Requests.Journal
                {
                    JournalId = JournalId,
                    JournalNo = _journalNo,
                    JournalDate = DateTime.Now,                    
                    Notes = "",
                    isNew = _isnew,
                    RefNo = "",
                    RefId = payrunId.ToString(),
                };

                List<Galmelio.Transact.Accounting.Requests.JournalEntry> jornalEntries = new List<Galmelio.Transact.Accounting.Requests.JournalEntry>();
                if (payrollInfo != null)
                {
                    if (payrollInfo.Rows.Count > 0)
                    {
                        ExpenseLedgerId = Convert.ToInt64(payrollInfo.Rows[0]["secondledgerid"]);
                        decimal netPayAmt = Convert.ToDecimal(payrollInfo.Rows[0]["netpay"]);
                        
                        // Credits the run-wide net pay to the first row's component ledger.
                        jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                        {
                            CanInclude = true,
                            ContactId = 0,
                            JournalId = Convert.ToInt64(JournalId),
                            Credit = netPayAmt,
                            Debit = 0,
                            JournalEntryId = 0,
                            LedgerId = Convert.ToInt64(payrollInfo.Rows[0]["firstledgerid"])
                        });

                        foreach (DataRow item in payrollInfo.Rows)
                        {
                            int componenttypeid = Convert.ToInt32(item["componenttypeid"]);
                            // Each grouped row of component type 2 or 3 adds its own credit line
                            // on its own ledger; rows of other types add none. Debits equal
                            // credits only when the type 2 and 3 amounts add up to taxes plus
                            // benefits; with the example above, they must total 100.
                            if (componenttypeid == 2 || componenttypeid == 3)
                            {
                                jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                                {
                                    CanInclude = true,
                                    ContactId = 0,
                                    JournalId = Convert.ToInt64(JournalId),
                                    Credit = Convert.ToDecimal(item["amount"]),
                                    Debit = 0,
                                    JournalEntryId = 0,
                                    LedgerId = Convert.ToInt64(item["firstledgerid"])
                                }); 
                            }
                        }
                    }
                }
                // The single debit line carries netpay plus taxes plus benefits on the run ledger.
                // It is added even when the query returned no rows.
                jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                {
                    CanInclude = true,
                    ContactId = 0,
                    JournalId = Convert.ToInt64(JournalId),
                    Credit = 0,
                    Debit = salaryExpAmt,
                    JournalEntryId = 0,
                    LedgerId = ExpenseLedgerId
                });

                decimal Debit = Convert.ToDecimal(jornalEntries.Sum(l => l.Debit));
                decimal Credit = Convert.ToDecimal(jornalEntries.Sum(l => l.Credit));

                long JournalSeriesId = 0;
                string systemname = JournalTypes.Journals.ToString();
                // Resolves the journal type id from its system name. At least one matching row is
                // needed, because Rows[0] is read without a check.
                var jtselect = new Select().AllColumns().From("GalmelioTransact_JournalTypes").Where("systemname", (object)systemname);
                List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                parameters.Add(new Unibase.Data.Parameter("@systemname", (object)systemname));
                var jtdt = await GetDataTableAsync(srequest, jtselect, parameters);

                int journaltypeid = Convert.ToInt32(jtdt.Rows[0]["journaltypeid"].ToString());

                long InstalledAppId = 0;
                string VAppUniqueKey = "Galmelio_Extension_Transact_Vouchers_App_Vouchers";
                // The vouchers app supplies the installed app id stored on the journal and the
                // numbering series. Without it, both stay 0 and no number is generated.
                SelectResponse<InstalledApp> appInfo = await appManager.GetInstalledAppAsync(srequest, VAppUniqueKey);
                if (appInfo.Result != null)
                {
                    SelectResponse<Unibase.Platform.Series.Infos.Series> JournalseriesInfo = await seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(srequest, appInfo.Result.InstalledAppId, appInfo.Result.AppKeyId);
                    InstalledAppId = appInfo.Result.InstalledAppId;
                    if (JournalseriesInfo.Result != null)
                    {
                        JournalSeriesId = JournalseriesInfo.Result.SeriesId;
                    }
                }


                Journal journalReq = new Journal();

                string JournalNo = _journalNo;
                var seriesid = JournalSeriesId;
                // A number is generated only when a series is known and the journal has no number
                // yet, so an existing journal keeps its number. A failed generation returns before
                // anything is saved.
                if (seriesid != 0 && string.IsNullOrEmpty(JournalNo))
                {
                    GenerateSeries generateSeries = new GenerateSeries()
                    {
                        SeriesId = seriesid,
                        SeriesColumnName = "journalno",
                        TableName = "galmeliotransact_journals",
                        TransactionDate = DateTime.UtcNow
                    };

                    var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                    if (seriesInfo.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                    }
                    JournalNo = seriesInfo.Result.SeriesCode;
                    // The journal request below takes SeriesId from seriesid, which holds the
                    // value from before generation.
                    JournalSeriesId = seriesInfo.Result.SeriesId;
                }


                if (amount < 0)
                {
                    amount = (-1) * amount;
                }

                // The branch comes from the identity's branchid setting when the identity has
                // settings, and is 0 otherwise.
                if (BranchId == 0) BranchId = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);



                // The saved header holds the expense ledger as first ledger, the component ledger
                // as second ledger, and the salary expense as its total.
                journalReq = new Journal
                {
                    JournalId = JournalId,
                    JournalDate = Convert.ToDateTime(DateTime.Now),
                    Notes = "PayRoll",
                    isNew = _isnew,
                    InstalledAppId = InstalledAppId,
                    RefNo = "",
                    RefId = payrunId.ToString(),
                    JournalStatusId = 2,
                    FirstLedgerId = ExpenseLedgerId,
                    SecondLedgerId = payrunLedgerId,
                    TotalAmount = salaryExpAmt,
                    ContactId = 0,
                    JournalNo = JournalNo,
                    ReconcileDate = DateTime.MinValue,
                    BankId = 0,
                    BankRefDate = DateTime.MinValue,
                    IsSystemGenerated = true,
                    PaymentModeId = 0,
                    DecimalPoints = 0,
                    JournalTypeId = journaltypeid,
                    RefDate = Convert.ToDateTime(DateTime.Now),
                    SeriesId = seriesid,
                    CurrencyId = 0,
                    ConversionRate = 1,
                    BranchId = BranchId,
                    OperatorType = "*"

                };

                // The header and its lines are saved in one call. A failure stops here with code
                // 404, after the stage has already been changed.
                var voucharinfo = await jmanager.SaveJournalAsync(request, journalReq, jornalEntries, true);
                if (voucharinfo.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Save Voucher Failed");
                }

                // Runs only for a journal found by refid before the save. Its number is written
                // back onto the journal entity, and the voucher row with the same id is moved to
                // the app's first stage, or to stage 0 when none is found.
                if (Convert.ToInt64(JournalId) != 0)
                {
                    SelectResponse<Galmelio.Transact.Accounting.Infos.Journal> objJournal_date = await jmanager.GetJournalAsync(srequest, Convert.ToInt64(JournalId));
                    Galmelio.Transact.Accounting.Infos.Journal objJournal = objJournal_date.Result as Galmelio.Transact.Accounting.Infos.Journal;
                    string tempJournalNo = objJournal.JournalNo;

                    JournalEntity _entity = new JournalEntity();
                    // The journal entity and the voucher entity are both loaded by the journal's
                    // id.
                    _entity = await _repository.GetAsync<JournalEntity>(srequest, objJournal.JournalId);
                    _entity.__IsNewEntity = false;
                    _entity.JournalNo = objJournal.JournalNo;
                    var data = await _repository.SaveAsync<JournalEntity>(request, _entity);
                    _entity = data.Result as JournalEntity;
                    long _vinstalledAppId = _entity.InstalledAppId;
                    SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageinfo = await stageManager.GetFirstStageAsync(srequest, _vinstalledAppId, 2);
                    VoucherEntity voucherEntity = new VoucherEntity();
                    voucherEntity = await _repository.GetAsync<VoucherEntity>(srequest, objJournal.JournalId);
                    voucherEntity.__IsNewEntity = false;
                    voucherEntity.StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;
                    var Voucherdata = await _repository.SaveAsync<VoucherEntity>(request, voucherEntity);
                    voucherEntity = Voucherdata.Result as VoucherEntity;
                    var journalInfo_new = await jmanager.GetJournalAsync(srequest, _entity.__Id);
                }

                long templateid = 0;
                var templateManager = DependencyConfig.Resolve<ITemplateManager>();
                // The first configured voucher template is taken. With none, the action returns an
                // error, but the journal is already saved and the employees are not marked paid.
                var templateInfo = await templateManager.GetTemplatesAsync(srequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers");
                if (templateInfo.Result != null && templateInfo.Result.Count > 0)
                {
                    templateid = templateInfo.Result[0].TemplateId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure Template.");
                }

                Update chargeupdate = new Update("galmeliotransact_vouchers");
                dynamic chargeparameters = new Dictionary<string, object>();
                // The voucher row gets the template and is locked only for a journal that existed
                // before this action ran. A newly created journal skips this step, because
                // journalObj still holds id 0.
                if (journalObj.JournalId != 0)
                {
                    string pkColumn = "voucherid";
                    chargeparameters.Add("templateid", templateid);
                    chargeparameters.Add("issystemlock", true);
                    chargeupdate.Values(chargeparameters).Where(Exp.Eq(pkColumn, journalObj.JournalId));
                    var response = await _repository.ExecuteAsync(request, chargeupdate);
                }
                #endregion


            }

            // Marks every status 1 employee of the run as paid, matching rows on both employee and
            // run. This runs even when the payroll query returns null, and only after the journal
            // steps have finished without returning.
            string updateispay = "update galmeliopayroll_payrunemployees set ispayment = true from (select employeeid,payrunid from galmeliopayroll_payrunemployees where payrunid = " + payrunId.ToString() + " and payrunstatusid = 1)q where q.employeeid=galmeliopayroll_payrunemployees.employeeid and q.payrunid=galmeliopayroll_payrunemployees.payrunid";
            var result = await _dbContext.ExecuteAsync(connection, updateispay, Unibase.Data.Enums.InstructionType.Sql);

            FormActionResponse formAction_res = new FormActionResponse();
            // The response echoes the incoming object and the default primary key unchanged.
            formAction_res.Obj = (dictObj as ExpandoObject);
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }


    }
}
