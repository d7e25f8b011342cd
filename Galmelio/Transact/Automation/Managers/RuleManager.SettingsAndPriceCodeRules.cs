/*
 * Reads tax-account, series and template settings, writes tag and contact-default changes for
 * automation rules, and starts re-evaluation of price code rules. Most lookups take the filter
 * already on the request, narrow it with AND conditions and a sort order, then pass it to the base
 * GetSingleAsync or GetListAsync, so the sort decides which match comes first. Series lookups
 * treat a stored 0 in the branch or lob column as a row that applies to any value. The refresh
 * entry points find the installed price-code-rules app and hand the work to the reminder manager
 * as a task. Each task walks rules in priority then currency order, calling
 * RefreshPriceCodeRulesAsync(request, rule, contactId) with 0 as the contact id on the all-rules
 * paths.
 */
using Galmelio.Transact.Automation;
using Galmelio.Transact.Automation.Entities;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.Transact.Taxes.Infos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Reminders.Managers;

namespace Galmelio.Transact.Automation.Managers
{
	internal partial class RuleManager : BaseManager
	{
		#region APIs

		/// <summary>
		/// Sets statusid to 2 on every tax account setting linked to the given ledger posting rule,
		/// in one parameterised update. GetTaxAccountAsync reads only status 1 rows, so these rows
		/// no longer come back from it. Any exception from the command propagates; otherwise
		/// success is returned whether or not a row matched.
		/// </summary>
		public async Task<ActionResponse> ChangeStatusByLedgerPostingRuleIdAsync(
		ActionRequest request, long LedgerPostingRuleId)
		{
			long ledgerpostingruleid = LedgerPostingRuleId;
			string sql = "update galmeliotransact_taxaccountsettings set statusid=2 where ledgerpostingruleid=@ledgerpostingruleid";
			List<Parameter> parameters = new List<Parameter>();
			parameters.Add(new Parameter("@ledgerpostingruleid", ledgerpostingruleid));
			var connection = GetConnectionAsync(request);
			IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
			var data = await _dbContext.ExecuteScalarAsync<string>(connection, sql, InstructionType.Text, parameters);
			return ActionResponse.CreateSuccessResponse();
		}

		/// <summary>
		/// Returns the newest active, status-1 tax account setting for one lob, tax group and
		/// journal type in the caller's branch. The branch comes from the identity's "branchid"
		/// setting, and a non-numeric value makes Convert.ToInt64 throw FormatException.
		/// </summary>
		public async Task<SelectResponse<TaxAccountSetting>> GetTaxAccountAsync(
		SelectRequest srequest, long LobId, long taxGroupId, int JournalTypeId)
		{
			// Starting from the request's own filter keeps any conditions the caller already set
			// and only narrows them.
			var exp = srequest.Filter();
			exp &= Exp.Eq(TaxAccountSetting.Property.LobId.ToString(), LobId);
			exp &= Exp.Eq(TaxAccountSetting.Property.TaxGroupId.ToString(), taxGroupId);
			exp &= Exp.Eq(TaxAccountSetting.Property.JournalTypeId.ToString(), JournalTypeId);
			exp &= Exp.Eq(TaxAccountSetting.Property.AppIsActive.ToString(), 1);
			exp &= Exp.Eq(TaxAccountSetting.Property.StatusId.ToString(), 1);
			exp &= Exp.Eq(TaxAccountSetting.Property.BranchId.ToString(), Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue.ToString()));
			// Sorting by LastUpdatedDate descending puts the most recently updated match first for
			// GetSingleAsync when several rows qualify.
			var sl = new SortList { new Sort("LastUpdatedDate", SortOrder.Descending) };
			srequest.SortBy(sl);
			srequest.Filter(exp);
			var obj = await base.GetSingleAsync<TaxAccountSetting>(srequest);
			return obj;
		}

		/// <summary>
		/// Finds the newest active series setting. The group comes from the installed app when it
		/// is found; lob and journal type are filtered only when non-zero. Example: LobId 0,
		/// JournalTypeId 5, BranchId 12 matches journal type 5, branch 12 or 0, and any lob.
		/// </summary>
		public async Task<SelectResponse<SeriesSetting>> GetSeriesSettingAsync(
		SelectRequest Req, long LobId, int JournalTypeId, long BranchId, long InstallesAppId)
		{
			var manager = DependencyConfig.Resolve<IAppManager>();
			var installedappinfo = await manager.GetInstalledAppAsync(Req, InstallesAppId);
			var exp = Req.Filter();
			// The 0 entry admits rows stored with branch 0 next to branch-specific ones. Order is
			// by date only, so a newer branch-0 row comes before an older branch-12 row.
			List<long> li = new List<long>();
			li.Add(BranchId);
			li.Add(0);
			// If the installed app is not found, no group condition is added and every group can
			// match.
			if (installedappinfo.Result != null)
				exp &= Exp.Eq(SeriesSetting.Property.GroupId.ToString(), installedappinfo.Result.GroupId);
			if (LobId != 0)
				exp &= Exp.Eq(SeriesSetting.Property.LobId.ToString(), LobId);
			if (JournalTypeId != 0)
				exp &= Exp.Eq(SeriesSetting.Property.JournalTypeId.ToString(), JournalTypeId);
			exp &= Exp.In(SeriesSetting.Property.BranchId.ToString(), li);
			exp &= Exp.Eq(SeriesSetting.Property.AppIsActive.ToString(), 1);
			Req.SortBy(new SortList { new Sort("LastUpdatedDate", SortOrder.Descending) });
			Req.Filter(exp);
			var objInfo = await base.GetSingleAsync<SeriesSetting>(Req);
			return objInfo;
		}

		[SelectMethod(AppName = "transact", MethodName = "getseriessettings", ModuleName = "seriessettings", PackageName = "galmelio", ApiName = "getseriessettings", Description = "getseriessettings", UniqueName = "galmelio_transact_seriessettings_getseriessettings", ParamName1 = "lobid", ParamName2 = "branchid", ParamName3 = "installedappid")]
		public async Task<SelectResponse<List<SeriesSetting>>> GetSeriesSettingsAsync(
		SelectRequest request, long LobId, long BranchId, long InstalledAppId)
		{
			// Lists active series settings for one installed app where lob and branch each equal
			// the given id or 0.
			Exp exp = request.Filter();
			long[] BranchIds = { 0, BranchId };
			long[] LobIds = { 0, LobId };
			exp &= Exp.Eq(SeriesSetting.Property.InstalledAppId.ToString(), InstalledAppId);
			exp &= Exp.In(SeriesSetting.Property.LobId.ToString(), LobIds);
			exp &= Exp.In(SeriesSetting.Property.BranchId.ToString(), BranchIds);
			exp &= Exp.Eq(SeriesSetting.Property.AppIsActive.ToString(), 1);
			request.Filter(exp);
			// Sorting lob then branch descending puts the most specific rows first when ids are
			// above zero. Example: LobId 3, BranchId 7 orders (3,7), (3,0), (0,7), (0,0).
			request.SortBy(new SortList { new Sort("LobId", SortOrder.Descending), new Sort("BranchId", SortOrder.Descending) });
			return await base.GetListAsync<SeriesSetting>(request);
		}

		[SelectMethod(AppName = "transact", MethodName = "getseriessettingsbypaymentmode", ModuleName = "seriessettings", PackageName = "galmelio", ApiName = "getseriessettingsbypaymentmode", Description = "getseriessettingsbypaymentmode", UniqueName = "galmelio_transact_seriessettings_getseriessettingsbypaymentmode", ParamName1 = "lobid", ParamName2 = "branchid", ParamName3 = "installedappid", ParamName4 = "paymentmodeid")]
		public async Task<SelectResponse<List<SeriesSetting>>> GetSeriesSettingsByPaymentModeAsync(
		SelectRequest request, long LobId, long BranchId, long InstalledAppId, int PaymentModeId)
		{
			// Same matching as GetSeriesSettingsAsync, but also requires the payment mode.
			Exp exp = request.Filter();
			long[] BranchIds = { 0, BranchId };
			long[] LobIds = { 0, LobId };
			exp &= Exp.Eq(SeriesSetting.Property.InstalledAppId.ToString(), InstalledAppId);
			exp &= Exp.In(SeriesSetting.Property.LobId.ToString(), LobIds);
			exp &= Exp.In(SeriesSetting.Property.BranchId.ToString(), BranchIds);
			exp &= Exp.Eq(SeriesSetting.Property.PaymentModeId.ToString(), PaymentModeId);
			exp &= Exp.Eq(SeriesSetting.Property.AppIsActive.ToString(), 1);
			request.Filter(exp);
			request.SortBy(new SortList { new Sort("LobId", SortOrder.Descending), new Sort("BranchId", SortOrder.Descending) });
			var result = await base.GetListAsync<SeriesSetting>(request);
			// When no row has this payment mode, the lookup is repeated through
			// GetSeriesSettingsAsync on the same request, without a payment mode condition of its
			// own.
			if (result.Result.Count == 0)
			{
				return await GetSeriesSettingsAsync(request, LobId, BranchId, InstalledAppId);
			}
			return result;
		}





		// Template Setting

		[ActionMethod(ApiName = "GetTemplateSetting", AppName = "transact", Description = "GetTemplateSetting", UniqueName = "unibase_transact_gettemplatesetting", MethodName = "gettemplatesetting", ModuleName = "automationrules", PackageName = "galmelio", ParamName1 = "installedappid", ParamName2 = "branchid", ParamName3 = "lobid")]
		public async Task<SelectResponse<TemplateSetting>> GetTemplateSettingAsync(
		SelectRequest request, long InstalledAppId, long BranchId, long LobId)
		{
			// This filter starts fresh rather than from request.Filter(), so the Filter call below
			// replaces the caller's filter. Lob and branch must match exactly with no 0 fallback,
			// and the group id is fixed at 1.
			Exp exp = Exp.Eq(TemplateSetting.Property.LobId.ToString(), LobId);
			exp &= Exp.Eq(TemplateSetting.Property.BranchId.ToString(), BranchId);
			exp &= Exp.Eq(TemplateSetting.Property.InstalledAppId.ToString(), InstalledAppId);
			exp &= Exp.Eq(TemplateSetting.Property.GroupId.ToString(), 1);
			exp &= Exp.Eq(TemplateSetting.Property.AppIsActive.ToString(), 1);
			request.SortBy(new SortList { new Sort("LastUpdatedDate", SortOrder.Descending) });
			request.Filter(exp);
			return await base.GetSingleAsync<TemplateSetting>(request);
		}

		[ActionMethod(ApiName = "update automation rule tags", AppName = "transact", Description = "update rule tags", UniqueName = "galmelio_transact_automation_updatetagsdetailsbytags", MethodName = "updateruletagsdetailsbytags", ModuleName = "rules", PackageName = "unibase", ParamName1 = "includedtags", ParamName2 = "excludedtags", ParamName3 = "lobids", ParamName4 = "pkid", ParamName5 = "installedappid")]
		public async Task<ActionResponse> UpdateRuleTagAsync(ActionRequest arequest, string IncludedTags, string ExcludedTags, string LobIds, long PKId, long InstalledAppId)
		{
			// Writes included and excluded tags onto one rule row. The rule table is chosen from
			// the installed app's unique id. If the app is not found, nothing is saved but the
			// success message is still returned.
			SelectRequest srequest = SelectRequest.FromRequest(arequest);
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			var _appManager = DependencyConfig.Resolve<IAppManager>();

			string TableName = "";
			string PK_ColumnName = "";

			// Commit and rollback run only when this call started the transaction, so a caller
			// that already holds one keeps control of it.
			using (var requestTrans = await arequest.BeginTransactionAsync())
			{
				var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, InstalledAppId);
				if (InstalledAppInfo.Result != null)
				{
					string AppUniqueId = InstalledAppInfo.Result.UniqueId;
					// Comma lists are stored pipe-separated, e.g. "a,b,c" becomes "a|b|c". A null
					// tag string throws here, before anything is saved.
					parameters.Add("includedtags", IncludedTags.Replace(',', '|'));
					parameters.Add("excludedtags", ExcludedTags.Replace(',', '|'));
					// Rules of the price-code-rules app get no taglobids value; every other app
					// also has its lob list written.
					if (AppUniqueId == "Galmelio_Extension_Transact_PriceCodeRules_App_PriceCodeRules")
					{
					}
					else
						parameters.Add("taglobids", LobIds.Replace(',', '|'));
					// Four app unique ids each map to one rule table and its key column.
					if (AppUniqueId == "Galmelio_Extension_Transact_PaymentTermRules_App_PaymentTermRules")
					{
						TableName = "galmeliotransact_paymenttermrules";
						PK_ColumnName = "paymenttermruleid";
					}
					else if (AppUniqueId == "Galmelio_Extension_Transact_OrderApprovalRules_App_OrderApprovalRules")
					{
						TableName = "galmeliotransact_orderapprovalrules";
						PK_ColumnName = "orderapprovalruleid";
					}
					else if (AppUniqueId == "Galmelio_Extension_Transact_CreditLimitRule_App_CreditLimitRule")
					{
						TableName = "galmeliotransact_creditrules";
						PK_ColumnName = "creditruleid";
					}
					else if (AppUniqueId == "Galmelio_Extension_Transact_PriceCodeRules_App_PriceCodeRules")
					{
						TableName = "galmeliotransact_pricecoderules";
						PK_ColumnName = "pricecoderuleid";
					}
					// With IsNewEntity false and Id set to PKId, the save targets the existing row
					// keyed by PK_ColumnName, writing only the columns in parameters.
					EntityOptions options = new EntityOptions
					{
						Id = PKId,
						IsNewEntity = false,
						TableName = TableName,
						PkColumn = PK_ColumnName
					};

					var res = await _repository.SaveAsync(arequest, options, parameters);
					// On failure the local transaction is rolled back and the repository message
					// is returned under error code "1".
					if (res.Status == ResponseStatus.Failure)
					{
						if (requestTrans.StartedLocal)
							await arequest.RollbackTransactionAsync();
						return ActionResponse.CreateErrorResponse("1", res.Message);
					}
				}
				if (requestTrans.StartedLocal)
					await arequest.CommitTransactionAsync();
			}
			return ActionResponse.CreateSuccessResponse("Tags Updated Successfully");
		}


		[ActionMethod(ApiName = "updatepricecoderulecontact", AppName = "transact", Description = "updatepricecoderulecontact", UniqueName = "galmelio_transact_updatepricecoderulecontact", MethodName = "updatepricecoderulecontact", ModuleName = "automationrules", PackageName = "galmelio")]
		public async Task<ActionResponse> UpdatePriceCodeRuleContactAsync(ActionRequest request, Galmelio.Transact.PriceLists.Requests.ContactDefault model)
		{
			// When IsPriceCodeAutomated is 0, the contact default row is deleted. Otherwise its
			// price code fields are updated, with manualpricecode forced to false and the user and
			// UTC time stamped.
			var sreq = SelectRequest.FromRequest(request);
			Dictionary<string, object> _values = new Dictionary<string, object>();
			var dbcon = DependencyConfig.Resolve<IDbContext>();
			long ContactDefaultId = model.ContactDefaultId;
			long ContactId = Convert.ToInt64(model.ContactId);

			if (model.IsPriceCodeAutomated == 0)
			{
				await _repository.DeleteAsync<ContactDefaultEntity>(request, ContactDefaultId);
			}
			else
			{
				_values = new Dictionary<string, object>
					   {
						   { "lastupdatedby", request.Identity.UserId },
						   { "lastupdateddate", DateTime.UtcNow },
						   { "ispricecodeexcluded", model.IsPriceCodeExcluded },
						   { "manualpricecode", false },
						   { "ispricecodeautomated", model.IsPriceCodeAutomated },
						   { "pricecodeid", model.PriceCodeId },
						   { "pricecoderuleid", model.PriceCodeRuleId },
						   { "lobid", model.LobId }
					   };
				// The update's where clause builds on the request's filter, so any condition the
				// request carries also limits which rows change.
				var exp = sreq.Filter();
				exp &= Exp.Eq("ContactDefaultId", ContactDefaultId);
				var result = new Unibase.Data.Sql.Update("GalmelioTransact_ContactDefault").Values(_values).Where(exp);
				var res = await _repository.ExecuteAsync(request, result);
				if (res.Status == ResponseStatus.Failure)
				{
					return ActionResponse.CreateErrorResponse("1", res.Message);
				}
			}
			return ActionResponse.CreateSuccessResponse("Price Code Rule Contact Updated Successfully");

		}

		[ActionMethod(ApiName = "refresh pricecoderules", AppName = "transact", Description = "refresh pricecoderules", UniqueName = "galmelio_transact_refreshpricecoderules", MethodName = "refreshpricecoderules", ModuleName = "automationrules", PackageName = "galmelio")]
		public async Task<ActionResponse> RefreshPriceCodeRulesAsync(ActionRequest request)
		{
			// Looks up the price-code-rules app by its unique id. Only when it is installed is the
			// full refresh run through RunUnibaseTaskAsync, titled and tied to that app's id. The
			// success message is returned either way.
			SelectRequest srequest = SelectRequest.FromRequest(request);
			var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
			var _appManager = DependencyConfig.Resolve<IAppManager>();
			var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_PriceCodeRules_App_PriceCodeRules");
			if (InstalledAppInfo.Result != null)
			{
				await _reminderManager.RunUnibaseTaskAsync(request, "All Price Code Rules ReConfigure", async () => await RefreshAllPriceCodeRulesAsync(request), true, InstalledAppInfo.Result.InstalledAppId);
			}
			return ActionResponse.CreateSuccessResponse("Price Code Rules ReConfigured Successfully");
		}

		public async Task<ActionResponse> RefreshAllPriceCodeRulesAsync(ActionRequest request)
		{
			SelectRequest srequest = SelectRequest.FromRequest(request);
			// Rules are fetched priority ascending, then currency ascending. Each is awaited in
			// turn, so rules are processed strictly in that order.
			srequest.SortBy(new SortList { new Sort("PriorityId", SortOrder.Ascending), new Sort("CurrencyId", SortOrder.Ascending) });
			var rulesList = await GetPriceCodeRulesAsync(srequest);
			foreach (var rule in rulesList.Result)
			{
				// Passing 0 as the contact id is how this all-rules path calls the per-rule
				// refresh.
				await RefreshPriceCodeRulesAsync(request, rule, 0);
			}
			return ActionResponse.CreateSuccessResponse("Price Code Rules ReConfigured Successfully");
		}

		[ActionMethod(ApiName = "refresh pricecoderule", AppName = "transact", Description = "refresh pricecoderule", UniqueName = "galmelio_transact_refreshpricecoderule", MethodName = "refreshpricecoderule", ParamName1 = "pricecoderuleid", ModuleName = "automationrules", PackageName = "galmelio")]
		public async Task<ActionResponse> RefreshPriceCodeRuleAsync(ActionRequest request, long PriceCodeRuleId)
		{
			// Loads the rule first so its name can title the task. If the rule or the app is
			// missing, no task runs and success is still returned.
			SelectRequest srequest = SelectRequest.FromRequest(request);
			var _appManager = DependencyConfig.Resolve<IAppManager>();
			var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
			SelectResponse<PriceCodeRule> ruleInfo = await GetPriceCodeRuleAsync(srequest, PriceCodeRuleId);
			if (ruleInfo.Result != null)
			{
				var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_PriceCodeRules_App_PriceCodeRules");
				if (InstalledAppInfo.Result != null)
				{
					// The rule id is passed to the task runner as well as the app id.
					await _reminderManager.RunUnibaseTaskAsync(request, $"Price Code Rule '{ruleInfo.Result.PriceCodeRuleName}' ReConfigure", async () => await RefreshPriceCodeRulesAsync(request, ruleInfo.Result, 0), true, InstalledAppInfo.Result.InstalledAppId, PriceCodeRuleId);
				}
			}
			return ActionResponse.CreateSuccessResponse("Price Code Rule ReConfigured Successfully");
		}

		[ActionMethod(ApiName = "refresh pricecoderule by contact and lob", AppName = "transact", Description = "refresh pricecoderule by contact and lob", UniqueName = "galmelio_transact_refreshpricecoderulebycontactandlob", MethodName = "refreshpricecoderulebycontactandlob", ParamName1 = "contactid", ParamName2 = "lobid", ModuleName = "automationrules", PackageName = "galmelio")]
		public async Task<ActionResponse> RefreshPriceCodeRuleByContactAndLobAsync(ActionRequest request, long ContactId, long LobId)
		{
			// LobId 0 adds no lob condition, so every rule is refreshed for the contact. Example:
			// ContactId 55, LobId 0 refreshes all rules for contact 55, while LobId 4 refreshes
			// only rules with lobid 4.
			SelectRequest srequest = SelectRequest.FromRequest(request);
			if (LobId != 0)
			{
				Exp exp = Exp.Eq("lobid", LobId);
				srequest.Filter(exp);
			}
			srequest.SortBy(new SortList { new Sort("PriorityId", SortOrder.Ascending), new Sort("CurrencyId", SortOrder.Ascending) });
			var rulesInfo = await GetPriceCodeRulesAsync(srequest);
			// A null result skips the loop and still reports success.
			if (rulesInfo.Result != null)
			{
				foreach (var rule in rulesInfo.Result)
				{
					await RefreshPriceCodeRulesAsync(request, rule, ContactId);
				}
			}
			return ActionResponse.CreateSuccessResponse("Price Code Rule ReConfigured Successfully");
		}
		#endregion
		#region Functions

		#endregion
	}
}
