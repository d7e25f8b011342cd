/*
 * Posts a payroll pay run to accounting as a journal voucher, and moves a rejected item back to a
 * first stage. PayrunJournalEntriesAsync looks up the journal type id for the Journals system name
 * and finds the series of the installed vouchers app. If a series is found, it generates a journal
 * number, then saves one journal carrying the caller's entries through the voucher manager.
 * RejectedStageChangeAsync gets the first stage from the stage manager and changes the item from
 * the given stage to it. Both methods turn a reported manager failure into an error response.
 */
using Galmelio.Hrms.Payroll.Managers;
using Galmelio.HRMS.Infos;
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Hrms.Payroll.Requests;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
using Journal = Galmelio.Transact.Accounting.Requests.Journal;
using Unibase.Platform.Series.Infos;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;

namespace Galmelio.Hrms.Payroll.Managers
{
	internal partial class PayRollManager : BaseManager, IPayRollManager
	{
		public async Task<ActionResponse<LedgerAccoutSetting>> PayrunJournalEntriesAsync(ActionRequest aRequest, long PayRunId, long firseledgerId, long secledgerId, List<JournalEntry> jornalEntries)
		{
			SelectRequest Srequest = SelectRequest.FromRequest(aRequest);
			var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
			var LedgerManager = DependencyConfig.Resolve<ILedgerManager>();
			var SeriesManager = DependencyConfig.Resolve<ISeriesManager>();
			var appManager = DependencyConfig.Resolve<IAppManager>();
			// The branch id is 0 when the identity has no settings at all; otherwise it is parsed
			// from the "branchid" setting value.
			long branchid = Srequest.Identity.Settings == null ? 0 : Convert.ToInt64(Srequest.Identity.GetSetting("branchid").SettingValue);
			// Sums the Debit of every entry, for example 1000 and 250 give 1250, which becomes the
			// journal's TotalAmount.
			decimal Debit = Convert.ToDecimal(jornalEntries.Sum(l => l.Debit));
			decimal Credit = Convert.ToDecimal(jornalEntries.Sum(l => l.Credit));
			#region Voucher save
			long JournalSeriesId = 0;
			var systemname = Galmelio.Transact.JournalTypes.Journals.ToString();
			var select = new Select().AllColumns().From("GalmelioTransact_JournalTypes")

				.Where("systemname", systemname);

			List<Parameter> parameters = new List<Parameter>();
			parameters.Add(new Parameter("@systemname", systemname));

			// The query must return at least one row for this system name, because Rows[0] is read
			// without a check and an empty table throws.
			DataTable dt = await GetDataTableAsync(Srequest, select, parameters);
			int journaltypeid = Convert.ToInt32(dt.Rows[0]["journaltypeid"].ToString());
			long InstalledAppId = 0;
			SelectResponse<InstalledApp> appInfo =
					  await appManager.GetInstalledAppAsync(Srequest, "Galmelio_Extension_Transact_Vouchers_App_Vouchers");
			// If the vouchers app is not installed, or it has no series, JournalSeriesId stays 0
			// and the journal is saved with an empty number.
			if (appInfo.Result != null)
			{
				SelectResponse<Unibase.Platform.Series.Infos.Series> JournalseriesInfo =
						await SeriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(Srequest, appInfo.Result.InstalledAppId, appInfo.Result.AppKeyId);
				InstalledAppId = appInfo.Result.InstalledAppId;

				if (JournalseriesInfo.Result != null)
				{
					JournalSeriesId = JournalseriesInfo.Result.SeriesId;
				}
			}

			Journal journalReq = new Journal();
			string JournalNo = "";
			var seriesid = JournalSeriesId;
			// A journal number is generated only when a series id was found, against the journalno
			// column of the journals table and dated now in UTC.
			if (seriesid != 0)
			{
				GenerateSeries generateSeries = new GenerateSeries
				{
					SeriesId = seriesid,
					SeriesColumnName = "journalno",
					TableName = "galmeliotransact_journals",
					TransactionDate = DateTime.UtcNow
				};
				ActionResponse<GeneratedSeries> seriesInfo =
					await SeriesManager.GenerateSeriesCodeAsync(aRequest, generateSeries);
				// A failed number generation stops the method before anything is saved, so no
				// journal exists without its number.
				if (seriesInfo.Status == ResponseStatus.Failure)
				{
					return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("error", seriesInfo.Message);
				}
				else
				{
					JournalNo = seriesInfo.Result.SeriesCode;
					JournalSeriesId = seriesInfo.Result.SeriesId;
				}

			}
			// RefId holds the pay run id as text, which links the saved journal back to its pay
			// run; the two ledger ids come unchanged from the caller.
			journalReq = new Journal
			{
				JournalId = 0,
				RefNo = "",
				FirstLedgerId = firseledgerId,
				SecondLedgerId = secledgerId,
				TotalAmount = Debit,
				ContactId = 0,
				JournalDate = DateTime.UtcNow,
				JournalNo = JournalNo,
				Notes = "Pay Run",
				ReconcileDate = DateTime.MinValue,
				BankId = 0,
				BankRefDate = DateTime.MinValue,
				IsSystemGenerated = false,
				RefId = PayRunId.ToString(),
				PaymentModeId = 0,
				DecimalPoints = 0,
				JournalTypeId = journaltypeid,
				RefDate = DateTime.UtcNow,
				SeriesId = seriesid,
				CurrencyId = 0,
				ConversionRate = 1,
				BranchId = branchid,
			};
			ActionResponse<Galmelio.Transact.Accounting.Infos.Journal> voucharinfo =
							   await voucherManager.SaveJournalAsync(aRequest, journalReq, jornalEntries, true);
			// The voucher manager's own failure message is dropped here and replaced by the fixed
			// "Save Faild" text.
			if (voucharinfo.Status == ResponseStatus.Failure)
			{
				return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("404", "Save Faild");
			}
            #endregion
            // Success carries no result object, so callers learn only that the save went through.
            return ActionResponse<LedgerAccoutSetting>.CreateSuccessResponse("success", null);
		}
		/// <summary>
		/// Exposes the method as the "rejectedstagechange" action, whose three parameters are
		/// installedappid, versionguid and stageid, in that order.
		/// </summary>
		[ActionMethod(
			   ApiName = "rejectedstagechange",
			   AppName = "hrms",
			   Description = "rejectedstagechange",
			   UniqueName = "galmelio_hrm_payroll_rejectedstagechange",
			   MethodName = "rejectedstagechange",
			   ModuleName = "payroll",
			   PackageName = "galmelio",
			   ParamName1 = "installedappid",
			   ParamName2 = "versionguid",
			   ParamName3 = "stageid"
			   )]
		public async Task<ActionResponse> RejectedStageChangeAsync(ActionRequest arequest, long installedAppId, string versionguid, long stageId)
		{

			SelectRequest srequest = SelectRequest.FromRequest(arequest);

			IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

			// The constant 4 is passed as given, and the result is assumed to hold a stage,
			// because stage.Result is read without a null check.
			var stage = await stageManager.GetFirstStageAsync(srequest, installedAppId, 4);

			var NewStageId = stage.Result.StageId;
			// OldStageId is the stage the caller reports as current, and StageId is the first
			// stage just fetched.
			ChangeStage stageChangeReq = new ChangeStage
			{
				VersionGuid = versionguid,
				StageId = NewStageId,
				InstalledAppId = installedAppId,
				OldStageId = stageId
			};
			// A failed stage change is reported as an error; otherwise the changed stage is
			// returned under a success response.
			var changedStageInfo = await stageManager.ChangeStageAsync(arequest, stageChangeReq);
			if (changedStageInfo.Status == ResponseStatus.Failure)
			{
				return ActionResponse.CreateErrorResponse("error", changedStageInfo.Message);
			}
			return ActionResponse.CreateSuccessResponse("Stage Change Successfully", changedStageInfo);

		}
	}
}
