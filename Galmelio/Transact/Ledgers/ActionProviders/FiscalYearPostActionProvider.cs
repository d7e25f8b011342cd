/*
 * Posts a fiscal year by reading its parameters from the form request, saving a partition that
 * covers the year's date range, writing the new partition id back onto the fiscal year row, and
 * then asking the ledger manager to refresh that fiscal year. The three calls must run in this
 * order, because the partition id returned by the first save feeds both the row update and the
 * refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using Unibase.Platform.Apps.Managers;
using Unibase.Dependency;
using System;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Galmelio.Transact.Accounting.Managers;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
	public class FiscalYearPostActionProvider : BaseFormActionProvider, IFormActionProvider
	{
		public string ControllerClass
		{
			get
			{
				return "Galmelio.Transact.Providers.ActionProviders.Ledgers.FiscalYearPostActionProvider";
			}
		}

		public string FormActionName
		{
			get
			{
				return "FiscalYearPostActionProvider";
			}
		}

		public string Description
		{
			get
			{
				return "FiscalYearPostActionProvider";
			}
		}

		public UniqueKey UniqueId
		{
			get
			{
				return Actions.FiscalYearPostAction;
			}
		}

		public int ActionType
		{
			get
			{
				return 2;
			}
		}

		public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
		{
			dynamic idValue = providerObject.IdValue;
			var requestObject = providerObject.RequestObject;
			var docParametersList = providerObject.DocParametersList;
			var defaultPKValue = providerObject.DefaultPKValue;
			IDictionary<string, dynamic> obj = requestObject;
			SelectRequest objSelectRequest = SelectRequest.FromRequest(request);
			List<DocParameter> docParameters = obj["DocParameters"];
			// Only the first parameter set of type galmeliotransact_fiscalyears is used; if none
			// exists, docParam is null and the lookups below throw.
			var docParam = docParameters.Find((DocParameter x) => x.DocType == "galmeliotransact_fiscalyears");
			// A missing key makes the dictionary indexer throw, while a null value passed to
			// Convert.ToInt64 becomes 0.
			long fiscalYearId = Convert.ToInt64(((IDictionary<string, object>)docParam.Parameters)["fiscalyearid"]);
			var fiscalYearName = Convert.ChangeType(((IDictionary<string, object>)docParam.Parameters)["fiscalyearname"], Type.GetType("System.String"));
			// Convert.ChangeType throws on a null or unparseable value when the target is
			// DateTime, so both dates must be present.
			var FromDate = Convert.ChangeType(((IDictionary<string, object>)docParam.Parameters)["fromdate"], Type.GetType("System.DateTime"));
			var ToDate = Convert.ChangeType(((IDictionary<string, object>)docParam.Parameters)["todate"], Type.GetType("System.DateTime"));
			long PartitionId = Convert.ToInt64(((IDictionary<string, object>)docParam.Parameters)["partitionid"]);

			var _partitionManager = DependencyConfig.Resolve<IPartitionManager>();

			// RefId links the partition back to the fiscal year being posted.
			Partition objPartitionSaveRequest = new Partition {
				PartitionId = PartitionId,
				FromDate = Convert.ToDateTime(FromDate),
				ToDate = Convert.ToDateTime(ToDate),
				RefId = fiscalYearId,
				PartitionName = fiscalYearName.ToString()
			};

			//save partition 
			var partitionSaveActionResponse = await _partitionManager.SavePartitionAsync(request, objPartitionSaveRequest);

			//update fiscalyear with partitionid
			EntityOptions entityOptions = new EntityOptions() {
				IsIdentity = true,
					IsNewEntity = false,
					TableName = "galmeliotransact_fiscalyears",
					PkColumn = "fiscalyearid",
					IsExcludeFromAudit = false,
					Id = fiscalYearId
			};

			// Only these two columns are written. IsNewEntity false with Id set makes the save
			// update the existing fiscalyearid row.
			dynamic requestDict = new Dictionary<string, dynamic>();
			// The id comes from the save response rather than the incoming partitionid, so the row
			// stores whatever id the partition save actually assigned.
			requestDict.Add("partitionid", partitionSaveActionResponse.Result.PartitionId);
			// A fresh GUID is generated on every post, so each post changes the row's versionguid.
			string versionGuid = Guid.NewGuid().ToString();
			requestDict.Add("versionguid", versionGuid);
			dynamic updateFiscalYearResponse = await BaseManager._repository.SaveAsync(request, entityOptions, requestDict);

			var _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
			// This runs after the row update, so the fiscal year already references the partition
			// when the refresh happens.
			var execFiscalYearRefreshResponse = await _ledgerManager.RefreshFiscalYearAsync(request, partitionSaveActionResponse.Result.PartitionId);

			FormActionResponse objFormActionResponse = new FormActionResponse ();
			// The `as` cast yields null if the request object is not an ExpandoObject.
			objFormActionResponse.Obj = obj as ExpandoObject;
			objFormActionResponse.PkValue = defaultPKValue;
			// Success is returned once every awaited step completes without throwing; the update
			// and refresh responses are not read.
			return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", objFormActionResponse);
		}

		/// <summary>
		/// Each call returns a new empty list.
		/// </summary>
		public List<UniqueKey> AppliedApps
		{
			get
			{
				return new List<UniqueKey>();
			}
		}
	}
}
