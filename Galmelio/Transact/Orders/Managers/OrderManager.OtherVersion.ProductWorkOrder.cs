/*
 * Saves a batch of work-order operations under an order, records each one's state history and then
 * moves the order and its other active work orders to their next review state. Before anything is
 * written, each operation's Guid is looked up in the work-order table, so the wrapped function
 * runs in edit mode with the edit permission when any of them already exists, and in add mode
 * otherwise. Inside the wrapped function every operation is checked for dates, upserted, given its
 * version clone and logged. The last steps use the order id found during the loop.
 */
using Galmelio.Paybacks.Logics;
using Galmelio.Paybacks.Proxies;
using Galmelio.Transact.Helpers;
using Galmelio.Transact.Objects.External;
using Galmelio.Transact.Orders.Collections;
using Galmelio.Transact.Orders.Data;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Events;
using Galmelio.Transact.Orders.Fakes;
using Galmelio.Transact.Orders.Helpers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Models;
using Galmelio.Transact.Orders.Proxies;
using Galmelio.Transact.Orders.Repositories;
using System.Data;
using Unibase.Platform.Common.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Logics;

using Unibase.Platform.Managers;

using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Objects.External.Requests;
using Unibase.Platform.CoreForms.Helpers;

namespace Galmelio.Transact.Orders.Managers
{
    /// <summary>
    /// Contains the business logic for Order entity.
    /// </summary>
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Returns a one-item list: either an error marker when an operation's end date precedes
        /// its start date, or the next active work order of the order and its new state. OrderId is
        /// the order's parent key for work orders, and OrderVersionGuid picks the order row whose
        /// state is read and updated.
        /// </summary>
        public async Task<ActionResponse<List<Infos.WorkOrderOperation>>> GetProductWorkOrderAsync(ActionRequest request, List<Requests.WorkOrderOperation> obj, long OrderId, string OrderVersionGuid)
        {
            Infos.WorkOrderOperation befInfo = null;
            Trace.LogInformation($"{nameof(GetProductWorkOrderAsync)} - Request Id = {request.CurrentExecutionContext.CallerTransactionId}");
            long Order_Id = OrderId;
            var isNew = true;
            long orderWorkOrderId;
            DateTime OrderStartDate;
            DateTime OrderEndDate;
            bool IsFullOrder = false;

            long OrderWorkOrderId = 0;
            var orderEntityConfigId = request.EntityOptions.EntityConfigId;
            // Queries against the work-order table run with this config swapped into
            // request.EntityOptions, and the order config is restored before the order-level
            // steps.
            long workOrderEntityConfigId = EntityConfigs.Order_WorkOrderOperationTypes.EntityConfigId;

            // An operation already stored under its Guid makes the call an edit. The mode and the
            // permission below are chosen from isNew before the function runs, so it is known here.
            request.EntityOptions.EntityConfigId = workOrderEntityConfigId;
            foreach (var workOp in obj)
            {
                var stored = await Repository.Value.QueryListAsync<dynamic>(request, @"SELECT ""Guid"" from peb_txn_order_workorders where ""Guid""= @Guid", new { guid = workOp.Guid });
                if (stored != null && stored.Any())
                    isNew = false;
            }
            request.EntityOptions.EntityConfigId = orderEntityConfigId;

            return await this.ExecuteFunctionAsync(async () =>
            {
                foreach (var workOp in obj)
                {
                    IsFullOrder = workOp.IsFullOrder;
                    string strOrderWorkOrder = @"select unid from peb_txn_order where guid = @Guid";

                    // The order row is found by the version Guid on every pass, so
                    // OrderWorkOrderId ends up holding the order's unid for the date lookup and
                    // the final state update.
                    var ddd = await Repository.Value.QueryListAsync<dynamic>(request, strOrderWorkOrder, new { guid = OrderVersionGuid });

                    if (ddd != null)
                    {
                        orderWorkOrderId = Convert.ToInt64(ddd.Select(s => s.UNID).FirstOrDefault());
                        OrderWorkOrderId = orderWorkOrderId;
                    }

                    request.EntityOptions.EntityConfigId = workOrderEntityConfigId;

                    //Default EntityConfigId pass
                    string strValidateGuid = @"SELECT ""Guid"" from peb_txn_order_workorders where ""Guid""= @Guid";
                    var result = await Repository.Value.QueryListAsync<dynamic>(request, strValidateGuid, new { guid = workOp.Guid });

                    // WorkOrderIdInDb is cleared per operation, so it holds at most the stored id
                    // of the operation being processed.
                    WorkOrderIdInDb.Value.Clear();
                    if (result != null && result.Any())
                    {
                        isNew = false;

                        string strSelect = @"select unid from peb_txn_order_workorders where ""Guid""= @Guid";
                        var res = await Repository.Value.QueryListAsync<dynamic>(request, strSelect, new { guid = workOp.Guid });
                        if (res.Select(s => s.UNID).FirstOrDefault() != null)
                        {
                            var WorkOrderId = Convert.ToInt64(res.Select(s => s.UNID).FirstOrDefault());
                            WorkOrderIdInDb.Value.Add(WorkOrderId, workOp.Guid);
                        }

                        #region versioning logic
                        // For an existing operation, the version active at its VersionStartTime is
                        // fetched into befInfo, which later drives the multiple-factor sync and
                        // the version clone.
                        var entityTransactionId = await GetVersionGuid(request, workOp.Version.VersionStartTime, workOp.Guid);

                        befInfo = await GetOrderCalculationVersion(request, entityTransactionId, (EntityConfigs.Order_WorkOrderOperationTypes.EntityConfigId).ToString());

                        #endregion

                    }

                    // A full order ends at the latest schedule-of-rates due date under the order,
                    // or at the promised delivery date when there are none. Otherwise the end date
                    // equals the version start time, or the current time when that is null.
                    if (IsFullOrder)
                    {
                        string strMaxDate = @"select max(""Header_DueDate"") from peb_txn_order_scheduleofrates where ""_ParentId""=@UNID";
                        var maxDate = await Repository.Value.QueryFirstOrDefaultAsync<DateTime?>(request, strMaxDate,
                            new { unid = OrderWorkOrderId });

                        if (maxDate != null)
                            OrderEndDate = Convert.ToDateTime(maxDate);
                        else
                            OrderEndDate = workOp.PromisedDeliveryDate;
                    }
                    else
                        OrderEndDate = (workOp.Version.VersionStartTime == null) ? DateTime.Now : (DateTime)workOp.Version.VersionStartTime;

                    OrderStartDate = (workOp.Version.VersionStartTime == null) ? DateTime.Now : (DateTime)workOp.Version.VersionStartTime;

                    // For example, a full order with a promised delivery date on the 10th and a
                    // version start on the 12th gives end < start, so the call returns the "Wrong"
                    // marker with an HTML error summary and stops before that operation is saved.
                    if (OrderEndDate < OrderStartDate)
                    {
                        var ret1 = new List<Infos.WorkOrderOperation>();
                        ret1.Add(new Infos.WorkOrderOperation());
                        ret1[0].ListBoxResult.Value = "Wrong";
                        ret1[0].ListBoxResult.Text = "Wrong";
                        ret1[0].ListBoxResult.Summary = "<div class='Msg_Error' style='width: 165px; font-weight:bold;'>Cannot Add. Order End Date Cannot be less than Order Start Date</div>";
                        return new ActionResponse<List<Infos.WorkOrderOperation>>(ret1);
                    }

                    // The upsert runs under the order config, so the converted entity is saved in
                    // the order's entity context.
                    request.EntityOptions.EntityConfigId = orderEntityConfigId;

                    var converted = workOp.ConvertTo<Requests.WorkOrderOperation, Entities.WorkOrderOperation>();

                    // The check-in and version flags come from manager state set elsewhere, and a
                    // null counts as false.
                    var r = await Repository.Value.UpsertAsync(request, null, converted, (isCheckInMode ?? false), (isCheckInMode ?? false), isVersionActive: isVersionActive ?? false, versionGuid: versionGuid);

                    var muliplefactorval = workOp.Multiplefactor;

                    if (befInfo != null)
                    {
                        // Sync runs only when a prior version with an original doc link exists and
                        // the multiple factor changed, including a change from a value to null or
                        // the reverse.
                        if (((muliplefactorval != null && muliplefactorval.Value != befInfo.Multiplefactor.Value) || (muliplefactorval == null && befInfo.Multiplefactor.Value != null)) && befInfo.__OriginalDocLink != null)
                        {
                            // Reads the factor from the first schedule of rates of the first child
                            // request, so the operation must carry at least one of each.
                            var sor = await Repository.Value.QuerySingleAsync<dynamic>(request,
                        @"SELECT ""Multiplefactor_Value"" FROM public.peb_txn_order_scheduleofrates
                          WHERE ""_ParentId"" = @_ParentId AND ""Unid"" = @_SoRUnid"
                        , new { _ParentId = r.UNID.ToString(), _SoRUnid = workOp.ChildEntity.Requests[0].ScheduleofRate[0].UNId });

                            string multipleFactorValue = Convert.ToString(sor.Multiplefactor_Value);

                            // Only material-specification and quantity-breakup rows still holding
                            // the value '3' under this work order take the new factor; other
                            // values are left as they are.
                            await Repository.Value.ExecuteAsync(request,
                                @"UPDATE public.peb_txn_order_materialspecifications
                                SET ""MultipleFactor_Value"" = @MultipleFactorValue
                                WHERE ""_ParentId"" = @UNID AND ""MultipleFactor_Value"" = '3'",
                                new { UNID = r.UNID.ToString(), MultipleFactorValue = multipleFactorValue });

                            await Repository.Value.ExecuteAsync(request,
                                @"UPDATE public.peb_txn_order_orderquantitybreakups
                                SET ""MultipleFactorMultiplyFactor_Value"" = @MultipleFactorValue
                                WHERE ""_ParentId"" = @UNID AND ""MultipleFactorMultiplyFactor_Value"" = '3'",
                                new { UNID = r.UNID.ToString(), MultipleFactorValue = multipleFactorValue });
                        }
                    }

                    // Called for every operation, new ones included, with befInfo passed as it
                    // currently stands.
                    await CloneWorkOrderVersion(request, befInfo, r.UNID);

                    var prevWorkOrderEvent = workOp.WorkOrderState.Selected;

                    //Order WorkOrderEntity History Status
                    var history = new Dictionary<string, string>();

                    // The state recorded is the one chosen in the request, falling back to the
                    // saved entity's state. The previous-state map is passed empty, and an event
                    // is published.
                    var sth = await this.Channel.AddEntityStateHistoryAsync(this.CreateRequest(request),
                        entityConfig: EntityConfigs.Order_WorkOrderOperationTypes,
                        entityId: r.UNID, entityState: prevWorkOrderEvent ?? r.WorkOrderState.Selected, previousState: history,
                        responsibleUser: request.CurrentExecutionContext.LoginId,
                        responsibleProgram: this.const_SystemAccount, responsibleModule: string.Empty,
                        signature: string.Empty, action: request.FunctionName, error: string.Empty,
                        publishEvent: true, executionContext: request.CurrentExecutionContext, eventPublishMode: 0).ConfigureAwait(false);

                }

                // When an order row was found, a quotation moves to quotation review, and any
                // other state moves to contract review.
                if (OrderWorkOrderId != 0)
                {
                    string strSql = @"SELECT ""__EntityState""  FROM public.peb_txn_order where ""Guid""  = @Guid";

                    var state = await Repository.Value.QueryFirstOrDefaultAsync<string>(request, strSql, new { Guid = OrderVersionGuid });

                    string strSql1 = @"UPDATE peb_txn_order set ""__EntityState""= @__EntityState where ""Unid""= @Unid";

                    string __EntityState;

                    if (state == "PEB_Quotation")
                        __EntityState = "PEB_QuotationReview";
                    else
                        __EntityState = "PEB_ContractReview";

                    await Repository.Value.ExecuteAsync(request, strSql1, new { __EntityState = __EntityState, Unid = OrderWorkOrderId });
                }

                //Order WorkOrder Entity update
                string strSql4 = @"SELECT ""__EntityState""  FROM public.peb_txn_order where ""Guid""  = @Guid";
                // Reads the order state again after the update above, so the mapped next event
                // follows from the review state just written.
                var state1 = await Repository.Value.QueryFirstOrDefaultAsync<string>(request, strSql4, new { Guid = OrderVersionGuid });
                var stateWorkOrder = EventHelper.GetCustomFieldEvents(EventHelper.LeanOrders(state1));

                // Every active work order under the order whose Unid differs from OrderWorkOrderId
                // gets the next event as its entity state.
                string strEvent = $@"UPDATE peb_txn_order_workorders SET ""__EntityState"" = @__EntityState
                WHERE ""_ParentId"" = @_ParentId AND ""State_OrderWorkState_Value"" = 'A1.ActiveWorkOrder' AND ""Unid"" != @UNId";

                await Repository.Value.ExecuteAsync(request, strEvent, new { _ParentId = Order_Id, __EntityState = stateWorkOrder.NextEvent, UNId = OrderWorkOrderId });

                string strEvent1 = $@"SELECT ""Unid"" FROM peb_txn_order_workorders
                WHERE ""_ParentId"" = @_ParentId AND ""State_OrderWorkState_Value"" = 'A1.ActiveWorkOrder' AND ""Unid"" != @UNId";
                // QueryFirstOrDefaultAsync<long> yields 0 when no such work order exists, which
                // the branch below treats as "none".
                var unid = await Repository.Value.QueryFirstOrDefaultAsync<long>(request, strEvent1, new { _ParentId = Order_Id, UNId = OrderWorkOrderId });

                var ret = new List<Infos.WorkOrderOperation>();
                ret.Add(new Infos.WorkOrderOperation());
                // With a match, the result carries that work order's id and the new state. Without
                // one, the state is an empty string and UNID keeps its default.
                if (unid != 0)
                {
                    ret[0].UNID = unid;
                    ret[0].State.Selected = stateWorkOrder.NextEvent;
                }
                else
                    ret[0].State.Selected = "";

                // The mode and permission passed here were fixed by the pre-scan before the
                // function ran, even though the loop also sets isNew.
                return new ActionResponse<List<Infos.WorkOrderOperation>>(ret);
            }, isNew ? Constants.EXECUTE_ADD_NEW_ENTITY : Constants.EXECUTE_EDIT_EXISTING_ENTITY, strPermissionFunction: isNew ? WrappedFunctionTypes.OrderAddWorkorder : WrappedFunctionTypes.OrderEditWorkorder);
        }
    }
}
