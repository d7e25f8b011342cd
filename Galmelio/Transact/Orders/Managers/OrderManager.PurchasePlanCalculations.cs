/*
 * Builds purchase-planning data for a branch and an estimate, and starts or reads the results of
 * database-side plan calculations. GetReOrderItemsAsync puts together a single raw SQL query that
 * sets open order totals, delivered quantities, available stock and a three-month average next to
 * each active item of a line of business. The action methods move the estimate's purchase plan to
 * the Calculating stage, look up an installed app id and the estimate number, and hand a worker
 * method to the reminder manager as a background task. They then return a notification message
 * without waiting for that task. The worker methods run a stored procedure inside a transaction,
 * and the select methods read the stored calculation rows back as JSON lists.
 */
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Orders.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Dependency;
using Unibase.Platform.Reminders.Managers;

using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Estimates.Managers;
using static Galmelio.Transact.Estimates.Schema;

namespace Galmelio.Transact.Orders.Managers
{
	using Constants = Galmelio.Transact.Estimates.Schema.Constants;
	using Schema = Galmelio.Transact.Estimates.Schema;
	internal partial class OrderManager : BaseManager_Ext, IOrderManager
	{
		#region public methods

		/// <summary>
		/// Returns one row per active item of the line of business, with order and delivery totals
		/// for BranchId. Passing ItemId 0 returns every such item, and any other value narrows the
		/// result to that item.
		/// </summary>
		public async Task<DataTable> GetReOrderItemsAsync(SelectRequest sRequest, long LobId, long BranchId, DateTime ApplyDate, long ItemId)
		{

			// Comma-joined enum integers that are placed straight into SQL "in (...)" lists below.
			// orderstatus is matched against the stage's reference status, and orderitemstatus
			// against each line's own status.
			string orderstatus = ((int)OrderStatus.Confirmed).ToString() + "," + ((int)OrderStatus.Partial).ToString();
			string orderitemstatus = ((int)OrderItemStatus.Pending_For_Confirm).ToString() + "," + ((int)OrderItemStatus.Confirmed).ToString() + "," + ((int)OrderItemStatus.Partial).ToString();
			// Only delivery documents in one of these three statuses count toward delivered
			// quantities.
			string dcstatus = ((int)DcStatus.Invoiced).ToString() + "," + ((int)DcStatus.Delivered).ToString() + "," + ((int)DcStatus.PartiallyDelivered).ToString();

			// The "roundoff" setting gives the decimal places for AvgQty. An unset or zero setting
			// becomes 2, so 90 units delivered in the window gives an AvgQty of 30.00.
			int decimals = sRequest.Identity.GetSetting<int>("roundoff");
			decimals = (decimals == 0) ? 2 : decimals;

			// Each LEFT JOIN subquery is grouped per item, so items with no matching rows still
			// appear, and coalesce turns their missing totals into 0. AvailQty is goods-receipt
			// delivered quantity minus delivery-note delivered quantity. For example, 100 received
			// and 40 shipped gives 60.
			string Sql = "SELECT * FROM " +
						"(select itm.ItemId, SKU, itm.ItemName, PackSize, PackCount, coalesce(i.inward, 0) as InwardOrderQty, " +
						" coalesce(i.dinward, 0) as InwardDeliveredQty, coalesce(o.outward, 0) as OutwardOrderQty, " +
						" coalesce(o.doutward,0) as OutwardDeliveredQty, (coalesce(di.dinward, 0) - coalesce(d_o.doutward, 0)) as AvailQty, " +
						" coalesce(avgItems.AvgQty, 0) as AvgQty, p.productid, uom.UnitName" +
						" FROM " + Schema.Products.TableName + " p " +
						" INNER JOIN " + Schema.Items.TableName + " itm on p.productid = itm.productid " +
						" LEFT JOIN " + Schema.UnitsOfMeasurement.TableName + " uom on uom.unitid = p.unitid " +

						/* tot_inward begins here */
						" LEFT JOIN (select inwardorderitems.itemid, sum(inwardorderitems.Quantity) as inward, " +
						" sum(inwardorderitems.DcQty) as dinward from " + Schema.OrderItems.TableName + " as inwardorderitems, " + Schema.Orders.TableName + " as inwardorders," +
						" (select s.stageid, ss.refstatusid from " + Schema.Stages.TableName + " s inner join " + Schema.StageStatus.TableName + " ss on s.stagestatusid = ss.stagestatusid) as inwardStages " +
						$" where inwardorders.StageId = inwardStages.StageId and inwardorderitems.orderid = inwardorders.orderid " +
						$" and inwardorders.OrderDate < now() " +
						$" and inwardorders.ordertypeid = {(int)OrderType.Inward} and inwardorders.BranchId = {BranchId} " +
						$" and inwardStages.RefStatusId in ({orderstatus}) and inwardorderitems.OrderItemStatusId in ({orderitemstatus}) " +
						" group by inwardorderitems.itemid) i on i.itemid = itm.ItemId " +
						/* tot_inward ends here */

						/* tot_outward begins here */
						" LEFT JOIN (select outwardorderitems.itemid, sum(outwardorderitems.Quantity) as outward," +
						" sum(outwardorderitems.DcQty) as doutward from " + Schema.OrderItems.TableName + " as outwardorderitems, " + Schema.Orders.TableName + " as outwardorders," +
						" (select s.stageid, ss.refstatusid from " + Schema.Stages.TableName + " s inner join " + Schema.StageStatus.TableName + " ss on s.stagestatusid = ss.stagestatusid) as outwardStages " +
						$" where outwardorders.StageId = outwardStages.StageId " +
						$" and outwardorderitems.orderid = outwardorders.orderid " +
						$" and outwardorders.ordertypeid = {(int)OrderType.Outward} and outwardStages.RefStatusId in ({orderstatus}) and outwardorders.OrderDate < now() " +
						$" and outwardorders.branchid = {BranchId} and outwardorderitems.OrderItemStatusId in ({orderitemstatus}) " +
						" group by outwardorderitems.itemid) o on o.itemid = itm.ItemId " +
						/* tot_outward ends here */

						/* dcqty_inward begins here */
						" LEFT JOIN (select inwardorderitems.itemid, case when dctypeid in (2, 4) then sum(inwardallocation.out_DeliveredQty) when dctypeid in (1, 3) then sum(inwardallocation.in_deliveredqty) end as dinward" +
						$" from {Schema.OrderItems.TableName} as inwardorderitems, {Schema.DcItems.TableName} as inwardallocation, " +
						$" {Schema.Dcs.TableName} as inwarddcs where inwarddcs.DcTypeId in ({(int)DcType.Goods_Receipt_Note}) and inwarddcs.dcStatusId in ({dcstatus}) and inwarddcs.dcid = inwardallocation.DcId " +
						$"and inwarddcs.dcDate <= now() and inwarddcs.ShiptoAddressId = { BranchId} and inwardorderitems.orderitemid = inwardallocation.OrderItemId" +
						$" group by inwardorderitems.itemid, dctypeid) di on di.itemid = itm.ItemId " +
						/* dcqty_inward ends here */

						/* dcqty_outward begins here */
						"LEFT JOIN (select outwardorderitems.itemid, case when dctypeid in (2, 4) then sum(outwardallocation.out_DeliveredQty) when dctypeid in (1, 3) then sum(outwardallocation.in_deliveredqty) end as doutward" +
						$" from {Schema.OrderItems.TableName} as outwardorderitems, {Schema.DcItems.TableName} as outwardallocation, " +
						$"{Schema.Dcs.TableName} as outwarddcs  where outwarddcs.DcTypeId in ({ (int)DcType.DeliveryNotes}) and  outwarddcs.dcStatusId in ({dcstatus}) and outwarddcs.dcid = outwardallocation.DcId " +
						$" and outwarddcs.dcDate <= now() and outwarddcs.ShipFromAddressId = { BranchId} and outwardorderitems.orderitemid = outwardallocation.OrderItemId" +
						$" group by outwardorderitems.itemid, dctypeid) d_o on d_o.itemid = itm.ItemId " +
						/* dcqty_outward ends here */

						" LEFT JOIN (select GalmelioTransact_Items.itemid, round((case when dctypeid in (2, 4) then sum(outwardallocation.out_DeliveredQty) when dctypeid in (1, 3) then sum(outwardallocation.in_deliveredqty) end) / 3, " + decimals + ") as AvgQty" +
						 $" from GalmelioTransact_Items, { Schema.OrderItems.TableName} as outwardorderitems, { Schema.DcItems.TableName} as outwardallocation, " +
						$"{ Schema.Dcs.TableName} as outwarddcs  where GalmelioTransact_Items.itemid = outwardorderitems.itemid  and outwarddcs.DcTypeId in ({ (int)DcType.DeliveryNotes}) and  outwarddcs.dcStatusId in ({dcstatus}) and outwarddcs.dcid = outwardallocation.DcId " +
						$" and outwarddcs.dcDate >= (select now() - '3 month'::INTERVAL) and outwarddcs.dcDate <= now() and outwarddcs.ShipFromAddressId = { BranchId} and outwardorderitems.orderitemid = outwardallocation.OrderItemId" +
						$" group by galmeliotransact_items.itemid, dctypeid) avgItems on avgItems.itemid = itm.ItemId ";

			// The inner query is closed and aliased as q here, so the optional ItemId filter below
			// applies to the outer SELECT over its columns.
			Sql = Sql + $" where uom.unitid = p.unitid and p.lobid = {LobId} and itm.StatusId = {(int)ItemStatus.Active}" +
					$" order by AvgQty desc)q";

			// A zero ItemId adds no filter at all, rather than matching an item with id 0.
			if (ItemId != 0)
			{
				// This filter uses the unqualified itemid column that the inner query exposes as
				// itm.ItemId.
				Sql = Sql + $" where itemid = {ItemId}";
			}

			// The list stays empty because every value is already written into the SQL text.
			var parameters = new List<Parameter> {

			};

			// Wraps the finished SQL string as a query source and selects all of its columns, so
			// the result columns are those produced by the inner SELECT.
			Unibase.Data.Sql.Select select = new Unibase.Data.Sql.Select().FromQuery(Sql).AllColumns();

			return await GetDataTableAsync(sRequest, select, parameters);

		}

		[ActionMethod(
			AppName: Constants.Transact,
			ParamName1: ParamName.ESTIMATEID,
			ParamName2: ParamName.ITEMID,
			UniqueName: MethodName.RefreshPurchasePlanCalculations_Proc,
			ApiName: "refresh purchase plan calculations from proc",
			Description: "refresh purchase plan calculations from proc",
			MethodName: MethodName.RefreshPurchasePlanCalculations_Proc
		)]
		public async Task<ActionResponse> RefreshPurchasePlanCalculationsAsync(ActionRequest arequest, long EstimateId, long ItemId)
		{
			// A select request is derived from the action request so that the app and estimate
			// lookups run with the same identity.
			SelectRequest srequest = SelectRequest.FromRequest(arequest);

			// The stage is set to Calculating before anything else. If that fails, the method
			// returns error code "1" with the stage message, and no background task is queued.
			ActionResponse stageRes = await ChangePurchasePlanStageAsync(arequest, (int)PurchasePlanStage.Calculating, EstimateId);

			if (stageRes.Status == ResponseStatus.Error)
			{
				return ActionResponse.CreateErrorResponse("1", stageRes.Message);
			}

			// When the purchase planning app is not installed, InstalledAppId stays 0 and is still
			// passed on to the task.
			var _appManager = DependencyConfig.Resolve<IAppManager>();

			long InstalledAppId = 0;
			string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
			SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

			if (InstalledAppInfo.Result != null)
			{
				InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
			}

			// A missing estimate leaves EstimateNo empty, so the task title becomes "'' - Purchase
			// Plan Refresh".
			string EstimateNo = "";
			var _estimateManager = DependencyConfig.Resolve<IEstimateManager>();

			SelectResponse<Estimates.Infos.Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);

			if (EstimateInfo.Result != null)
			{
				EstimateNo = EstimateInfo.Result.EstimateNo;
			}

			var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
			// Queues RefreshPurchasePlanCalsAsync as a background task tied to the installed app
			// and the estimate. This await covers only the queuing, which is why the success
			// message says a notification will follow.
			await _reminderManager.RunUnibaseTaskAsync<Task<ActionResponse>>(arequest, "'" + EstimateNo + "'" + " - Purchase Plan Refresh", () => RefreshPurchasePlanCalsAsync(arequest, EstimateId, ItemId), true, InstalledAppId, EstimateId);

			return ActionResponse.CreateSuccessResponse("You will receive a notification once Purchase Plan is Refreshed.");
		}

		public async Task<ActionResponse> RefreshPurchasePlanCalsAsync(ActionRequest arequest, long EstimateId, long ItemId)
		{
			// Everything below shares one transaction. A commit happens only when this call opened
			// it (StartedLocal), so a caller that already holds a transaction keeps control of
			// committing it.
			using (var requestTrans = await arequest.BeginTransactionAsync())
			{
				SelectRequest srequest = SelectRequest.FromRequest(arequest);

				// ItemId is forwarded to the procedure as p_itemid alongside the estimate and the
				// acting user.
				var parameters = new List<Parameter> {
					new Parameter("p_estimateid", EstimateId),
					new Parameter("p_userid", srequest.Identity.UserId),
					new Parameter("p_itemid", ItemId)
				};

				ActionResponse proc_result = await _repository.ExecuteProcedureAsync(arequest, "sp_purchaseplan_calculations", parameters);

				// On a procedure error this returns before the stage change below, so the stage
				// stays Calculating and the transaction is not committed here.
				if (proc_result.Status == ResponseStatus.Error)
				{
					return ActionResponse.CreateErrorResponse("1", proc_result.Message);
				}

				// Marks the plan as Calculated only after the procedure succeeded, inside the same
				// transaction.
				ActionResponse stageRes = await ChangePurchasePlanStageAsync(arequest, (int)PurchasePlanStage.Calculated, EstimateId);

				if (stageRes.Status == ResponseStatus.Error)
				{
					return ActionResponse.CreateErrorResponse("1", stageRes.Message);
				}

				if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();

				return ActionResponse.CreateSuccessResponse("Purchase Plan Predicted Successfully");
			}
		}

		[SelectMethod(
			AppName: Constants.Transact,
			ParamName1: ParamName.ESTIMATEID,
			ParamName2: ParamName.ITEMID,
			ParamName3: "tenant_id",
			ParamName4: "branch_id",
			UniqueName: MethodName.GetPurchasePlanCalculations,
			ApiName: "get purchaseplan calculations",
			Description: "get purchaseplan calculations",
			MethodName: MethodName.GetPurchasePlanCalculations
		)]
		public async Task<SelectResponse<List<PurchasePlanCalculations>>> GetPurchasePlanCalculationsAsync(SelectRequest srequest,
			long EstimateId, long ItemId, long Tenant_Id, long Branch_Id)
		{
			// Result starts as an empty list, so callers get an empty list rather than null when
			// nothing matches.
			SelectResponse<List<PurchasePlanCalculations>> infoList = new SelectResponse<List<PurchasePlanCalculations>>() { Result = new List<PurchasePlanCalculations>() };

			// All four filters are equality conditions, so a row is returned only when item,
			// estimate, tenant and branch all match.
			var select = new Unibase.Data.Sql.Select().From(Purchaseplancalculations.TableName).AllColumns()
				.Where(Purchaseplancalculations.ITEMID, ItemId)
				.Where(Purchaseplancalculations.ESTIMATEID, EstimateId)
				.Where(Purchaseplancalculations.TENANT_ID, Tenant_Id)
				.Where(Purchaseplancalculations.BRANCH_ID, Branch_Id);

			var Sql = select.ToString();

			// Sorting by item id is applied to the request itself before the query runs, and
			// DefaultSort names the same column.
			srequest.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort(Purchaseplancalculations.ITEMID) });

			// The builder's SQL text and its parameters are handed over together. The empty table
			// name makes GetJsonAsync run the given Query.
			var options = new SelectOptions
			{
				DefaultSort = Purchaseplancalculations.ITEMID,
				Parameters = select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()),
				Query = Sql.ToString(),
				__TableName = ""
			};

			var ItemsList_Json = await GetJsonAsync(srequest, "", options);

			// An empty JSON string means no rows, and deserialization is skipped.
			if (ItemsList_Json.Result.Data != "")
			{
				List<PurchasePlanCalculations> ItemsObj = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<PurchasePlanCalculations>>(ItemsList_Json.Result.Data);
				infoList.Result.AddRange(ItemsObj);
			}
			return infoList;
		}

		[SelectMethod(
			AppName: Constants.Transact,
			ParamName1: ParamName.ESTIMATEID,
			ParamName2: ParamName.ITEMID,
			ParamName3: ParamName.TENANTID,
			UniqueName: MethodName.GetTenantwisePurchasePlanCalculations,
			ApiName: "get tenantwise purchaseplan calculations",
			Description: "get tenantwise purchaseplan calculations",
			MethodName: MethodName.GetTenantwisePurchasePlanCalculations 
		)]
		public async Task<SelectResponse<List<PurchasePlanCalculations>>> GetTenantWisePurchasePlanCalculationsAsync(SelectRequest srequest,
			long EstimateId, long ItemId, int TenantId)
		{
			// Works like GetPurchasePlanCalculationsAsync but reads the tenant-wise table without
			// a branch filter. The rows are still deserialized into PurchasePlanCalculations.
			SelectResponse<List<PurchasePlanCalculations>> infoList = new SelectResponse<List<PurchasePlanCalculations>>() { Result = new List<PurchasePlanCalculations>() };

			var select = new Unibase.Data.Sql.Select().From(Tenantwisepurchaseplancalculations.TableName).AllColumns()
				.Where(Tenantwisepurchaseplancalculations.ITEMID, ItemId)
				.Where(Tenantwisepurchaseplancalculations.ESTIMATEID, EstimateId)
				.Where(Tenantwisepurchaseplancalculations.TENANT_ID, TenantId);

			var Sql = select.ToString();

			// Sorting uses the ITEMID column constant from Purchaseplancalculations, not from
			// Tenantwisepurchaseplancalculations.
			srequest.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort(Purchaseplancalculations.ITEMID) });

			var options = new SelectOptions
			{
				DefaultSort = Purchaseplancalculations.ITEMID,
				Parameters = select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()),
				Query = Sql.ToString(),
				__TableName = ""
			};

			var ItemsList_Json = await GetJsonAsync(srequest, "", options);

			// Rows are added only when GetJsonAsync returned non-empty data, and otherwise the
			// empty list is returned.
			if (ItemsList_Json.Result.Data != "")
			{
				List<PurchasePlanCalculations> ItemsObj = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<PurchasePlanCalculations>>(ItemsList_Json.Result.Data);
				infoList.Result.AddRange(ItemsObj);
			}
			return infoList;
		}

		[ActionMethod(
			AppName: Constants.Transact,
			ParamName1: ParamName.ESTIMATEID,
			UniqueName: MethodName.PredictPurchasePlan_Proc,
			ApiName: "predict purchase plan from proc",
			Description: "predict purchase plan from proc",
			MethodName: MethodName.PredictPurchasePlan_Proc
		)
		]
		public async Task<ActionResponse> PredictPurchasePlanAsync(ActionRequest arequest, long EstimateId)
		{
			// Follows the same sequence as RefreshPurchasePlanCalculationsAsync: stage to
			// Calculating, app and estimate lookups, then a queued task. The only difference is
			// that the task runs PurchasePlanPredictAsync for the whole estimate, with no item
			// filter.
			SelectRequest srequest = SelectRequest.FromRequest(arequest);

			// A failed stage change stops the method before any lookup or task is queued.
			ActionResponse stageRes = await ChangePurchasePlanStageAsync(arequest, (int)PurchasePlanStage.Calculating, EstimateId);

			if (stageRes.Status == ResponseStatus.Error)
			{
				return ActionResponse.CreateErrorResponse("1", stageRes.Message);
			}

			var _appManager = DependencyConfig.Resolve<IAppManager>();

			long InstalledAppId = 0;
			string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
			SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

			if (InstalledAppInfo.Result != null)
			{
				InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
			}

			string EstimateNo = "";
			var _estimateManager = DependencyConfig.Resolve<IEstimateManager>();

			SelectResponse<Estimates.Infos.Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);

			if (EstimateInfo.Result != null)
			{
				EstimateNo = EstimateInfo.Result.EstimateNo;
			}

			var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
			// The await covers queuing only, and the success response is returned while the
			// prediction still runs.
			await _reminderManager.RunUnibaseTaskAsync<Task<ActionResponse>>(arequest, "'" + EstimateNo + "'" + " - Purchase Plan Refresh", () => PurchasePlanPredictAsync(arequest, EstimateId), true, InstalledAppId, EstimateId);

			return ActionResponse.CreateSuccessResponse("You will receive a notification once Purchase Plan is Refreshed.");
		}

		public async Task<ActionResponse> PurchasePlanPredictAsync(ActionRequest arequest, long EstimateId)
		{
			// Unlike RefreshPurchasePlanCalsAsync, this method does not change the plan stage
			// after the procedure runs.
			using (var requestTrans = await arequest.BeginTransactionAsync())
			{
				SelectRequest srequest = SelectRequest.FromRequest(arequest);

				// Only the estimate and the acting user are sent, because this procedure takes no
				// item parameter.
				var parameters = new List<Parameter> {
					new Parameter("p_estimateid", EstimateId),
					new Parameter("p_userid", srequest.Identity.UserId)
				};

				ActionResponse proc_result = await _repository.ExecuteProcedureAsync(arequest, "sp_purchaseplan_predict", parameters);

				if (proc_result.Status == ResponseStatus.Error)
				{
					// On a procedure error the transaction is rolled back, but only if this call
					// opened it, and the error is then returned with code "1".
					if (requestTrans.StartedLocal) await arequest.RollbackTransactionAsync();
					return ActionResponse.CreateErrorResponse("1", proc_result.Message);
				}

				if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();

				return ActionResponse.CreateSuccessResponse("Purchase Plan Predicted Successfully");
			}
		}

		[ActionMethod(
			AppName: Constants.Transact,
			UniqueName: MethodName.PredictPurchasePlan,
			ApiName: "predict purchase plan",
			Description: "predict purchase plan",
			MethodName: MethodName.PredictPurchasePlan
		)]
		public async Task<ActionResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>>> PredictPurchasePlanAsync(ActionRequest arequest, Galmelio.Transact.Orders.Requests.Order obj)
		{
			// This overload takes an order request and reads the estimate from obj.EstimateId. It
			// looks up the estimate before changing any stage.
			SelectRequest srequest = SelectRequest.FromRequest(arequest);

			var _estimateManager = DependencyConfig.Resolve<IEstimateManager>();
			var _appManager = DependencyConfig.Resolve<IAppManager>();

			long InstalledAppId = 0;
			string EstimateNo = "";
			string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";

			SelectResponse<Estimates.Infos.Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, obj.EstimateId);

			// A missing estimate returns "Estimate Not Found" at once, so the stage is never moved
			// to Calculating in that case.
			if (EstimateInfo.Result == null)
			{
				return ActionResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>>.CreateErrorResponse("1", "Estimate Not Found");
			}

			EstimateNo = EstimateInfo.Result.EstimateNo;
			// An estimate whose type id is 16 is linked to the production planning app instead of
			// the purchase planning app.
			if (EstimateInfo.Result.EstimateTypeId == 16)
			{
				appUniqueName = "Galmelio_Extension_Transact_ProductionPlanning_App_ProductionPlanning";
			}

			// The app lookup uses the name chosen above, and InstalledAppId stays 0 if that app is
			// not installed.
			SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
			if (InstalledAppInfo.Result != null)
			{
				InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
			}

			// Here the stage changes only after the estimate and app lookups, while the other two
			// action methods change it first.
			ActionResponse stageRes = await ChangePurchasePlanStageAsync(arequest, (int)PurchasePlanStage.Calculating, obj.EstimateId);

			if (stageRes.Status == ResponseStatus.Error)
			{
				return ActionResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>>.CreateErrorResponse("1", stageRes.Message);
			}

			var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
			// The background task is given a new request that carries only the caller's identity,
			// not the original arequest.
			var _workerrequest = new ActionRequest
			{
				Identity = arequest.Identity
			};
			// The task delegate calls PurchasePlanPredictAsync with the worker request and the
			// order object. The returned task is not awaited before the method responds.
			_reminderManager.RunUnibaseTaskAsync<Task<ActionResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>>>>(_workerrequest, "'" + EstimateNo + "'" + " - Purchase Plan refresh ", () => PurchasePlanPredictAsync(_workerrequest, obj), true, InstalledAppId, obj.EstimateId);

			// The success response carries a null result, because the order items are not known
			// until the background task finishes.
			return ActionResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>>.CreateSuccessResponse("You will receive a notification once Purchase Plan is Refreshed.", null);
		}

		#endregion
	}
}
