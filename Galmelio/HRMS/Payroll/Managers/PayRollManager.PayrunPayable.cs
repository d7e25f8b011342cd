/*
 * Records a payroll run payment as one balanced two-line journal voucher, then stores one payment
 * row per employee that points back to that journal. Ledger ids, payrun id and payment date come
 * from the first employee record, while the paid total is the sum of PayingAmount across all
 * records. The journal is saved through the voucher manager and found again by its reference
 * number. Its journal number, voucher stage, template and lock flag are then updated before the
 * per-employee rows are inserted. All writes use the request transaction opened at the start,
 * which is committed at the end when this call opened it.
 */
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Parameter = Unibase.Data.Parameter;
using Unibase.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Managers;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Data.Expressions;
using Unibase.Platform.DataSources.Attributes;
using System.Dynamic;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {

		/// <summary>
		/// Each EmpData element must carry EmployeeId, PayrunId, EmployeeName, PayingAmount,
		/// ActualAmount, installedappid and paymentdate keys; the loop indexes them directly, so a
		/// missing key throws KeyNotFoundException.
		/// </summary>
		[ActionMethod(
		 ApiName = "payrunppayable",
		 AppName = "hrms",
		 UniqueName = "galmelio_payroll_payrunpayable",
		 MethodName = "payrunpayable",
		 ModuleName = "payroll",
		 PackageName = "galmelio",
		 Description = "payru payment"
		)]
		public async Task<ActionResponse> PayrunPayable(ActionRequest arequest, List<ExpandoObject> EmpData)
		{
			// The commit at the end runs only when StartedLocal reports that this call opened the
			// transaction; the early error returns leave the block without committing.
			using (RequestTransaction requestTrans = await arequest.BeginTransactionAsync())
			{

				// Reads pass arequest.Transaction, so lookups later in the method run inside the
				// same transaction as the writes made before them, such as the journal saved just
				// before GetJournalByRefNoAsync.
				var rrequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };

				// FirstOrDefault gives null for an empty list. Every header value then stays zero
				// and the payment date stays DateTime.MinValue.
				IDictionary<string, object> employeedata = EmpData.FirstOrDefault();

				long firstLedgerId = 0, secondLedgerId = 0, _payrunId = 0, _RefId = 0; ;
				decimal TotalActualAmt = 0, TotalPayingAmt = 0, _PayingAmt = 0;
				DateTime _paymentdate = new DateTime();

				if (employeedata != null && employeedata.ContainsKey("FirstLedgerId"))
				{
					firstLedgerId = Convert.ToInt64(employeedata["FirstLedgerId"].ToString());
				}
				if (employeedata != null && employeedata.ContainsKey("SecondLedgerId"))
				{
					secondLedgerId = Convert.ToInt64(employeedata["SecondLedgerId"].ToString());
				}
				if (employeedata != null && employeedata.ContainsKey("PayrunId"))
				{
					_payrunId = Convert.ToInt64(employeedata["PayrunId"].ToString());
				}
				var empDicts = EmpData.Cast<IDictionary<string, object>>();
				// The key is checked only on the first record, but every record is summed; for
				// example, PayingAmount values 1000 and 2500 give 3500.
				if (employeedata != null && employeedata.ContainsKey("PayingAmount")) _PayingAmt = empDicts.Sum(e => Convert.ToDecimal(e["PayingAmount"].ToString()));
				if (employeedata != null && employeedata.ContainsKey("paymentdate"))
				{
					_paymentdate = Convert.ToDateTime(employeedata["paymentdate"].ToString());
				}

				// checking  reference attributer
				string paymentquery = "select refid from galmeliopayroll_payrunPayments where payrunid='" + _payrunId.ToString() + "'";
				var _PayselectSQL2 = new Select().FromQuery(paymentquery).AllColumns();
				var PayInfo = await GetDataTableAsync(rrequest, _PayselectSQL2);
				if (PayInfo.Rows.Count > 0)
				{
					_RefId = Convert.ToInt64(PayInfo.Rows[0]["refid"]);
				}

				long BranchId = 0;
				long JournalId = 0;
				string _journalNo = string.Empty;
				decimal amount = _PayingAmt;
				var jmanager = DependencyConfig.Resolve<IVoucherManager>();
				var seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
				var appManager = DependencyConfig.Resolve<IAppManager>();
				var stageManager = DependencyConfig.Resolve<IStageManager>();
				bool _isnew = false;

				// JournalId is still its initial zero here, so _isnew is always true and a new
				// journal is created.
				if (JournalId == 0)
				{
					_isnew = true;
				}
				Galmelio.Transact.Accounting.Requests.Journal journalObj = new Galmelio.Transact.Accounting.Requests.Journal()
				{
					JournalId = JournalId,
					JournalNo = _journalNo,
					JournalDate = Convert.ToDateTime(_paymentdate),
					Notes = "",
					isNew = _isnew,
					RefNo = "",
					RefId = "",
				};
				var jornalEntries = new List<Galmelio.Transact.Accounting.Requests.JournalEntry>();
				// The full total is credited to the first ledger and debited to the second; a 3500
				// total gives Credit 3500 on firstLedgerId and Debit 3500 on secondLedgerId.
				jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
				{
					CanInclude = true,
					ContactId = 0,
					JournalId = Convert.ToInt64(JournalId),
					Credit = Convert.ToDecimal(amount),
					Debit = 0,
					JournalEntryId = 0,
					LedgerId = firstLedgerId
				});

				jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
				{
					CanInclude = true,
					ContactId = 0,
					JournalId = Convert.ToInt64(JournalId),
					Credit = 0,
					Debit = Convert.ToDecimal(amount),
					JournalEntryId = 0,
					LedgerId = secondLedgerId
				});

				decimal Debit = Convert.ToDecimal(jornalEntries.Sum(l => l.Debit));
				decimal Credit = Convert.ToDecimal(jornalEntries.Sum(l => l.Credit));
				// Both entries use the same amount, so the debit and credit totals built above are
				// equal for any input.
				if (Debit != Credit)
				{
					return ActionResponse.CreateErrorResponse("1", "Debit and Credit Amount Should be Equal");
				}
				long JournalSeriesId = 0;
				var systemname = nameof(Galmelio.Transact.JournalTypes.Journals);
				var jtselect = new Unibase.Data.Sql.Select()
				  .AllColumns()
				  .From("GalmelioTransact_JournalTypes")
				  .Where("systemname", systemname);
				var parameters = new List<Parameter>();
				parameters.Add(new Parameter("@systemname", systemname));
				var jtdt = await GetDataTableAsync(rrequest, jtselect, parameters);

				// Takes the first row of the journal-type lookup; if no row matches the system
				// name, Rows[0] throws.
				int journaltypeid = Convert.ToInt32(jtdt.Rows[0]["journaltypeid"].ToString());

				long InstalledAppId = 0;
				// The series comes from the voucher app's installed app id and app key. If the app
				// or its series is not found, JournalSeriesId stays 0 and no journal number is
				// generated.
				SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> appInfo = await appManager.GetInstalledAppAsync(rrequest, "Galmelio_Extension_Transact_Vouchers_App_Vouchers");
				if (appInfo.Result != null)
				{
					var JournalseriesInfo = await seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(rrequest, appInfo.Result.InstalledAppId, appInfo.Result.AppKeyId);
					InstalledAppId = appInfo.Result.InstalledAppId;
					if (JournalseriesInfo.Result != null)
					{
						JournalSeriesId = JournalseriesInfo.Result.SeriesId;
					}
				}

				var journalReq = new Galmelio.Transact.Accounting.Requests.Journal();
				var JournalNo = _journalNo;

				var seriesid = JournalSeriesId;
				// JournalNo is still empty at this point, so a number is generated whenever a
				// series was found. The request below uses seriesid, captured before
				// JournalSeriesId is overwritten here.
				if (seriesid != 0 && string.IsNullOrEmpty(JournalNo))
				{
					var generateSeries = new Unibase.Platform.Series.Requests.GenerateSeries()
					{
						SeriesId = seriesid,
						SeriesColumnName = "journalno",
						TableName = "galmeliotransact_journals",
						TransactionDate = DateTime.UtcNow,
					};
					var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(arequest, generateSeries);
					if (seriesInfo.Status == ResponseStatus.DataError)
					{
						return ActionResponse.CreateErrorResponse("error", seriesInfo.Message);
					}
					JournalNo = seriesInfo.Result.SeriesCode;
					JournalSeriesId = seriesInfo.Result.SeriesId;
				}
				// Turns a negative total into its magnitude, so -500 becomes 500; the journal
				// entries were created before this step.
				if (amount < 0)
				{
					amount = -1 * amount;
				}
				// When the identity has no settings, BranchId falls back to 0; otherwise it comes
				// from the branchid setting.
				if (BranchId == 0) BranchId = rrequest.Identity.Settings == null ? 0 : Convert.ToInt64(rrequest.Identity.GetSetting("branchid").SettingValue);
				// RefNo is built from the payrun id, so payrun 42 gives payrollpayments_42. The
				// lookup after saving finds the journal by this key, and the journals update
				// further down blanks it.
				journalReq = new Galmelio.Transact.Accounting.Requests.Journal(){
					JournalId = JournalId, 
					JournalDate = Convert.ToDateTime(_paymentdate), 
					Notes = "PayRoll Payments",
					isNew = _isnew,
					InstalledAppId = InstalledAppId,
					RefNo = "payrollpayments_" + _payrunId.ToString(),
					RefId = "",
					JournalStatusId = 2,
					FirstLedgerId = firstLedgerId,
					SecondLedgerId = secondLedgerId,
					TotalAmount = _PayingAmt, 
					ContactId = 0, 
					JournalNo = JournalNo, 
					ReconcileDate = DateTime.MinValue,
					BankId = 0, 
					BankRefDate = DateTime.MinValue,
					IsSystemGenerated = true,
					PaymentModeId = 0,
					DecimalPoints = 0,
					JournalTypeId = journaltypeid,
					RefDate = Convert.ToDateTime(_paymentdate),
					SeriesId = seriesid,
					CurrencyId = 0, ConversionRate = 1,
					BranchId =  BranchId,
					OperatorType = "*"
					};
				var voucharinfo = await jmanager.SaveJournalAsync(arequest, journalReq, jornalEntries, true);
				if (voucharinfo.Status == ResponseStatus.DataError)
				{
					return ActionResponse.CreateErrorResponse("404", "Save Voucher Failed");
				}
				// The new journal's id is taken from this lookup by RefNo rather than from the
				// save response. If nothing is found, JournalId stays 0 and the follow-up updates
				// are skipped.
				SelectResponse<Journal> JournalInfo = await jmanager.GetJournalByRefNoAsync(rrequest, journalReq.RefNo);
				if (JournalInfo.Result != null)
				{
					JournalId = JournalInfo.Result.JournalId;
				}
				// Loads the saved journal, writes its journal number back through the repository,
				// and sets the voucher's StageId to the app's first stage, or 0 if there is none.
				// The voucher entity is loaded with the journal's id, so the voucher and the
				// journal share the same key value.
				if (Convert.ToInt64(JournalId) != 0)
				{
					SelectResponse<Galmelio.Transact.Accounting.Infos.Journal> objJournal_date = await jmanager.GetJournalAsync(rrequest, Convert.ToInt64(JournalId));
					Journal objJournal = objJournal_date.Result;
					var tempJournalNo = objJournal.JournalNo;
					JournalEntity entity = new JournalEntity();
					entity = await _repository.GetAsync<JournalEntity>(rrequest, objJournal.JournalId);
					entity.__IsNewEntity = false;
					entity.JournalNo = objJournal.JournalNo;
					var data = await _repository.SaveAsync<JournalEntity>(arequest, entity);
					entity = data.Result;
					var _vinstalledAppId = entity.InstalledAppId;
					SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageinfo = await stageManager.GetFirstStageAsync(rrequest, _vinstalledAppId, 2);
					VoucherEntity VoucherEntity = new VoucherEntity();
					VoucherEntity = await _repository.GetAsync<VoucherEntity>(rrequest, objJournal.JournalId);
					VoucherEntity.__IsNewEntity = false;
					VoucherEntity.StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;
					var Voucherdata = await _repository.SaveAsync<VoucherEntity>(arequest, VoucherEntity);
					VoucherEntity = Voucherdata.Result;

					SelectResponse<Journal> journalInfo_new = await jmanager.GetJournalAsync(rrequest, entity.__Id);


				}
				long templateid = 0;
				var templateManager = DependencyConfig.Resolve<Unibase.Platform.Templates.Managers.ITemplateManager>();
				// Uses the first template from the voucher template provider. With no templates
				// the method returns an error after the journal has already been written, without
				// reaching the commit.
				SelectResponse<List<Unibase.Platform.Templates.Infos.Template>> templateInfo = await templateManager.GetTemplatesAsync(rrequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers");
				if (templateInfo.Result != null && templateInfo.Result.Count > 0)
				{
					templateid = templateInfo.Result[0].TemplateId;
				}
				else
				{
					return ActionResponse.CreateErrorResponse("1", "Please configure Template.");
				}

				// Sets the template id and issystemlock on the voucher row whose voucherid equals
				// JournalId.
				Update chargeupdate = new Update("galmeliotransact_vouchers");
				dynamic chargeparameters = new Dictionary<string, object>();
				if (JournalId != 0)
				{
					var pkColumn = "voucherid";
					chargeparameters.Add("templateid", templateid);
					chargeparameters.Add("issystemlock", true);
					chargeupdate.Values(chargeparameters).Where(Exp.Eq(pkColumn, JournalId));

					ActionResponse response = await _repository.ExecuteAsync(arequest, chargeupdate);

				}

				// Once the journal has been found, its refno is set to an empty string.
				Update journalupdate = new Update("galmeliotransact_journals");
				dynamic Jparameters = new Dictionary<string, object>();
				if (JournalId != 0)
				{
					var pkColumn = "journalid";
					Jparameters.Add("refno", "");
					journalupdate.Values(Jparameters).Where(Exp.Eq(pkColumn, JournalId));

					ActionResponse response = await _repository.ExecuteAsync(arequest, journalupdate);

				}
				// Inserts one payment row per employee, linking each to the journal through refid
				// and to the credited first ledger through ledgerid. The actual and paying totals
				// are also accumulated here.
				foreach (dynamic emp in EmpData)
				{
					IDictionary<string, object> dictObj = emp;
					long EmployeeId = Convert.ToInt64(dictObj["EmployeeId"].ToString());
					long PayrunId = Convert.ToInt64(dictObj["PayrunId"].ToString());
					string EmployeeName = dictObj["EmployeeName"].ToString();
					decimal PayingAmount = Convert.ToDecimal(dictObj["PayingAmount"].ToString());
					decimal ActualAmount = Convert.ToDecimal(dictObj["ActualAmount"].ToString());

					long PayrunInstalledAppId = Convert.ToInt64(dictObj["installedappid"].ToString());
					DateTime PaymentDate = Convert.ToDateTime(dictObj["paymentdate"].ToString());

					TotalActualAmt += ActualAmount;
					TotalPayingAmt += PayingAmount;

					// IsIdentity with Id 0 and IsNewEntity true makes each save an insert whose
					// payrunpaymentid is left to the identity column.
					var options = new EntityOptions();
					var dict = new Dictionary<string, object>();
					options.Id = 0;
					options.IsNewEntity = true;
					dict.Add("__IsNewEntity", true);
					dict.Add("__Id", 0);
					options.IsIdentity = true;
					options.PkColumn = "payrunpaymentid";
					options.TableName = "galmeliopayroll_payrunPayments";
					dict.Add("statusid", 1);
					dict.Add("payrunpaymentid", 0);
					dict.Add("ledgerid", firstLedgerId);
					dict.Add("payrunid", PayrunId);
					dict.Add("employeeid", EmployeeId);
					dict.Add("installedappid", PayrunInstalledAppId);
					dict.Add("payingamount", PayingAmount);
					dict.Add("actualamount", ActualAmount);
					dict.Add("paymentdate", Convert.ToDateTime(PaymentDate));
					dict.Add("refid", Convert.ToInt64(JournalId));
					var srnoResult = await _repository.SaveAsync(arequest, options, dict);


					// On the first failed insert, the transaction is rolled back if this call
					// opened it, and the earlier rows and the journal go with it.
					if (srnoResult.Status != ResponseStatus.Success)
					{
						if (requestTrans.StartedLocal) await arequest.RollbackTransactionAsync();

						return ActionResponse.CreateErrorResponse("417", "Payrun payment failed.");
					}


				}

				if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();

				return ActionResponse.CreateSuccessResponse("Employee payment successfully");
			}
		}
	}
}
