/*
 * Reads and changes purchase plan data attached to estimates, and returns cart items and orders.
 * The item query joins purchase plan rows with item data, runs as a JSON select and is
 * deserialized into OrderItem objects. Both ResetMOQAsync overloads first change the plan stage,
 * then look up the installed app id and the estimate number, then hand the reset to the reminder
 * manager as a background task that calls a ResetMOQsAsync overload. The back-order section
 * selects non-draft orders of one type and line of business in a date range and runs each through
 * ProcessOrderAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Platform.DataSources.Attributes;
using System.Text.Json;
using System.Linq.Expressions;
using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Infos;
using Unibase.Data.Sorting;
using Unibase.Core.Helpers;
using Galmelio.Transact.Orders.Infos;
using Unibase.Helpers.NumberHelper;
using Microsoft.Extensions.DependencyInjection;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Returns purchase plan rows for one estimate, limited to items with status 1 that are
        /// purchasable. A LoadTypeId or ItemId of 0 adds no condition on that column. When the JSON
        /// select returns an empty string, the result is an empty list, not null.
        /// </summary>
        [SelectMethod(UniqueName = "galmelio_transact_orders_getpurchaseplanitems", MethodName = "getpurchaseplanitems", ModuleName = "orders", PackageName = "galmelio", AppName = "transact", Description = "get purchase plan items",  ApiName = "get purchase plan items", ParamName1 = "estimateid", ParamName2 = "loadtypeid", ParamName3 = "searchterm", ParamName4 = "itemid")]
        public async Task<SelectResponse<List<OrderItem>>> GetPurchasePlanItemsAsync(SelectRequest srequest, long EstimateId, long LoadTypeId, string SearchTerm, long ItemId)
        {
            var _itemManager = Unibase.Dependency.DependencyConfig.Resolve<Inventory.Managers.IItemManager>();
            SelectResponse<List<OrderItem>> infoList = new SelectResponse<List<OrderItem>>()
            {
                Result = new List<OrderItem>()
            };
            List<OrderItem> infoList2 = new List<OrderItem>();
            // Starts from the filter already on the caller's request, so each condition below is
            // ANDed onto it rather than replacing it.
            var Filter = srequest.Filter();
            Filter &= Exp.Eq("EstimateId", EstimateId);
            if (LoadTypeId != 0)
            {
                Filter &= Exp.Eq("LoadTypeId", LoadTypeId);
            }
            if (ItemId != 0)
            {
                Filter &= Exp.Eq("ItemId", ItemId);
            }
            // The literal string "null" is handled like an empty term, so it adds no condition;
            // any other term matches either the item name or the SKU.
            if (!string.IsNullOrEmpty(SearchTerm) && SearchTerm != "null")
            {
                Filter &= (Exp.Like("ItemName", SearchTerm) | Exp.Like("SKU", SearchTerm));
            }
            // These two conditions use the aliases given in the column list below (i.statusid as
            // ItemStatusId, i.purchasable), so the filter and the aliases must change together.
            Filter &= Exp.Eq("ItemStatusId", 1);
            Filter &= Exp.Eq("purchasable", true);
            // The inner join drops any plan row whose ItemId has no matching row in the items
            // table.
            Select Select = new Select()
                .From("GalmelioTransact_PurchasePlanItems pi")
                .InnerJoin("GalmelioTransact_Items i", Exp.EqColumns("pi.ItemId", "i.ItemId"))
                .Columns("pi.*, i.statusid as ItemStatusId, i.purchasable");
            List<Parameter> Param = new List<Parameter>();
            // Load type 2 sorts by average packs alone. Every other value sorts by suggested
            // packs, then inward order packs, then average packs, all descending.
            if (LoadTypeId == 2)
            {
                srequest.SortBy(new SortList
                {
                    new Sort("avgpacks", Unibase.Data.Enums.SortOrder.Descending)
                });
            }
            else
            {
                srequest.SortBy(new SortList
                {
                    new Sort("suggestedpacks", Unibase.Data.Enums.SortOrder.Descending),
                    new Sort("inwardorderpacks", Unibase.Data.Enums.SortOrder.Descending),
                    new Sort("avgpacks", Unibase.Data.Enums.SortOrder.Descending)
                });
            }
            // The combined filter is stored back on the request. The options below carry only the
            // base query, default sort and an empty parameter list, so the conditions above reach
            // GetJsonAsync only through srequest.
            srequest.Filter(Filter);
            SelectOptions options = new SelectOptions
            {
                DefaultSort = "purchaseplanitemid",
                Parameters = Param,
                Query = Select.ToString(),
                __TableName = ""
            };

            SelectResponse<Unibase.Platform.Data.Json> ItemsList_Json = await base.GetJsonAsync(srequest, "", options);

            // Only a non-empty Data string is deserialized. Otherwise Result stays the empty list
            // created at the start.
            if (ItemsList_Json.Result.Data != "")
            {
                var Response = JsonHelper.DeserializeJson<List<OrderItem>>(ItemsList_Json.Result.Data);
                infoList.Result = new List<OrderItem>();
                infoList.Result.AddRange(Response);
            }
            // Only Result is copied into the returned response. Status, message and code from
            // ItemsList_Json are not carried over.
            SelectResponse<List<OrderItem>> oi = new SelectResponse<List<OrderItem>>();
            (oi).Result = infoList.Result;
            SelectResponse<List<OrderItem>> list = oi;
            return list;
        }

        /// <summary>
        /// Queues an MOQ reset for one estimate and returns at once with a notification message.
        /// The plan stage is set to 4 first. If that fails, nothing is queued and the stage error
        /// message is returned with code "1".
        /// </summary>
        [ActionMethod(UniqueName = "galmelio_transact_orders_resetmoq_proc", MethodName = "resetmoq_proc", ModuleName = "orders", PackageName = "galmelio", AppName = "transact", Description = "reset moq from proc", ApiName = "reset moq from proc", ParamName1 = "estimateid")]
        public async Task<ActionResponse> ResetMOQAsync(ActionRequest arequest, long EstimateId)
        {
            var srequest = SelectRequest.FromRequest(arequest);

            ActionResponse stageRes = await ChangePurchasePlanStageAsync(arequest, 4, EstimateId);
            if (stageRes.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("1", stageRes.Message);

            }
            // If the app lookup finds nothing, InstalledAppId stays 0 and the task is still queued
            // with that id.
            var _appManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            long InstalledAppId = 0;
            string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (InstalledAppInfo.Result != null)
            {
                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
            }
            // EstimateNo stays empty when the estimate is not found, so the task title becomes "''
            // - Reset MOQ".
            string EstimateNo = "";
            var _estimateManager = Unibase.Dependency.DependencyConfig.Resolve<Estimates.Managers.IEstimateManager>();
            SelectResponse<Estimates.Infos.Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);
            if (EstimateInfo.Result != null)
            {
                EstimateNo = EstimateInfo.Result.EstimateNo;
            }
            var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
            // The lambda defers the reset so the reminder manager decides when it runs. An
            // estimate number E-7, for example, gives the title "'E-7' - Reset MOQ".
            await _reminderManager.RunUnibaseTaskAsync(arequest, $"'{EstimateNo}' - Reset MOQ", () => ResetMOQsAsync(arequest, EstimateId), true, InstalledAppId, EstimateId);


            return ActionResponse.CreateSuccessResponse("You will receive a notification once Reset MOQ is Completed.");
        }
        /// <summary>
        /// Runs the reset stored procedure with the estimate id and the current user id inside a
        /// request transaction. Commit or rollback happens only when this method opened the
        /// transaction (StartedLocal). Inside an outer transaction, the outer caller ends it. On a
        /// procedure error, the procedure's message is returned with code "1".
        /// </summary>
        public async Task<ActionResponse> ResetMOQsAsync(ActionRequest arequest, long EstimateId)
        {
            using (RequestTransaction requestTrans = await arequest.BeginTransactionAsync("ResetMOQsAsync"))
            {
                var srequest = SelectRequest.FromRequest(arequest);
                List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                parameters.Add(new Unibase.Data.Parameter("p_estimateid", EstimateId));
                parameters.Add(new Unibase.Data.Parameter("p_userid", srequest.Identity.UserId));
                ActionResponse proc_result = await _repository.ExecuteProcedureAsync(arequest, "sp_purchaseplan_resetmoq", parameters);
                if (proc_result.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await arequest.RollbackTransactionAsync("ResetMOQsAsync");
                    return ActionResponse.CreateErrorResponse("1", proc_result.Message);
                }
                if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync("ResetMOQsAsync");

                return ActionResponse.CreateSuccessResponse("Reset MOQ Successfully Completed.");
            }

        }

        /// <summary>
        /// Follows the same stage, app and estimate lookups as the single-id overload. It also
        /// passes line of business, contact and branch to the background reset. Note that those
        /// three values are passed on in a different order from the parameter list.
        /// </summary>
        [ActionMethod(UniqueName = "galmelio_transact_orders_restmoq", MethodName = "resetmoq", ModuleName = "orders", PackageName = "galmelio", AppName = "transact", Description = "reset moq", ApiName = "reset moq", ParamName1 = "lobid", ParamName2 = "branchid", ParamName3 = "contactid", ParamName4 = "estimateid")]
        public async Task<ActionResponse> ResetMOQAsync(ActionRequest arequest, long LobId, long BranchId, long ContactId, long EstimateId)
        {
            var srequest = SelectRequest.FromRequest(arequest);

            ActionResponse stageRes = await ChangePurchasePlanStageAsync(arequest, 4, EstimateId);
            if (stageRes.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("1", stageRes.Message);
            }
            var _appManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            long InstalledAppId = 0;
            string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (InstalledAppInfo.Result != null)
            {
                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
            }
            string EstimateNo = "";
            var _estimateManager = Unibase.Dependency.DependencyConfig.Resolve<Estimates.Managers.IEstimateManager>();
            SelectResponse<Estimates.Infos.Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, EstimateId);
            if (EstimateInfo.Result != null)
            {
                EstimateNo = EstimateInfo.Result.EstimateNo;
            }
            var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
            // The background work receives a new request that carries only the caller's identity,
            // instead of arequest itself.
            ActionRequest _workerRequest = new() { Identity = arequest.Identity };
            // This call is not awaited, so the success message below is returned without waiting
            // for RunUnibaseTaskAsync to finish.
            _reminderManager.RunUnibaseTaskAsync(arequest, $"'{EstimateNo}' - Reset MOQ", () => ResetMOQsAsync(_workerRequest, EstimateId, LobId, ContactId, BranchId), true, InstalledAppId, EstimateId);

            return ActionResponse.CreateSuccessResponse("You will receive a notification once Reset MOQ is Completed.");
        }

        /// <summary>
        /// Update Purchase Plan Details
        /// </summary>
        /// <param name="request"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        [ActionMethod(UniqueName = "galmelio_transact_orders_updatepurchaseplandetails", MethodName = "updatepurchaseplandetails", ModuleName = "orders", PackageName = "galmelio", AppName = "transact", Description = "updatepurchaseplandetails", ApiName = "updatepurchaseplandetails")]
        public async Task<ActionResponse<List<OrderItem>>> UpdatePurchasePlanDetailsAsync(ActionRequest request, Galmelio.Transact.Orders.Requests.PurchasePlan obj)
        {
            // A zero EstimateId is rejected before anything is written.
            if (obj.EstimateId == 0)
            {
                return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", "Purchase Plan Not Found");
            }
            // The keys are column names on galmeliotransact_estimates. Ids, display texts and the
            // all-branches flag are written exactly as they arrive on the request object.
            var _values = new Dictionary<string, object>
            {
                { "branchids", obj.BranchIds },
                { "companyids", obj.CompanyIds },
                { "branchids_text", obj.BranchNames },
                { "companyids_text", obj.CompanyNames },
                { "isgenerateforallbranches", obj.IsGenerateForAllBranches }
            };
            Update result = new Update("galmeliotransact_estimates").Values(_values).Where(Exp.Eq("estimateid", obj.EstimateId));
            // The update result is not inspected. The success response with a null list is
            // returned whatever the update outcome.
            var res = await _repository.ExecuteAsync(request, result);

            return ActionResponse<List<OrderItem>>.CreateSuccessResponse("Updated Successfully", null);
        }

        /// <summary>
        /// Stores a JSON snapshot of the estimate before and after a change, together with the
        /// serialized identity and the request transaction id. RefGuId and RefId come from newInfo,
        /// not from the EstimateId parameter. The commit runs only when this method opened the
        /// transaction.
        /// </summary>
        public async Task<ActionResponse> SavePurchasePlanAudit(ActionRequest arequest, Estimates.Infos.Estimate oldInfo, Estimates.Infos.Estimate newInfo, long EstimateId)
        {
            using (RequestTransaction requestTrans = await arequest.BeginTransactionAsync("SavePurchasePlanAudit"))
            {
                Unibase.Platform.Managers.IAuditManager _auditManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Managers.IAuditManager>();
                // Every audit record saved here carries sync status 2.
                int syncStatusId = 2;
                AuditProcess auditobj = new()
                {
                    OldEntity = JsonSerializer.Serialize(oldInfo),
                    NewEntity = JsonSerializer.Serialize(newInfo),
                    TableName = "galmeliotransact_estimates",
                    TransactionId = arequest.TransactionId,
                    AuthToken = JsonSerializer.Serialize(arequest.Identity),
                    RefGuId = newInfo.VersionGuid,
                    RefId = newInfo.EstimateId,
                    SyncStatusId = syncStatusId
                };
                await _auditManager.SaveAuditObjectAsync(arequest, auditobj);
                if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync("SavePurchasePlanAudit");
                return ActionResponse.CreateSuccessResponse("Audit Saved Successfully.");
            }
        }


        /// <summary>
        /// Get the Cart Items
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="ContactId"></param>
        /// <param name="LobId"></param>
        /// <returns></returns>
        [SelectMethod(UniqueName = "galmelio_transact_orders_getcartitems", MethodName = "getcartitems", ModuleName = "orders", PackageName = "galmelio", AppName = "transact", Description = "getcartitems", ApiName = "getcartitems", ParamName1 = "contactid", ParamName2 = "lobid")]
        public async Task<SelectResponse<List<CartItem>>> GetCartItemsAsync(SelectRequest srequest, long ContactId, long LobId)
        {
            // Contact and line of business always filter the list, so passing 0 matches only rows
            // stored with 0 in those columns.
            var Filter = srequest.Filter();
            Filter &= Exp.Eq(CartItem.Property.CONTACTID.ToString(), ContactId);
            Filter &= Exp.Eq(CartItem.Property.LOBID.ToString(), LobId);

            srequest.Filter(Filter);
            return await GetListAsync<CartItem>(srequest);
        }
        /// <summary>
        /// Returns a single cart item for a contact and line of business. An ItemId of 0 leaves out
        /// the item condition, so the lookup then uses only contact and line of business.
        /// </summary>
        public async Task<SelectResponse<CartItem>> GetCartItemAsync(SelectRequest srequest, long ContactId, long ItemId, long LobId)
        {
            var Filter = srequest.Filter();
            Filter &= Exp.Eq(CartItem.Property.CONTACTID.ToString(), ContactId);
            Filter &= Exp.Eq(CartItem.Property.LOBID.ToString(), LobId);
            // Only this condition is optional; contact and line of business are always applied.
            if (ItemId != 0)
                Filter &= Exp.Eq(CartItem.Property.ITEMID.ToString(), ItemId);

            srequest.Filter(Filter);
            return await GetSingleAsync<CartItem>(srequest);
        }

        #region BACK ORDERS

        /// <summary>
        /// Get Orders From Biz 
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="LobName"></param>
        /// <param name="FromDate"></param>
        /// <param name="ToDate"></param>
        /// <returns></returns>
        private async Task<SelectResponse<List<OrderInfo>>> GetOrdersFromBizAsync(SelectRequest srequest, string LobName, string FromDate, string ToDate, int OrderTypeId, string DateColumn)
        {
            // Both dates must match yyyyMMddHHmmss exactly, 14 digits, using the invariant
            // culture. Any other shape makes ParseExact throw FormatException before the LobName
            // check runs.
            DateTime fromDate = DateTime.ParseExact(FromDate, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            DateTime toDate = DateTime.ParseExact(ToDate, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            var filter = srequest.Filter();
            filter &= Exp.Between(DateColumn.ToString(), fromDate, toDate);
            // Any status except Draft passes, compared as the enum's integer value.
            filter &= !Exp.Eq(Order.Property.ORDERSTATUSID.ToString(), (int)Galmelio.Transact.Orders.Enums.OrderStatus.Draft);
            filter &= Exp.Eq(Order.Property.ORDERTYPEID.ToString(), OrderTypeId);
            srequest.SortBy(new SortList { new Sort(Order.Property.ORDERDATE.ToString(), Unibase.Data.Enums.SortOrder.Descending) });
            // This check runs after the filter is built. The error response has no Result and uses
            // the code text "NotFound", while the empty case below uses "404".
            if (string.IsNullOrEmpty(LobName))
            {
                return new SelectResponse<List<OrderInfo>>()
                { Message = "LobName is Mandatory", Code = HttpStatusCode.NotFound.ToString() };
            }
            // LobName is matched as a string equality on the order's line-of-business name.
            filter &= Exp.EqString(Order.Property.LOBNAME.ToString(), LobName);
            srequest.Filter(filter);

            // Orders come from GetOrdersAsync using the filter and sort now stored on srequest.
            var list = (await GetOrdersAsync(srequest)).Result;
            if (list.Count == 0)
            {
                return new SelectResponse<List<OrderInfo>>()
                { Message = "Order data not found", Code = Convert.ToString(404) };
            }
            List<OrderInfo> models = new List<OrderInfo>();
            OrderInfo OModel = new OrderInfo();

            // Orders are processed one at a time, awaiting each ProcessOrderAsync call. Results
            // keep the same newest-first order as the query.
            foreach (var order in list)
            {
                OModel = await ProcessOrderAsync(srequest, order);

                models.Add(OModel);
            }
            SelectResponse<List<OrderInfo>> oi = new SelectResponse<List<OrderInfo>>();
            oi.Result = models;
            return oi;
        }


        /// <summary>
        /// Get Orders From Biz By Order Date
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="LobName"></param>
        /// <param name="FromDate"></param>
        /// <param name="ToDate"></param>
        /// <returns></returns>
        [SelectMethod(UniqueName = "galmelio_transact_orders_getordersfrombiz", MethodName = "getordersfrombiz", ModuleName = "orders", PackageName = "galmelio", AppName = "transact", Description = "getordersfrombiz", ApiName = "getordersfrombiz", ParamName1 = "lobname", ParamName2 = "fromdate", ParamName3 = "todate", ParamName4 = "ordertypeid")]
        public async Task<SelectResponse<List<OrderInfo>>> GetOrdersFromBizAsync(SelectRequest srequest, string LobName, string FromDate, string ToDate, int OrderTypeId)
        {
            // Selects orders by order date within the range.
            return await GetOrdersFromBizAsync(srequest, LobName, FromDate, ToDate, OrderTypeId, "orderdate");
        }
        /// <summary>
        /// Same as the order-date query, but the range applies to the last-updated date, so orders
        /// changed in the window are returned whatever their order date.
        /// </summary>
        [SelectMethod(UniqueName = "galmelio_transact_orders_getordersfrombizbylastupdateddate", MethodName = "getordersfrombizbylastupdateddate", ModuleName = "orders", PackageName = "galmelio", AppName = "transact", Description = "getordersfrombizbylastupdateddate", ApiName = "getordersfrombizbylastupdateddate", ParamName1 = "lobname", ParamName2 = "fromdate", ParamName3 = "todate", ParamName4 = "ordertypeid")]
        public async Task<SelectResponse<List<OrderInfo>>> GetOrdersFromBizByLastUpdatedDateAsync(SelectRequest srequest, string LobName, string FromDate, string ToDate, int OrderTypeId)
        {
            return await GetOrdersFromBizAsync(srequest, LobName, FromDate, ToDate, OrderTypeId, "lastupdateddate");
        }
        #endregion
    }
}
