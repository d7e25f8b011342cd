/*
 * Validates a work order stage change before it is applied, using the target stage's RefStatusId
 * as the new status and the stored order's RefStatusId as the old one. Certain transitions are
 * refused outright, Progress requires enough delivered stock for the order's lines, Completed
 * requires every task linked to the order's VersionGuid to be completed, and Rejected or Void
 * voids the order's production receipts. Managers are resolved from DependencyConfig on each call,
 * and the two raw SQL queries run through BaseManager._dbContext on the connection from
 * GetConnectionAsync. Any error response blocks the change, and a success response lets it
 * proceed.
 */
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Communications.Enums;
using Unibase.Platform.Communications.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Enums;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using DcTypes = Galmelio.Transact.Inventory.Enums.DcType;
using RefStatuses = Unibase.Data.StageStatuses;

namespace Galmelio.Transact.Orders.ActionProviders
{
    /// <summary>
    /// Doc-property handler for work order stage changes. OnChangingAsync can veto a change before
    /// it is applied. OnChangedAsync does nothing.
    /// </summary>
    class WorkOrderStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.WorkOrderStageChangeActionProvider";

        public string FormActionName => "WorkOrderStageChange";

        public string Description => "To check validations while changing stage";

        public int ActionType => (int)FormActionTypes.DocPropertyChanged;

        public UniqueKey UniqueId => Actions.WorkOrderStageChange;

        public override Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // Returns a null Task rather than a completed one, so callers must tolerate null.
            return null;
        }
        /// <summary>
        /// NewId is read as a stage id and VersionGuid identifies the order. OldId is copied into a
        /// local but the checks below never read it.
        /// </summary>
        public async override Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string VersionGuid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            var _orderManager = DependencyConfig.Resolve<IOrderManager>();
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
            // Reads use srequest, while the save and void calls receive the original request.
            var srequest = SelectRequest.FromRequest(request);
            var _taskManager = DependencyConfig.Resolve<ITaskManager>();
            var _dcManager = DependencyConfig.Resolve<IDcManager>();


            // The target stage's RefStatusId is compared against OrderStatus values, so stage
            // statuses and order statuses must share the same numbering.
            var stageInfo = await _stageManager.GetStageAsync(srequest, NewId);
            // If the target stage is not found, every check is skipped and success is returned.
            if (stageInfo.Result != null)
            {
                int NewRefStatusId = stageInfo.Result.RefStatusId;
                // The order is looked up by VersionGuid, not by a numeric id, and its OrderId and
                // BranchId drive both SQL queries.
                var orderInfo = await _orderManager.GetOrderAsync(srequest, VersionGuid);
                if (orderInfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse("1", "Order Not Found.");
                }

                // The old status is read from the stored order, not from obj.OldId.
                int OldRefStatusId = orderInfo.Result.RefStatusId;
                if (OldRefStatusId == (int)OrderStatus.Ready)
                {

                    if (NewRefStatusId == (int)OrderStatus.Todo || NewRefStatusId == (int)OrderStatus.Progress || NewRefStatusId == (int)OrderStatus.Cancelled)
                    {

                        return ActionResponse.CreateErrorResponse("1", "Work Order Stage cannot be changed to " + (OrderStatus)NewRefStatusId);
                    }
                }
                if (OldRefStatusId == (int)OrderStatus.Progress || OldRefStatusId == (int)OrderStatus.Todo)
                {
                    if (NewRefStatusId == (int)OrderStatus.Completed)
                    {
                        return ActionResponse.CreateErrorResponse("1", "Work Order Stage cannot be changed to " + (OrderStatus)NewRefStatusId);
                    }
                }
                #region Check Stock Availablity for Items provided in WorkOrder
                // Note that the stock check runs when the new status is Progress. When it passes,
                // operation tasks are saved and the method returns early, skipping the checks
                // below.
                if (NewRefStatusId == (int)OrderStatus.Progress)
                {
                    int[] RefStatusIds = { (int)RefStatuses.Active, (int)RefStatuses.Default };
                    // The dc type ids 1 and 2 are included in the stock sum as they stand.
                    int[] DcTypeIds = { 1, 2 };
                    // Delivery documents whose stage status is Active or Default are excluded from
                    // availability.
                    var exp = !Exp.In("refstatusid", RefStatusIds);
                    // Only Dc types 1 and 2 shipped from the order's own branch count toward
                    // stock.
                    exp &= Exp.In("dctypeid", DcTypeIds);
                    exp &= Exp.Eq("shipbranchid", orderInfo.Result.BranchId);

                    // Subquery giving net delivered quantity per item, computed as summed inbound
                    // minus summed outbound, with coalesce treating missing sums as 0. For
                    // example, 10 in and 4 out gives availqty 6.
                    var select1 = new Unibase.Data.Sql.Select()
                       .From("galmeliotransact_dcitems dci")
                       .InnerJoin("galmeliotransact_dcs dc", Exp.EqColumns("dc.dcid", "dci.dcid"))
                       .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "dc.stageid"))
                       .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                       .Where(exp).GroupBy("itemid")
                       .Columns(@"coalesce(sum(dci.in_deliveredqty), 0) - coalesce(sum(dci.out_deliveredqty), 0) as availqty, dci.itemid");

                    // Selects this order's lines whose quantity exceeds the available stock, where
                    // the left join and coalesce make an item with no delivery rows count as 0.
                    // The filter keeps only lines with a nonzero parentid and itemtypeid 2. A line
                    // needing 8 against availqty 6 is included. Each matching SKU is wrapped in
                    // single quotes and the results are joined with comma-space, for example 'A',
                    // 'B'.
                    var select = new Unibase.Data.Sql.Select()
                     .From("galmeliotransact_orderitems oi")
                     .InnerJoin("galmeliotransact_items i", Exp.EqColumns("oi.itemid", "i.itemid"))
                     .LeftOuterJoin(select1, "q", Exp.EqColumns("oi.itemid", "q.itemid"))
                     .Columns(@"'''' || string_agg(i.sku, ''', ''')  || '''' as SKUs")
                     .Where("oi.orderid", orderInfo.Result.OrderId).Where(Exp.GtColumns("oi.quantity", "coalesce(availqty, 0)")).Where(!Exp.Eq("oi.parentid", 0) & Exp.Eq("oi.itemtypeid", 2));




                    string ErrorMsg = "Stock Not Available for Items with SKU - ";

                    // The SQL text and its bound parameters both come from the same builder, so
                    // they must be generated from the same select object.
                    string Sql = @select.ToString();
                    var Param = @select.GetParameters(Unibase.Data.Sql.SqlDialect.Default());
                    string SKUs = await BaseManager._dbContext.ExecuteScalarAsync<string>(await GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Text, Param);
                    // string_agg over no rows yields NULL, so a null or empty result means every
                    // line has enough stock.
                    if (!string.IsNullOrEmpty(SKUs))
                    {
                        ErrorMsg = ErrorMsg + " " + SKUs;
                        return ActionResponse.CreateErrorResponse("500", ErrorMsg);
                    }
                    // Operation tasks are saved only after the stock check passes.
                    var workOrderOperationTask_res = await _orderManager.SaveWorkOrderOperationsTaskAsync(request, orderInfo.Result.OrderId, VersionGuid, false);
                    // The manager's failure message is returned as is, and the stage change is
                    // blocked.
                    if (workOrderOperationTask_res.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse.CreateErrorResponse("500", workOrderOperationTask_res.Message);
                    }

                    return ActionResponse.CreateSuccessResponse("Work Order Stage Changed Successfully");

                }

                #endregion

                #region Check Any Pending Tasks With RefGuid To Void this WorkOrder To Complete
                if (NewRefStatusId == (int)OrderStatus.Completed)
                {
                    // Tasks are matched to the order through its VersionGuid used as the reference
                    // guid.
                    var tasksInfo = await _taskManager.GetTasksByRefGuidAsync(srequest, VersionGuid.ToString());
                    // If the task lookup returns null, the flow falls through to the final success
                    // response, so completion is allowed.
                    if (tasksInfo.Result != null)
                    {
                        // Any task not in the Completed status blocks completion.
                        tasksInfo.Result = tasksInfo.Result.FindAll(x => x.RefStatusId != (int)TaskStatuses.Completed).ToList();
                        if (tasksInfo.Result.Count > 0)
                        {
                            return ActionResponse.CreateErrorResponse("500", "All Tasks are not yet completed");
                        }
                        // Returns early once all tasks are completed, so the Rejected and Void
                        // branch is never reached in the same call.
                        return ActionResponse.CreateSuccessResponse("Work Order Stage Changed Successfully");
                    }
                }
                else if (NewRefStatusId == (int)OrderStatus.Rejected || NewRefStatusId == (int)OrderStatus.Void)
                {
                    // Rejecting or voiding a Completed order is refused. Otherwise, the order's
                    // production receipts are voided.
                    if (OldRefStatusId != (int)OrderStatus.Completed)
                    {
                        #region Void ProductionReceipts if any related to that Order

                        // These initial values are overwritten below once the query is built.
                        Unibase.Data.Sql.Select select = null;
                        string Sql = "";
                        var Param = new System.Collections.Generic.List<Unibase.Data.Parameter>();

                        int[] RefStatusIds = { (int)RefStatuses.Active, (int)RefStatuses.Default };
                        // Production receipts whose stage status is Active or Default are left out
                        // of the id list.
                        var exp = !Exp.In("refstatusid", RefStatusIds);
                        // Limits the ids to production receipt documents attached to this order
                        // through dc.orderid.
                        exp &= Exp.Eq("dctypeid", (int)DcTypes.ProductionReceipts);
                        exp &= Exp.Eq("o.orderid", orderInfo.Result.OrderId);
                        select = new Unibase.Data.Sql.Select()
                          .From("galmeliotransact_orders o")
                          .InnerJoin("galmeliotransact_dcs dc", Exp.EqColumns("dc.orderid", "o.orderid"))
                          .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "dc.stageid"))
                          .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                          .Where(exp).Columns("string_agg(dc.dcid::text, ',') as dcids");
                        Sql = @select.ToString();
                        Param = @select.GetParameters(Unibase.Data.Sql.SqlDialect.Default());

                        // Returns NULL when no production receipts match, which skips the void
                        // loop.
                        string DcIds = await BaseManager._dbContext.ExecuteScalarAsync<string>(await GetConnectionAsync(srequest), Sql, Unibase.Data.Enums.InstructionType.Text, Param);
                        if (!string.IsNullOrEmpty(DcIds))
                        {
                            // string_agg yields comma-joined ids, for example "12,15". Empty
                            // pieces are dropped before parsing.
                            var Dcs_Array = DcIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                            if (Dcs_Array.Length > 0)
                            {
                                // The ids come from dcid::text, so each piece parses as a long.
                                // The sequence "12,15" becomes the array [12, 15].
                                long[] Dc_Ids = System.Array.ConvertAll<string, long>(Dcs_Array, s => long.Parse(s));

                                for (int d = 0; d < Dc_Ids.Length; d++)
                                {
                                    // Receipts are voided one at a time. The first failure stops
                                    // the loop and leaves earlier voids in place.
                                    var voidDc_res = await _dcManager.VoidDCAsync(request, Dc_Ids[d], false);
                                    if (voidDc_res.Status == ResponseStatus.Failure)
                                    {
                                        return ActionResponse.CreateErrorResponse("500", voidDc_res.Message);
                                    }

                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Old status Completed combined with new status Rejected or Void ends
                        // here, and no receipts are voided.
                        return ActionResponse.CreateErrorResponse("500", "Can't Void Completed Work Order");
                    }
                }
                #endregion
            }

            // Reached when the target stage is not found, when the new status is none of Progress,
            // Completed, Rejected or Void, when the task lookup for Completed returns null, or
            // after all production receipts are voided.
            return ActionResponse.CreateSuccessResponse("Work Order Stage Changed Successfully");
        }
    }
}
