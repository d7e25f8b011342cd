/*
 * Serves payment-mode data for the payments module through three select endpoints and one action,
 * each registered by its attribute. One select lists recent cheque payments for one contact whose
 * stage status is 5. It builds SQL with the Select builder and reads rows back as JSON through
 * GetJsonAsync. Two autocomplete selects read galmeliotransact_paymentmodes into a DataTable and
 * turn each row, except the one named MultiplePayments, into an option. The action rewrites the
 * ten built-in payment modes inside one transaction, links each to payment and receipt journal
 * type ids found by system name, and keeps the table's id sequence in step with those fixed ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Web;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Core.Helpers;
using Unibase.Platform.Files;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Entities;

using va = Unibase.Core.Helpers.AutoComplete;
using sl = Unibase.Data.Sorting;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.Transact.Payments.Managers
{
	internal partial class PaymentManager : BaseManager,IPaymentManager{

		/// <summary>
		/// Returns at most five distinct payments made by the given contact with payment mode 2,
		/// which the refresh table below names Cheque, and stage status id 5. Only payments whose
		/// journal date falls in the last six months count.
		/// </summary>
		[SelectMethod(ApiName= "getreturnedchequesbyspocid", ParamName1 = "spocid", AppName = "transact", Description = "getreturnedchequesbyspocid", UniqueName = "galmelio_transact_payments_getreturnedchequesbyspocid", MethodName = "getreturnedchequesbyspocid", ModuleName = "payments", PackageName = "galmelio")]
		public async Task<SelectResponse<List<Payment>>> GetReturnedChequesBySpocIdAsync(SelectRequest srequest,long OrganizationId){
			var infoList = new SelectResponse<List<Payment>>();
			// The window runs from the same day six months back up to today at midnight. AddMonths
			// clamps the day to the target month's length.
			DateTime ToDate = DateTime.Today;
			DateTime FromDate = ToDate.AddMonths(-6);
			var exp = Exp.Eq("p.contactid",OrganizationId);
			exp &= Exp.Eq("p.paymentmodeid",2);
			exp &= Exp.Eq("ss.refstatusid" ,5);
			exp &= Exp.Between("j.journaldate",FromDate,ToDate);
			// The refno CASE turns a '0' reference into 'NA'. The aliases paymentdate and
			// paymentno give the journal date and number the names the Payment list is read with.
			var Cols = new string[] { "p.paymentid", "p.paymentmodeid", "pm.paymentmodename", "c.contactname", "p.contactid", "CASE WHEN j.refno::text <> '0'::text THEN j.refno ELSE 'NA' END AS refno", "j.journaldate as paymentdate", "j.journalno as paymentno", "j.totalamount", "j.refdate","c_orgc.contactname as orgcontactname","ss.refstatusid" };
			// Every join is inner, so a payment lacking a journal, contact, org contact, mode,
			// stage or stage status row is left out rather than returned with nulls.
			var select = new Select()
				.From("GalmelioTransact_Payments p")
				.InnerJoin("galmeliotransact_journals j",Exp.EqColumns("j.journalid","p.paymentid"))
				.InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "p.contactid"))
				.InnerJoin("galmeliocrm_contacts c_orgc", Exp.EqColumns("c_orgc.contactid", "p.orgcontactid"))
				.InnerJoin("galmeliotransact_paymentmodes pm", Exp.EqColumns("pm.paymentmodeid", "p.paymentmodeid"))
				.InnerJoin("unibase_stages s",Exp.EqColumns("s.stageid","p.stageid"))
				.InnerJoin("unibase_stagestatus ss",Exp.EqColumns("ss.stagestatusid","s.stagestatusid"))
				.Where(exp)
				.Distinct()
				.Columns(Cols)
				.Top(5)
				.OrderBy("journaldate", false);


			// Replaces any sort the caller sent with PaymentDate descending, so the caller cannot
			// reorder the five rows.
			srequest.SortBy(new sl::SortList() { new sl::Sort("PaymentDate", Unibase.Data.Enums.SortOrder.Descending) });
			// The built query text and its bound parameters go to GetJsonAsync through the
			// options, and DefaultSort names the aliased date column.
			var options = new SelectOptions() { DefaultSort = "paymentdate", Parameters = select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()), Query = select.ToString(), __TableName = ""};
			var Payments_Json = await GetJsonAsync(srequest, "" , options);
			// Deserialization runs only when data came back. Otherwise Result stays null rather
			// than an empty list.
			if (Payments_Json.Result.Data != "")
			{
				// Case-insensitive matching lets lower-case column names such as paymentdate bind
				// to Payment properties that differ only in case.
				var payments = JsonSerializer.Deserialize<List<Payment>>(Payments_Json.Result.Data, new JsonSerializerOptions() { PropertyNameCaseInsensitive=true});
				infoList.Result = new List<Payment>();
				infoList.Result.AddRange(payments);
			}
			var dt = new SelectResponse<List<Payment>>();
            dt.Result = infoList.Result;
			return dt;
		}

		/// <summary>
		/// Autocomplete over all payment modes, optionally filtered by a name fragment. The
		/// authtoken parameter is accepted but not read here.
		/// </summary>
		[SelectMethod(ApiName= "get paymentmode autocomplete", AppName = "transact", Description = "get paymentmode autocomplete", UniqueName = "galmelio_transact_payments_getpaymentmodesautocomplete", MethodName = "paymentmodeautcomplete", ModuleName = "payments", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
		public async Task<SelectResponse<List<va::Option>>> GetPaymentModesAutoCompleteAsync(SelectRequest request,string term,string authtoken)
		{
			var paymentModeParams = new List<Parameter>();
			var select = new Unibase.Data.Sql.Select();
			// The literal "undefined" is treated like an empty term, so both list every mode.
			if (!string.IsNullOrEmpty(term) && term != "undefined")
			{
				// Spaces are stripped before matching. For example, "Debit Card" becomes
				// "DebitCard" and is sent as "%DebitCard%".
				term = term.Replace(" ", "");
				Exp exp = Exp.Like("paymentmodename", term);
				select = new Unibase.Data.Sql.Select()
					  .Columns("paymentmodeid")
					  .Columns("paymentmodename")
					  .From("galmeliotransact_paymentmodes")
					  .Where(exp);
				// The wildcard-wrapped term is supplied as @paymentmodename for the LIKE
				// condition.
				paymentModeParams.Add(new Parameter("@paymentmodename","%"+term+"%"));
			}
			else
			{
				select = new Unibase.Data.Sql.Select()
					  .Columns("paymentmodeid")
					  .Columns("paymentmodename")
					  .From("galmeliotransact_paymentmodes");
			}
			var dt = await GetDataTableAsync(request, select, paymentModeParams);
			var tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
			var json = JsonSerializer.Serialize(tabledata);
			var options = new List<va::Option>();
			var model = new List<AutoCompletePropertyAsync>();
			// Column 0 is the id and column 1 the name, matching the order of the two Columns
			// calls.
			foreach (DataRow dr in dt.Rows)
			{
				// The MultiplePayments mode is never offered as a choice.
				if (dr[1].ToString() != "MultiplePayments")
				{
					var autocompletes = new AutoCompletePropertyAsync()
					{
						AutoCompleteIdColumn = (int)dr[0],
						AutoCompleteTextColumn = dr[1].ToString()
					};
					model.Add(autocompletes);
				}
			}
			// The placeholder appears only when the query returned no rows. If the only row is
			// MultiplePayments, which is skipped, the list is simply empty. Each option gets the
			// name twice and the id as a string.
			if (dt.Rows.Count > 0) options = model.Select(row => new va::Option(row.AutoCompleteTextColumn, row.AutoCompleteTextColumn, row.AutoCompleteIdColumn.ToString())).ToList();
			else{
				options.Add(new va::Option("No item found", "", ""));
			}
			var autoCompleteoption = new SelectResponse<List<va::Option>>()
			{
				Result = options
			};
			return autoCompleteoption;
		}

		/// <summary>
		/// Autocomplete whose list depends on an already chosen mode when paying with multiple
		/// modes. The term and authtoken parameters are accepted but not used in the query.
		/// </summary>
		[SelectMethod(ApiName= "get new paymentmode autocomplete", AppName = "transact", Description = "get new paymentmode autocomplete", UniqueName = "galmelio_transact_payments_getnewpaymentmodesautocomplete", MethodName = "newpaymentmodeautcomplete", ModuleName = "payments", PackageName = "galmelio", ParamName1 = "paymentmodeid", ParamName2 = "ismultipaymentmode", ParamName3 = "term", ParamName4 = "authtoken")]
		public async Task<SelectResponse<List<va::Option>>> _GetPaymentModesAutoCompleteAsync(SelectRequest request,int paymentModeId,bool isMultiPaymentMode,string term,string authtoken)
		{
			var paymentModeParams = new List<Parameter>();
			var select = new Unibase.Data.Sql.Select();
			// Negating the equality keeps every mode except id 2, Cheque.
			var excludeChequeExp = !Exp.Eq("paymentmodeid",2);
			// The @paymentmodeid value 2 is added in every branch, including the branches whose
			// query has no condition.
			paymentModeParams.Add(new Parameter("@paymentmodeid",2));
			if (isMultiPaymentMode) {
				// Any chosen mode from 1 to 10 other than 2 hides Cheque. Choosing Cheque (2)
				// offers only Cheque. Any other id, such as 0 for nothing chosen yet, offers all
				// modes.
				if (paymentModeId == 1 || paymentModeId == 3 || paymentModeId == 4 || paymentModeId == 5 || paymentModeId == 6 || paymentModeId == 7 || paymentModeId == 8 || paymentModeId == 9 || paymentModeId == 10)
				{
					select = new Unibase.Data.Sql.Select()
					  .Columns("paymentmodeid")
					  .Columns("paymentmodename")
					  .From("galmeliotransact_paymentmodes")
					  .Where(excludeChequeExp);
				}
				else if (paymentModeId == 2)
				{
					select = new Unibase.Data.Sql.Select()
					  .Columns("paymentmodeid")
					  .Columns("paymentmodename")
					  .From("galmeliotransact_paymentmodes")
					  .Where("paymentmodeid", 2);
				}
				else
				{
					select = new Unibase.Data.Sql.Select()
					  .Columns("paymentmodeid")
					  .Columns("paymentmodename")
					  .From("galmeliotransact_paymentmodes");
				}
			}
			else
            {
				// When the payment is not multi-mode, every mode is listed regardless of
				// paymentModeId.
				select = new Unibase.Data.Sql.Select()
					  .Columns("paymentmodeid")
					  .Columns("paymentmodename")
					  .From("galmeliotransact_paymentmodes");
			}
			var dt = await GetDataTableAsync(request, select, paymentModeParams);
			var tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
			var json = JsonSerializer.Serialize(tabledata);
			var options = new List<va::Option>();
			var model = new List<AutoCompletePropertyAsync>();
			foreach (DataRow dr in dt.Rows)
			{
				// As in the single-mode autocomplete, MultiplePayments is dropped after the query,
				// so it never shows in any branch.
				if (dr[1].ToString() != "MultiplePayments")
				{
					var autocompletes = new AutoCompletePropertyAsync()
					{
						AutoCompleteIdColumn = (int)dr[0],
						AutoCompleteTextColumn = dr[1].ToString()
					};
					model.Add(autocompletes);
				}
			}
			if (dt.Rows.Count > 0) options = model.Select(row => new va::Option(row.AutoCompleteTextColumn, row.AutoCompleteTextColumn, row.AutoCompleteIdColumn.ToString())).ToList();
			else{
				options.Add(new va::Option("No item found", "", ""));
			}
			var autoCompleteoption = new SelectResponse<List<va::Option>>()
			{
				Result = options
			};
			return autoCompleteoption;
		}

		/// <summary>
		/// Rewrites the ten built-in payment modes so each keeps its fixed id, its name and unique
		/// key, and its payment and receipt journal types.
		/// </summary>
		[ActionMethod(ApiName = "refresh payment modes", AppName = "transact", Description = "refresh payment modes", UniqueName = "galmelio_transact_payments_refreshpaymentmodes", MethodName = "refreshpaymentmodes", ModuleName = "payments", PackageName = "galmelio")]
		public async Task<ActionResponse> RefreshPaymentModesAsync(ActionRequest request)
		{
			// The transaction wraps every delete, update and insert below. The using declaration
			// disposes it when the method returns.
			using var requestTrans = await request.BeginTransactionAsync();
			var srequest = SelectRequest.FromRequest(request);
			var appManager = DependencyConfig.Resolve<IAppManager>();
			var appUniqueId = "Galmelio_Extension_Transact_JournalTypes_App_JournalTypes";
			var installedAppInfo = await appManager.GetInstalledAppAsync(srequest, appUniqueId);
			// If the journal types app is not installed, the modes are saved with installedappid
			// 0.
			long installedAppId = 0;
			if (installedAppInfo.Result != null)
			{
				installedAppId = installedAppInfo.Result.InstalledAppId;
			}

			// Journal types are refreshed before the loop, which looks their ids up by system
			// name.
			var journalTypesList = await voucherManager.RefreshTypesAsync(request);

			// Each PaymentModes and JournalTypes enum name becomes a string key. The journal keys
			// are matched against galmeliotransact_journaltypes.systemname.
			var paymentmodes = (from j in new[]{new { PaymentModeId = 1, PaymentModeName = "Cash", UniqueKey = PaymentModes.Cash.ToString(), PaymentJournalTypeKey = JournalTypes.CashPayment.ToString(), ReceiptJournalTypeKey = JournalTypes.CashReceipt.ToString() },
												  new{PaymentModeId = 2, PaymentModeName = "Cheque", UniqueKey = PaymentModes.Cheque.ToString(), PaymentJournalTypeKey = JournalTypes.ChequePayment.ToString(), ReceiptJournalTypeKey = JournalTypes.ChequeReceipt.ToString()},
												  new {PaymentModeId = 3, PaymentModeName = "Online", UniqueKey=PaymentModes.Online.ToString(),PaymentJournalTypeKey = JournalTypes.OnlinePayment.ToString(), ReceiptJournalTypeKey = JournalTypes.OnlineReceipt.ToString()},
												  new{PaymentModeId = 4, PaymentModeName = "NEFT", UniqueKey=PaymentModes.Neft.ToString(),PaymentJournalTypeKey = JournalTypes.NeftPayment.ToString(), ReceiptJournalTypeKey = JournalTypes.NeftReceipt.ToString() },
												  new {PaymentModeId = 5, PaymentModeName = "RTGS", UniqueKey=PaymentModes.Rtgs.ToString(),PaymentJournalTypeKey = JournalTypes.RtgsPayment.ToString(), ReceiptJournalTypeKey = JournalTypes.RtgsReceipt.ToString()},
												  new{PaymentModeId = 6, PaymentModeName = "Fund Transfer", UniqueKey=PaymentModes.FundTransfer.ToString(),PaymentJournalTypeKey = JournalTypes.FundTransferPayment.ToString(), ReceiptJournalTypeKey = JournalTypes.FundTransferReceipt.ToString() },
												  new{PaymentModeId = 7, PaymentModeName = "Adjustment", UniqueKey = PaymentModes.Adjustment.ToString(),PaymentJournalTypeKey = JournalTypes.PaymentAdjustment.ToString(), ReceiptJournalTypeKey = JournalTypes.ReceiptAdjustment.ToString()},
												  new{PaymentModeId = 8, PaymentModeName = "UPI",UniqueKey = PaymentModes.Upi.ToString(), PaymentJournalTypeKey = JournalTypes.UPIPayments.ToString(), ReceiptJournalTypeKey = JournalTypes.UPIReceipt.ToString()},
												  new {PaymentModeId = 9, PaymentModeName = "Debit/Credit Card",UniqueKey = PaymentModes.Cards.ToString() ,PaymentJournalTypeKey = JournalTypes.CardPayment.ToString(), ReceiptJournalTypeKey = JournalTypes.CardReceipt.ToString()},
												  new{PaymentModeId = 10, PaymentModeName = "MultiplePayments",UniqueKey = PaymentModes.MultiplePayments.ToString(), PaymentJournalTypeKey = JournalTypes.MultiplePayments.ToString(), ReceiptJournalTypeKey = JournalTypes.MultipleReceipts.ToString()}
												}
									select j).ToList();
			foreach (var paymentmode in paymentmodes)
			{
				var _dbContext = DependencyConfig.Resolve<IDbContext>();
				ConnectionInfo connection = GetConnectionAsync(request);
				var dparams = new List<Parameter>();
				dparams.Add(new Parameter("@paymentmodename", paymentmode.PaymentModeName));
				// Deleting by name first decides which path runs below. If a row with id 1 is
				// named Cash, it is deleted, the lookup by id finds nothing and the row is
				// inserted again. If id 1 holds a different name, that row survives and is updated
				// to Cash.
				var dsql = "DELETE FROM galmeliotransact_paymentmodes WHERE paymentmodename=@paymentmodename";
				await _dbContext.ExecuteAsync(connection, dsql, Unibase.Data.Enums.InstructionType.Sql, dparams);

				var paymentParams = new List<Parameter>();
				var pjparam = new List<Parameter>();
				var rjparam = new List<Parameter>();
				var selectPJournalType = new Select()
								  .Columns("journaltypeid")
								  .From("galmeliotransact_journaltypes")
								  .Where("systemname", paymentmode.PaymentJournalTypeKey);
				pjparam.Add(new Parameter("@systemname", paymentmode.PaymentJournalTypeKey));
				var selectRJournalType = new Select()
								  .Columns("journaltypeid")
								  .From("galmeliotransact_journaltypes")
								  .Where("systemname", paymentmode.ReceiptJournalTypeKey);
				rjparam.Add(new Parameter("@systemname", paymentmode.ReceiptJournalTypeKey));
				var pjournaltypedt = await GetDataTableAsync(srequest, selectPJournalType,pjparam);
				var rjournaltypedt = await GetDataTableAsync(srequest, selectRJournalType,rjparam);
				// Both journal types must exist. If either lookup is empty, this mode is neither
				// updated nor inserted in this pass.
				if (pjournaltypedt.Rows.Count > 0 && rjournaltypedt.Rows.Count > 0)
				{
					// Only the first matching journal type is used if a system name repeats. The
					// int cast needs a 32-bit id column.
					var paymentJournalTypeId = (int)pjournaltypedt.Rows[0]["journaltypeid"];
					var receiptJournalTypeId = (int)rjournaltypedt.Rows[0]["journaltypeid"];
					var select = new Unibase.Data.Sql.Select()
						  .Columns("paymentmodeid")
						  .From("galmeliotransact_paymentmodes")
						  .Where("paymentmodeid", paymentmode.PaymentModeId);
					paymentParams.Add(new Parameter("@paymentmodeid", paymentmode.PaymentModeId));
					var paymentModeDt = await GetDataTableAsync(srequest, select, paymentParams);
					if (paymentModeDt.Rows.Count > 0)
					{
						// At most one row matches a single id, so this loop normally runs once. It
						// overwrites the name, key, journal links, system flag and app id.
						foreach (DataRow dr in paymentModeDt.Rows)
						{
							var update = new Update("galmeliotransact_paymentmodes");
							var parameters = new Dictionary<string, object>();
							parameters.Add("paymentmodeid", paymentmode.PaymentModeId);
							parameters.Add("paymentmodename", paymentmode.PaymentModeName);
							parameters.Add("uniquekey", paymentmode.UniqueKey);
							parameters.Add("paymentjournaltypeid", paymentJournalTypeId);
							parameters.Add("receiptjournaltypeid", receiptJournalTypeId);
							parameters.Add("issystemgenerated", true);
							parameters.Add("installedappid", installedAppId);

							update.Values(parameters).Where(Exp.Eq("paymentmodeid", paymentmode.PaymentModeId));

							var response = await _repository.ExecuteAsync(request, update);
						}
					}
					else
					{
						// The insert goes through the repository with IsIdentity set, so the
						// database may assign its own id instead of the wanted one.
						var isNewEntity = true;
						var options = new EntityOptions
						{
							Id = paymentmode.PaymentModeId,
							IsIdentity = true,
							IsNewEntity = isNewEntity,
							TableName = "galmeliotransact_paymentmodes",
							PkColumn = "paymentmodeid",
							IsExcludeFromAudit = false
						};

						var parameters = new Dictionary<string, object>();

						if (isNewEntity)
						{
							// The __IsNewEntity and __Id entries carry the entity options into the
							// parameter set as well.
							parameters.Add("__IsNewEntity", isNewEntity);
							parameters.Add("__Id", paymentmode.PaymentModeId);
						}
						parameters.Add("statusid", 1);
						parameters.Add("paymentmodeid", paymentmode.PaymentModeId);
						parameters.Add("paymentmodename", paymentmode.PaymentModeName);
						parameters.Add("uniquekey", paymentmode.UniqueKey);
						parameters.Add("paymentjournaltypeid", paymentJournalTypeId);
						parameters.Add("receiptjournaltypeid", receiptJournalTypeId);
						parameters.Add("issystemgenerated", true);
						parameters.Add("installedappid", installedAppId);

						var response = await _repository.SaveAsync(request, options, parameters);
						var result = response.Result as IDictionary<string, object>;
						// The saved row's id is read from the "_Id" entry of the dictionary the
						// repository returns.
						var pid = Convert.ToInt32(result["_Id"]);

						// When the identity column gave a different id, the row is renumbered. For
						// example, if the sequence hands out 11 for Cash, row 11 is updated to id
						// 1.
						if (pid != paymentmode.PaymentModeId)
						{
							var pparams = new List<Parameter>();
							pparams.Add(new Parameter("@paymentmodeid", paymentmode.PaymentModeId));
							pparams.Add(new Parameter("@pid", pid));
							string sql = "update galmeliotransact_paymentmodes set paymentmodeid=@paymentmodeid WHERE paymentmodeid=@pid";

							int returnvalue = await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Sql, pparams);
						}
					}
				}

				// Resets the PostgreSQL sequence to the table's current highest id with is_called
				// true, so the next generated id is one above it. It runs after every mode,
				// keeping later inserts in step with the ids forced above.
				string updateSeq = "select setval('galmeliotransact_paymentmodes_paymentmodeid_seq',(select max(paymentmodeid) from galmeliotransact_paymentmodes),true)";
				await _dbContext.ExecuteAsync(connection, updateSeq, Unibase.Data.Enums.InstructionType.Sql, null);
			}
			// The commit happens only when this call started the transaction. A transaction begun
			// by a caller is left for that caller to commit.
			if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
			return ActionResponse.CreateSuccessResponse("PaymentModes Refreshed Successfully", null);
		}
	}
}
