/*
 * Keeps an order's work-order data in step with the caller's input. Two list queries narrow the
 * caller's select request, one by order and one by parent BOM item, and then pass it to the shared
 * list loader. Item syncing deletes stored items whose item and type pair is absent from the
 * incoming list. It then saves each incoming item and refreshes the order totals. Task syncing
 * turns each operation of the order into a task tied to the order version guid. An error from a
 * delete, a totals refresh or a task save ends the method with an error response, and earlier
 * saves stay in place.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Requests;
using Galmelio.Paybacks;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Operations.Infos;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Communications.Managers;
using Unibase.Platform.Communications.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Task = Unibase.Platform.Communications.Infos.Task;

namespace Galmelio.Transact.Orders.Managers;

internal partial class OrderManager : BaseManager_Ext, IOrderManager
{
	#region BOM And Operation Methods

	[SelectMethodAttribute(ApiName = "get workorder operations", AppName = "transact", Description = "get workorder operations", ParamName1 = "orderid", UniqueName = "galmelio_transact_orders_getworkorderoperations", MethodName = "getworkorderoperations", ModuleName = "orders", PackageName = "galmelio")]
	public async Task<SelectResponse<List<WorkOrderOperation>>>?
			GetWorkOrderOperationsAsync(SelectRequest request,
			long OrderId)
	{
		// The order condition is AND-ed with any filter already on the request, so the caller's
		// conditions still apply. The request object itself is changed in place.
		Exp Cond = Exp.Eq(WorkOrderOperation.Property.OrderId.ToString(), OrderId);
		Cond = request.Filter() is null ? Cond : request.Filter()! & Cond;
		request.Filter(Cond);
		return await GetListAsync<WorkOrderOperation>(request);
	}

	[SelectMethodAttribute(ApiName = "get production templates", AppName = "transact", Description = "get production templates", ParamName1 = "bomitemid", UniqueName = "galmelio_transact_orders_getproductiontemplates", MethodName = "getproductiontemplates", ModuleName = "orders", PackageName = "galmelio")]
	public async Task<SelectResponse<List<ProductionTemplate>>>?
			GetProductionTemplatesAsync(SelectRequest request,
			long BomItemId)
	{
		// The BOM item condition is combined with the caller's filter in the same way as the work
		// order operation query.
		Exp Cond = Exp.Eq(ProductionTemplate.Property.ParentBomItemId.ToString(), BomItemId);
		Cond = request.Filter() is null ? Cond : request.Filter()! & Cond;
		request.Filter(Cond);
		return await GetListAsync<ProductionTemplate>(request);
	}

	public async Task<ActionResponse<List<OrderItem>>>
		DeleteWorkOrderItemsAsync(
		ActionRequest request,
		List<Orders.Requests.OrderItem> orderItems,
		long OrderId)
	{
		SelectRequest srequest = SelectRequest.FromRequest(request);
		string RemoveOrderItemIds = "";
		// A stored item is deletable when no incoming item has the same ItemId and ItemTypeId. For
		// example, with stored pairs (5,1) and (7,2) and incoming (5,1), only the row for (7,2) is
		// removed.
		SelectResponse<List<OrderItem>> workOrdItems = await _GetOrderItemsAsync(srequest, OrderId);
		var deletableItems = workOrdItems.Result!.Where(old =>
				!orderItems.Any(newItems => (newItems.ItemId == old.ItemId && newItems.ItemTypeId == old.ItemTypeId)));
		// Builds a comma-separated id string with a trailing comma, such as "12,15,", and passes
		// it unchanged to DeleteOrderItemsAsync.
		deletableItems.ToList().ForEach(x =>
		{
			RemoveOrderItemIds += x.OrderItemId.ToString() + ",";
		});
		// When nothing is deletable, no delete call is made and success is returned.
		if (!string.IsNullOrEmpty(RemoveOrderItemIds))
		{
			ActionResponse<OrderItem> del_res = await DeleteOrderItemsAsync(request, OrderId, RemoveOrderItemIds);
			if (del_res.Status == ResponseStatus.Error) { return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", del_res.Message); }
		}
		return ActionResponse<List<OrderItem>>.CreateSuccessResponse("Work Order Items Deleted Successfully");
	}

	public async Task<ActionResponse<List<OrderItem>>>
			SaveWorkOrderItemsAsync(ActionRequest request,
			List<Orders.Requests.OrderItem> obj,
			long OrderId)
	{
		SelectRequest srequest = SelectRequest.FromRequest(request);
		List<OrderItem> actionres = new List<OrderItem>();
		// The first item in the list gets parent 0. Its saved id then becomes ParentId for the new
		// items after it. Updated items keep their stored parent, because the update branch never
		// sets ParentId.
		long ParentId = 0;
		for (int oitm = 0; oitm < obj.Count; oitm++)
		{
			Orders.Requests.OrderItem orditm = obj[oitm];
			orditm.OrderId = OrderId;
			OrderItemEntity entity;
			// An OrderItemId of zero means a new row. A nonzero id loads the stored entity and
			// overwrites its quantity, price and discount fields, while its ItemId, OrderId and
			// InstalledAppId stay as stored.
			if (orditm.OrderItemId == 0)
			{
				entity = new OrderItemEntity();
				entity.OrderId = orditm.OrderId;
				entity.ItemId = orditm.ItemId;
				entity.Quantity = orditm.Quantity;
				entity.ActualQty = orditm.Quantity;
				entity.PriceTypeId = 1;
				entity.Packs = orditm.Packs;
				entity.Pieces = 0;
				entity.PriceListId = orditm.PriceListId;
				// RowTotal is UnitPrice times Quantity, so 12.5 × 4 gives 50. The discount fields
				// are stored but not subtracted here.
				entity.RowTotal = orditm.UnitPrice * orditm.Quantity;
				entity.UnitPrice = orditm.UnitPrice;
				entity.ExpectedPrice = orditm.UnitPrice;
				entity.ParentId = ParentId;
				entity.InstalledAppId = orditm.InstalledAppId;
				entity.ItemTypeId = orditm.ItemTypeId;
				entity.DiscountValue = orditm.DiscountValue;
				entity.DiscountPercent = orditm.DiscountPercent;
				entity.__IsNewEntity = true;
				entity.__Id = 0;
			}
			else
			{
				entity = await _repository.GetAsync<OrderItemEntity>(srequest,
						orditm.OrderItemId);
				entity!.Quantity = orditm.Quantity;
				entity.ActualQty = orditm.Quantity;
				entity.Packs = orditm.Packs;
				entity.Pieces = 0;
				entity.PriceListId = orditm.PriceListId;
				entity.RowTotal = orditm.UnitPrice * orditm.Quantity;
				entity.UnitPrice = orditm.UnitPrice;
				entity.ExpectedPrice = orditm.UnitPrice;
				entity.ItemTypeId = orditm.ItemTypeId;
				entity.DiscountValue = orditm.DiscountValue;
				entity.DiscountPercent = orditm.DiscountPercent;
				entity.__IsNewEntity = false;
				entity.__Id = orditm.OrderItemId;
			}
			ActionResponse<OrderItemEntity> orderItemEntityRes = await _repository.SaveAsync<OrderItemEntity>(request, entity);
			// The saved row is read back through GetOrderItemAsync, so the returned list holds the
			// OrderItem view rather than the entity.
			SelectResponse<OrderItem> orderItemInfo = await GetOrderItemAsync(srequest, orderItemEntityRes.Result!.__Id);
			if (ParentId == 0)
			{
				ParentId = orderItemEntityRes.Result.__Id;
			}
			actionres.Add(orderItemInfo.Result!);
		}
		// Totals are refreshed once, after all items are saved, and only for a nonzero OrderId.
		if (OrderId != 0)
		{
			ActionResponse<Order> _totals = await RefreshTotalsAsync(request, OrderId, true);
			if (_totals.Status == ResponseStatus.Error) { return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", _totals.Message); }
		}
		return ActionResponse<List<OrderItem>>.CreateSuccessResponse("Order Items Saved Successfully", actionres);
	}

	public async Task<ActionResponse<List<WorkOrderOperation>>> SaveWorkOrderOperationsTaskAsync(ActionRequest request, long OrderId, string OrderVersionGuid, bool IsFromForm)
	{
		SelectRequest srequest = SelectRequest.FromRequest(request);
		ITaskManager _taskManager = DependencyConfig.Resolve<ITaskManager>();
		IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
		IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
		// Operations are read through GetWorkOrderOperationsAsync, so only this order's rows are
		// processed.
		SelectResponse<List<WorkOrderOperation>> workOrderOperations = await GetWorkOrderOperationsAsync(srequest, OrderId);
		for (int i = 0; i < workOrderOperations.Result!.Count; i++)
		{
			WorkOrderOperation operation = workOrderOperations.Result[i];
			long WorkOrderOperationId = workOrderOperations.Result.Find(x => x.OperationId == operation.OperationId)!.WorkOrderOperationId;
			// Tasks are fetched by the order version guid. A task whose RefId matches this
			// operation's id supplies the TaskId for the save. With no match, TaskId stays 0.
			SelectResponse<List<Task>> tasksInfo = await _taskManager.GetTasksByRefGuidAsync(srequest, OrderVersionGuid.ToString());
			long TaskId = 0;
			long StageId = 0;
			if (tasksInfo.Result != null)
			{
				Task task = tasksInfo.Result.Find(x => x.RefId == WorkOrderOperationId.ToString())!;
				if (task != null) { TaskId = task.TaskId; }
			}
			// Dates from a form use the operation's actual dates. Otherwise the start is now and
			// the end adds Time in "days" or "hrs", and any other unit counts as minutes. For
			// example, Time 3 with "hrs" ends three hours after now.
			DateTime StartDate = DateTime.UtcNow;
			DateTime EndDate = DateTime.UtcNow;
			if (IsFromForm)
			{
				StartDate = workOrderOperations.Result[i].ActualStartDate;
				EndDate = workOrderOperations.Result[i].ActualEndDate;
			}
			else
			{
				long Time = Convert.ToInt64(workOrderOperations.Result[i].Time);
				string? TimeUnit = workOrderOperations.Result[i].TimeUnit;
				if (TimeUnit == "days")
				{
					EndDate = EndDate.AddDays(Time);
				}
				else if (TimeUnit == "hrs")
				{
					EndDate = EndDate.AddHours(Time);
				}
				else
				{
					EndDate = EndDate.AddMinutes(Time);
				}
			}
			long InstalledAppId = 0;
			// The installed app is looked up by a fixed key. If it is missing, the method returns
			// an error, and tasks already saved for earlier operations remain.
			SelectResponse<InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "JobCard_App_6e6bb823-4047-44c3-b87c-c91f6a7396bb");
			if (InstalledAppInfo.Result != null)
			{
				InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
			}
			else
			{
				return ActionResponse<List<WorkOrderOperation>>.CreateErrorResponse("1", "Job Card App Not Found");
			}
			// StageId comes from the app's first stage and stays 0 when none is returned.
			SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await _stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, 1);
			if (stageInfo.Result != null) StageId = stageInfo.Result!.StageId;
			// The subject reads "OrderNo - OperationName", and the parent operation ids travel in
			// ParentRefGuid. StartDate is left null, while the actual dates carry the computed
			// span.
			Unibase.Platform.Communications.Requests.Task task_req = new()
			{
				TaskId = TaskId,
				FromUserId = srequest.Identity.UserId,
				Subject = operation.OrderNo + " - " + operation.OperationName,
				RefId = WorkOrderOperationId.ToString(),
				RefGuid = OrderVersionGuid,
				AssignedTo = operation.ResourceId,
				Body = "",
				AcceptedBy = 0,
				AcceptedDate = null,
				ClosedDate = null,
				TaskStatusId = 0,
				RuleId = 0,
				ParentTaskId = 0,
				RuleActionId = 0,
				StartDate = null,
				AccessTypeId = 0,
				StageId = StageId,
				InstalledAppId = InstalledAppId,
				AlertTime = "",
				PriorityId = 0,
				ExecutedActionId = "",
				ApprovalFormId = 0,
				ApprovalFormPkId = 0,
				RejectFormId = 0,
				RejectFormPkId = 0,
				Duration = 0,
				ActualStartDate = StartDate,
				ActualEndDate = EndDate,
				ParentRefGuid = operation.ParentOperationIds
			};

			// The first failed task save stops the loop and returns its message.
			ActionResponse<Task> task_res = await _taskManager.SaveTaskAsync(request, task_req);
			if (task_res.Status == ResponseStatus.Error) { return ActionResponse<List<WorkOrderOperation>>.CreateErrorResponse("1", task_res.Message); }
		}
		return ActionResponse<List<WorkOrderOperation>>.CreateSuccessResponse("Operations Task Saved Successfully");
	}

	#endregion BOM And Operation Methods
}
