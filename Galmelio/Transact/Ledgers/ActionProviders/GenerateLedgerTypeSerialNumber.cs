/*
 * Assigns a series-derived code to an existing ledger type row as a form action. ExecuteAsync
 * reads the ledger type id, its key type and a series id from the request's doc parameters. It
 * then asks the series manager for the next temporary number and for the series itself, and saves
 * the row with a code built from the key and that number. All of this runs in one request
 * transaction, which is rolled back on either failure and committed at the end. RandomString is a
 * standalone helper that draws from a Random shared by all instances.
 */
#region Packages
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Platform;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Requests;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Series.Managers;
using Galmelio.Transact.Accounting.Managers;
using System.Dynamic;
#endregion Packages

namespace Galmelio.Transact.Ledgers.ActionProviders
{
	/// <summary>
	/// Class GenerateLedgerTypeSerialNumber.
	/// Implements the <see cref="Unibase.Platform.Forms.Providers.BaseFormActionProvider" />
	/// Implements the <see cref="Unibase.Platform.Forms.Providers.IFormActionProvider" />
	/// </summary>
	/// <seealso cref="Unibase.Platform.Forms.Providers.BaseFormActionProvider" />
	/// <seealso cref="Unibase.Platform.Forms.Providers.IFormActionProvider" />
	public class GenerateLedgerTypeSerialNumber : BaseFormActionProvider, IFormActionProvider
	{
		#region Variables

		private static Random random = new Random();

		#endregion Variables

		#region Properties

		/// <summary>
		/// Gets the controller class.
		/// </summary>
		/// <value>The controller class.</value>
		public string ControllerClass
		{
			get
			{
				return "Galmelio.Transact.Providers.ActionProviders.Ledgers.GenerateLedgerTypeSerialNumber";
			}
		}

		/// <summary>
		/// Gets the name of the form action.
		/// </summary>
		/// <value>The name of the form action.</value>
		public string FormActionName
		{
			get
			{
				return "Generate LedgerType SerialNumber";
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get
			{
				return "Generate LedgerType SerialNumber ActionProvider";
			}
		}
		#endregion Properties

		/// <summary>
		/// Gets the action that implements this IActionProvider Instance.
		/// </summary>
		public UniqueKey UniqueId
		{
			get
			{
				return Actions.GenerateLedgerTypeSerialNumber;
			}
		}

		/// <summary>
		/// Gets the type of the action i.e. where the action gets performed (client / server).
		/// </summary>
		public int ActionType
		{
			get
			{
				return 2;
			}
		}

		/// <summary>
		/// Execute as an asynchronous operation.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="providerObject">The instance.</param>
		/// <returns>An awaitable task.</returns>
		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			dynamic id = providerObject.IdValue;
			ExpandoObject reqObject = providerObject.RequestObject;
			IList<DocParameter> docParametersList = providerObject.DocParametersList;
			long defaultPKValue = providerObject.DefaultPKValue;

			// Every exit below checks transaction.StartedLocal before rolling back or committing,
			// so when it is false this method leaves the transaction as it is.
			using (RequestTransaction transaction = await request.BeginTransactionAsync())
			{
				IDictionary<string, dynamic> requestObj = reqObject;
				SelectRequest selectRequest = SelectRequest.FromRequest(request);
				// The request object must hold a "RequestObj" entry that is an ExpandoObject, and
				// also a "DocParameters" list; the IDictionary views give keyed access to their
				// dynamic members.
				ExpandoObject requestInstance = requestObj["RequestObj"];
				IDictionary<string, dynamic> ledgerType = requestInstance;

				IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
				SelectResponse<InstalledApp> app = await appManager.GetInstalledAppAsync(selectRequest,
					"Galmelio_Extension_Transact_LedgerTypes_App_LedgerTypes");

				ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
				ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();

				List<DocParameter> docParameters = requestObj["DocParameters"];
				// Find returns null when no entry has this doc type, so the parameter reads below
				// need such an entry to be present.
				DocParameter docParameterObj = docParameters.Find(x => x.DocType == "galmeliotransact_ledgertypes");
				dynamic docLedgerType = "";
				string docledgertypeid = "";
				string docledgerName = "";
				dynamic ledgerTypeIdPKvalue = 0;
				dynamic docseriesid = 0;

				dynamic ledgerobj = new Dictionary<string, dynamic> { };

				docLedgerType = docParameterObj.Parameters;
				docledgerName = docParameterObj.Parameters["ledgertypename"].ToString();
				docledgertypeid = docParameterObj.Parameters["ledgertypeid"].ToString();
				// Type.GetType resolves the type from the name in Pk_DatatypeUniqueKey, so the key
				// keeps the column's declared type rather than staying a string.
				ledgerTypeIdPKvalue = Convert.ChangeType(docledgertypeid, Type.GetType(docParameterObj.Pk_DatatypeUniqueKey));
				// A series id of zero or less skips code generation entirely, and the method still
				// commits and returns success.
				docseriesid= Convert.ToInt64(docParameterObj.Parameters["seriesid"].ToString());
				if (docseriesid > 0)
				{
					GenerateSeries requestSeriesObj = new GenerateSeries();

					requestSeriesObj.SeriesId = docseriesid;
					requestSeriesObj.TransactionDate = DateTime.Now;
					requestSeriesObj.TableName = "galmeliotransact_ledgertypes";
					requestSeriesObj.SeriesColumnName = "ledgertypeid";
					string code = RandomString(10);
					// On an error status the transaction is rolled back and the manager's own
					// message is returned under code 417.
					dynamic tempNumberRes = await seriesManager.GetTempNextNumberAsync(selectRequest, docseriesid, DateTime.Now);
					if (tempNumberRes.Status == ResponseStatus.Error)
					{
						if (transaction.StartedLocal)
							await request.RollbackTransactionAsync();
						return ActionResponse<FormActionResponse>.CreateErrorResponse("417", tempNumberRes.Message);
					}
					code = tempNumberRes.Result.SeriesCode;
					dynamic seriesRes = await seriesManager.GetSeriesAsync(selectRequest, docseriesid);
					// A null series result also skips the save and falls through to the success
					// path.
					if (seriesRes.Result != null)
					{
						EntityOptions entityOptions = new EntityOptions();
						Dictionary<string, object> entityObj = new Dictionary<string, object>();
						if (docseriesid != null && docseriesid > 0)
						{
							// The key is prefixed to the series code; for example, key 12 and
							// series code "LT0005" give "12_LT0005".
							code = ledgerTypeIdPKvalue + "_" + code;
							// Convert.ToInt32 throws OverflowException for key values outside the
							// Int32 range, so only int-sized keys can be updated here.
							entityOptions.Id = Convert.ToInt32(ledgerTypeIdPKvalue);
							entityOptions.IsNewEntity = false;
							// The entity dictionary repeats the update flags under the "__" keys
							// and sets statusid to 1. Each save writes a fresh versionguid.
							entityObj.Add("__IsNewEntity", false);
							entityObj.Add("__Id", Convert.ToInt32(ledgerTypeIdPKvalue));
							entityOptions.PkColumn = "ledgertypeid";
							entityOptions.TableName = "galmeliotransact_ledgertypes";
							entityObj.Add("statusid", 1);
							entityObj.Add("code", code);
							string versionGuid = Guid.NewGuid().ToString();
							entityObj.Add("versionguid", versionGuid);
							// If the save fails, the transaction is rolled back and a fixed
							// message is returned under code 417.
							ActionResponse saveRes = await BaseManager._repository.SaveAsync(request, entityOptions, entityObj);
							if (saveRes.Status == ResponseStatus.Error)
							{
								if (transaction.StartedLocal)
									await request.RollbackTransactionAsync();
								return ActionResponse<FormActionResponse>.CreateErrorResponse("417",
									"Failed to save Ledger Type Serial Number ");
							}
						}
					}
				}

				if (transaction.StartedLocal)
					await request.CommitTransactionAsync();
				// The response carries the incoming request object unchanged and the provider's
				// DefaultPKValue, not the ledger type key.
				return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess",
					new FormActionResponse
					{
						Obj = requestObj as ExpandoObject,
						PkValue = defaultPKValue
					});
			}

		}

		/// <summary>
		/// Return the Applied app.
		/// </summary>
		public List<UniqueKey> AppliedApps
		{
			get
			{
				// Each read builds a new list holding the same key that UniqueId returns.
				return new List<UniqueKey> { Actions.GenerateLedgerTypeSerialNumber };
			}
		}

		/// <summary>
		/// Function RandomString.
		/// </summary>
		/// <param name="length">The length.</param>
		/// <returns>System.String.</returns>
		public static string RandomString(int length)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			// Each of the length positions takes one of the 36 characters A–Z and 0–9 from the
			// shared Random. For example, length 10 gives a 10-character string, and length 0
			// gives an empty string.
			return new string(Enumerable.Repeat(chars, length).Select(s => s[random.Next(s.Length)]).ToArray());
		}
	}
}
