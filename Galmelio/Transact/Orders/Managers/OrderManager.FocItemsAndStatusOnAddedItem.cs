/*
 * Recomputes the free (IsFoc) rows of an order from the offers that apply to its paid rows,
 * deletes the child rows under a parent order item, and moves an order to the status and workflow
 * stage that fit its current items. _RefreshFocItemsAsync first zeroes every existing IsFoc row,
 * then refills or adds rows from the offer payouts, and finally deletes any IsFoc row still at
 * zero quantity. _UpdateOrderStatusOnAddedItemAsync works inside a request transaction. It picks a
 * target status from the items, the employee's discount leverage and an approval check, then
 * changes the stage through IStageManager before it refreshes the order status. The id overload
 * only loads the order and its items and passes them to the main overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Apps.Managers;

using Galmelio.CRM.Leads.Managers;

using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Infos; 
using Galmelio.Paybacks.Requests;

using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;

using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Coupons.Managers;
using Galmelio.Transact.Coupons.Infos;

using Order = Galmelio.Transact.Orders.Infos.Order;
using OrderItem = Galmelio.Transact.Orders.Infos.OrderItem;
namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        public async Task<ActionResponse<OrderItem>> _RefreshFocItemsAsync(ActionRequest request, Order orderInfo, List<OrderItem> orderItemInfo)
        {

                // The select request is built from the same action request, so reads here and
                // saves through request use one caller context.
                var srequest = SelectRequest.FromRequest(request);

                long OrderId = orderInfo.OrderId;

                // Offers are looked up as Sales unless the order type is SalesReturn, in which
                // case SalesReturn offers apply.
                InvoiceApplyType invoiceApplyType = InvoiceApplyType.Sales;

                if (orderInfo.OrderTypeId == (int)OrderType.SalesReturn)
                {
                    invoiceApplyType = InvoiceApplyType.SalesReturn;
                }


                // Paid rows are copied with only ids, SKU and quantities, so GetRelatedOffersAsync
                // sees amounts bought but no prices or discounts.
                List<OrderItem> nonFocItems = orderItemInfo.Where(o=>o.IsFoc==false)
                                                           .Select(o=>new OrderItem()
                                                           {
                                                               OrderId = o.OrderId,
                                                                OrderItemId=o.OrderItemId,
                                                               ItemId = o.ItemId,
                                                               SKU = o.SKU,
                                                               Quantity = o.Quantity,
                                                               Packs = o.Packs,
                                                               Pieces =o. Pieces})
                                                           .ToList();

                List<OrderItem> focItems = orderItemInfo.Where(o => o.IsFoc == true).ToList();


                // A nonzero OrganizationId is used as the offer contact; otherwise the order's
                // OrgContactId is used.
                long contactId = orderInfo.OrganizationId == 0 ? orderInfo.OrgContactId : orderInfo.OrganizationId;
                var _offerManager = DependencyConfig.Resolve<IOfferManager>();
                DateTime OrderDate = orderInfo.OrderDate;
                // An unset date (DateTime.MinValue) or any date in 1901 is treated as missing, and
                // offers are matched against the current UTC time instead.
                if (OrderDate == DateTime.MinValue || OrderDate.Year == 1901)
                {
                    OrderDate = DateTime.UtcNow;
                }
                var volumeInfos = await _offerManager.GetRelatedOffersAsync(srequest, invoiceApplyType, OrderDate, contactId, nonFocItems);


                List<OrderItem> newfocitems = new List<OrderItem>();
                List<Requests.OrderItem> OrdItems = new List<Requests.OrderItem>();

                // Every existing IsFoc row is reset to zero quantity and totals before payouts are
                // applied. Rows that get a payout below are refilled; the rest stay at zero and
                // are deleted at the end of the method.
                if (focItems.Count > 0)
                {
                    for (int i = 0; i < focItems.Count; i++)
                    {
                        OrderItem item = focItems[i];
                        var entity = await _repository.GetAsync<OrderItemEntity>(srequest, item.OrderItemId);
                        entity.Quantity = 0;
                        entity.RowDiscount = 0;
                        entity.RowTotal = 0;
                        entity.Packs=0;
                        entity.Pieces = 0;

                        await _repository.SaveAsync<OrderItemEntity>(request, entity);
                    }
                }

                // Each offer volume can yield several item payouts; payouts with zero quantity are
                // ignored.
                if (volumeInfos.Result.Count > 0)
                {
                    for (int v = 0; v < volumeInfos.Result.Count; v++)
                    {
                        PlanVolume vol = volumeInfos.Result[v];
                        var ItemVolPayouts = vol.ItemVolumePayouts.FindAll(x => x.Quantity != 0);
                        for (int ip = 0; ip < ItemVolPayouts.Count; ip++)
                        {
                            var itempayout = ItemVolPayouts[ip];
                            // An existing IsFoc row is reused when it has the same ItemId and
                            // RefItemIds and its DiscountValue or DiscountPercent equals the
                            // payout discount. Otherwise a new row is requested.
                            OrderItem existingFocItem = focItems.Where(foc => foc.ItemId == itempayout.ItemId && (foc.DiscountValue == itempayout.Discount || foc.DiscountPercent == itempayout.Discount) && foc.RefItemIds == itempayout.RefItemIds).FirstOrDefault();
                            int Packs = 0;
                            decimal Pieces = 0;

                            // Splits the payout quantity into whole packs and leftover pieces. For
                            // example, with Quantity 25, PackCount 2 and PackSize 6, a pack count
                            // that rounds to 2 leaves 25 - 24 = 1, which gives 1/6 before the
                            // pieces value is rounded.
                            if (itempayout != null)
                            {
                                int onlyPacks = (int)RoundHelper.AwayFromZero(srequest, itempayout.Quantity / (itempayout.PackCount * itempayout.PackSize));
                                decimal remainingQty = itempayout.Quantity - (onlyPacks * itempayout.PackCount * itempayout.PackSize);
                                decimal onlyPieces = remainingQty / itempayout.PackSize;
                                Packs = onlyPacks;
                                Pieces = RoundHelper.AwayFromZero(srequest, onlyPieces);
                            }

                            if (existingFocItem == null)
                            {
                                // The new row stores the payout discount as DiscountPercent and
                                // keeps the payout's RefItemIds and RefOrderItemIds, which the
                                // matching above and later refreshes rely on.
                                Requests.OrderItem orderitemRequest = new Requests.OrderItem()
                                {
                                    OrderItemStatusId = 1,
                                    ItemId = itempayout.ItemId,
                                    SKU = itempayout.SKU,
                                    OrderId = OrderId,
                                    Quantity = itempayout.Quantity,
                                    Packs = Packs,
                                    Pieces = Pieces,
                                    DiscountPercent = itempayout.Discount,
                                    IsFoc = true,
                                    RefItemIds = itempayout.RefItemIds,
                                    RefOrderItemIds = itempayout.RefOrderItemIds,
                                    PriceTypeId=1,
                                   

                                };
                                OrdItems.Add(orderitemRequest);
                            }
                            else
                            {
                                // The row is read again from the repository because it was zeroed
                                // and saved above. Its Quantity is then 0 on the first match, so
                                // the added quantity, packs and pieces equal this payout's values.
                                // A second payout matching the same row adds on top.
                                var entity = await _repository.GetAsync<OrderItemEntity>(srequest, existingFocItem.OrderItemId);
                                if (entity.Quantity != itempayout.Quantity)
                                {
                                    entity.Quantity = entity.Quantity + itempayout.Quantity;
                                    entity.Packs = entity.Packs + Packs;
                                    entity.Pieces = entity.Pieces + Pieces;
                                    entity.RefItemIds = itempayout.RefItemIds;
                                    entity.RefOrderItemIds = itempayout.RefOrderItemIds;

                                    // The row discount is the percent discount on quantity × unit
                                    // price, plus the per-unit DiscountValue × quantity, plus
                                    // RowOptOut. For example, 4 × 50 at 10% with no value discount
                                    // or opt-out gives 20. The discount and the gross total are
                                    // both added to the row's current values.
                                    decimal rowDiscount = Convert.ToDecimal(((entity.Quantity * entity.UnitPrice) * entity.DiscountPercent) / 100 + (entity.DiscountValue * entity.Quantity) + (entity.RowOptOut));
                                    entity.RowDiscount = entity.RowDiscount + rowDiscount;
                                    entity.RowTotal = entity.RowTotal + Convert.ToDecimal((entity.Quantity * entity.UnitPrice));
                                    entity.PriceTypeId = 1;
                                    await _repository.SaveAsync<OrderItemEntity>(request, entity);

                                }
                            }

                            OrderItem item = new OrderItem() { ItemId = itempayout.ItemId, DiscountValue = itempayout.Discount, DiscountPercent = itempayout.Discount };
                            newfocitems.Add(item);
                        }

                        // The collected new rows are saved through SaveOrderItemsAsync for the
                        // order. An error returns an error response with its message, and rows
                        // already zeroed or updated above remain as saved.
                        if (OrdItems.Count > 0)
                        {
                            var result = await SaveOrderItemsAsync(request, OrdItems, true, OrderId, false, false);
                            if (result.Status == ResponseStatus.Error)
                                return ActionResponse<OrderItem>.CreateErrorResponse("1", result.Message);
                        }

                    }

                }


                // Items are re-read so the cleanup sees rows added by SaveOrderItemsAsync as well
                // as the rows zeroed earlier.
                var orderitems = await _GetOrderItemsAsync(srequest, OrderId);


                // Only IsFoc rows still at zero quantity are removed, which are the rows no
                // current offer payout refilled.
                List<OrderItem> focItemsnew = orderitems.Result.Where(o => o.IsFoc == true && o.Quantity==0).ToList();

                for (int i = 0; i < focItemsnew.Count; i++)
                {
                    OrderItem item = focItemsnew[i];
                    await _repository.DeleteAsync<OrderItemEntity>(request, item.OrderItemId);

                }


                // Success carries no result item; callers get only the status and message.
                return  ActionResponse<OrderItem>.CreateSuccessResponse("Success",null);


        }
        public async Task<ActionResponse<OrderItem>> DeleteBoMItemsAsync(ActionRequest request, long ParentOrderItemId)
        {

            var srequest = SelectRequest.FromRequest(request);

            ActionResponse<OrderItem> result = new ActionResponse<OrderItem>();

            // Every row returned for the parent item id is deleted one by one. A null result
            // deletes nothing, and success is reported in both cases.
            var OrderItemsInfo = await GetOrderItemsByParentIdAsync(srequest, ParentOrderItemId);

            if (OrderItemsInfo.Result != null)
            {
                for (int c = 0; c < OrderItemsInfo.Result.Count; c++)
                {
                   await _repository.DeleteAsync<OrderItemEntity>(request, OrderItemsInfo.Result[c].OrderItemId);
                }
            }
            result = ActionResponse<OrderItem>.CreateSuccessResponse("Item Deleted Successfully", null);

            return result;
        }

        /// <summary>
        /// Loads the order and its items by id and passes them on. A missing order gives an error
        /// before any status work starts.
        /// </summary>
        public async Task<ActionResponse> _UpdateOrderStatusOnAddedItemAsync(ActionRequest request, long OrderId, bool UpdateDraftStage)
        {
            var srequest =  SelectRequest.FromRequest(request);

            var ordInfo = await GetOrderAsync(srequest, OrderId);

            var ordItmInfo = await _GetOrderItemsAsync(srequest, OrderId);

            if (ordInfo == null || ordInfo.Result == null)
                return ActionResponse.CreateErrorResponse("1", "Order does not exist.");

            return await _UpdateOrderStatusOnAddedItemAsync(request, ordInfo.Result, ordItmInfo.Result, UpdateDraftStage);
        }

        /// <summary>
        /// Any early return or error path in this method commits or rolls back only when this call
        /// started the transaction (StartedLocal). A transaction opened by an outer caller is left
        /// for that caller to finish.
        /// </summary>
        public async Task<ActionResponse> _UpdateOrderStatusOnAddedItemAsync(ActionRequest request, Order orderInfo, List<OrderItem> orderItemInfo, bool UpdateDraftStage = false)
        {

            using (var requestTrans = await request.BeginTransactionAsync(nameof(_UpdateOrderStatusOnAddedItemAsync), "/opt/galmelio/galmelio/transact.orders/Transact.Orders/Managers/OrderManager.Async.cs", 6237))
            {

                var srequest = SelectRequest.FromRequest(request);

                long orderId = orderInfo.OrderId;

                // These entity options are built for the orders table with the order id but are
                // not passed to any call in this method.
                var options = new EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = "GalmelioTransact_Orders", PkColumn = "OrderId", IsExcludeFromAudit = false, Id = orderId };

                string notes = "";

                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

                if (orderInfo != null)
                {
                    // The workflow's stages are fetched for the order's installed app. When the
                    // first one maps to Feedback, the order is placed by that rule alone and the
                    // method returns early.
                    var stageInfo = await stageManager.GetStagesAsync(srequest, orderInfo.InstalledAppId, true);

                    if (stageInfo.Result != null)
                    {
                        if (stageInfo.Result[0].RefStatusId == (int)OrderStatus.Feedback)
                        {
                            int OrderStatusId = 0;
                            long NewStageId = 0;

                            // An order with no items goes to the first Draft stage; otherwise it
                            // goes to the first stage of the workflow with that stage's status.
                            if (orderItemInfo.Count == 0)
                            {

                                var stgInfo = await stageManager.GetFirstStageAsync(srequest, orderInfo.InstalledAppId, (int)OrderStatus.Draft);

                                OrderStatusId = (int)OrderStatus.Draft;
                                NewStageId = stgInfo.Result.StageId;
                            }
                            else
                            {
                                OrderStatusId = stageInfo.Result[0].RefStatusId;
                                NewStageId = stageInfo.Result[0].StageId;
                            }

                            // The stage is changed only when it differs from the current one, and
                            // the stored status id is written only after ChangeStageAsync
                            // succeeds. A stage error rolls back and returns its message.
                            if (NewStageId != orderInfo.StageId)
                            {
                                ChangeStage StageReq = new ChangeStage()
                                {
                                    StageId = NewStageId,
                                    InstalledAppId = orderInfo.InstalledAppId,
                                    OldStageId = orderInfo.StageId,
                                    VersionGuid = orderInfo.VersionGuid
                                };

                                ActionResponse stage_res = await stageManager.ChangeStageAsync(request, StageReq);

                                if (stage_res.Status == ResponseStatus.Error)
                                {
                                    if (requestTrans.StartedLocal)
                                        await request.RollbackTransactionAsync(nameof(_UpdateOrderStatusOnAddedItemAsync), "/opt/galmelio/galmelio/transact.orders/Transact.Orders/Managers/OrderManager.Async.cs", 6323);

                                    return ActionResponse.CreateErrorResponse("1", stage_res.Message);
                                }

                                await UpdateOrderStatusIdAsync(request, orderId, OrderStatusId);
                            }

                            if (requestTrans.StartedLocal)
                                await request.CommitTransactionAsync(nameof(_UpdateOrderStatusOnAddedItemAsync), "/opt/galmelio/galmelio/transact.orders/Transact.Orders/Managers/OrderManager.Async.cs", 6500);

                            return ActionResponse.CreateSuccessResponse("");
                        }
                    }
                }


                if (orderInfo != null)
                {
                    // An order already in Feedback that still has items is left as it is.
                    if (orderInfo.RefStatusId == (int)OrderStatus.Feedback && orderItemInfo.Count > 0)
                        return ActionResponse.CreateSuccessResponse("");

                    int OrderStatusId = orderInfo.RefStatusId;

                    // The status becomes Pending when the current stage name is not "Draft", when
                    // UpdateDraftStage is set, or when the order has a RefSourceId above zero.
                    // Otherwise the current RefStatusId is kept.
                    if ((orderInfo.StageName != OrderStatus.Draft.ToString() || UpdateDraftStage) || orderInfo.RefSourceId > 0)
                    {
                        OrderStatusId = (int)OrderStatus.Pending;
                    }

                    decimal orderTotalAmount = 0;

                    // The approval checks run when there are no items, or when the status is
                    // Approved or Pending. An order with items that stays in Draft, for example,
                    // skips them and keeps its status.
                    if (!(orderItemInfo.Count != 0 && OrderStatusId != (int)OrderStatus.Approved) || OrderStatusId == (int)OrderStatus.Pending)
                    {
                        // The total counts only rows whose DcQty is zero. For example, rows of 10
                        // × 3 and 5 × 2, where the second has DcQty 1, give a total of 30.
                        orderItemInfo.ForEach(x =>
                        {
                            if (x.DcQty == 0)
                            { orderTotalAmount += x.UnitPrice * x.Quantity; }
                        });

                        bool isApproved = true;

                        bool isLeverageError = false;
                        ///// Checking approval with leverage
                        long EmployeeId = srequest.Identity.UserId;
                        IEmployeeLeverageManager _employeeLeverageManager = DependencyConfig.Resolve<IEmployeeLeverageManager>();
                        // Leverage is looked up for the calling user and the order's LobId. When
                        // no leverage record exists, this check is skipped.
                        var LeveragePercentInfo = await _employeeLeverageManager.GetEmployeeLeverageAsync(srequest, EmployeeId, orderInfo.LobId);

                        if (LeveragePercentInfo.Result != null)
                        {
                            decimal LeveragePercent = LeveragePercentInfo.Result.LeveragePercent;

                            // Only paid rows with a positive unit price are checked, which keeps
                            // the division safe. A row fails when DiscountPercent or DiscountValue
                            // / UnitPrice × 100 is above the leverage. For example, a 30 discount
                            // on a 200 price is 15%, which fails a 10% leverage.
                            var LeverageExceededItems = orderItemInfo.Where(x => x.UnitPrice > 0).ToList().FindAll(x => (x.DiscountPercent > LeveragePercent || ((x.DiscountValue / x.UnitPrice) * 100) > LeveragePercent) && x.IsFoc == false);

                            if (LeverageExceededItems.Count > 0)
                            {
                                isApproved = false;
                                isLeverageError = true;
                                notes += $" Leverage percent exceed, some item have the discount of more than your approved leverage of {LeveragePercent}%.";
                            }
                        }
                        // OrderTypeName must match an OrderType member name, or Enum.Parse throws.
                        OrderType orderTypeName = (OrderType)Enum.Parse(typeof(OrderType), orderInfo.OrderTypeName);

                        // Only non-cash orders go through _IsOrderApprovedAsync, and a leverage
                        // failure still wins over a positive result from it. Cash orders are
                        // decided by the leverage check alone.
                        if (orderInfo.PaymentMethodId != (int)PaymentType.Cash)
                        {
                            bool isApproved_lev = isApproved;
                            isApproved = await _IsOrderApprovedAsync(srequest, orderTypeName, orderTotalAmount, orderInfo.OrgContactId, notes, orderInfo.OrganizationId, orderInfo.OrderId, isLeverageError);

                            if (isApproved == true && isApproved_lev == false)
                            {
                                isApproved = false;
                            }
                        }

                        if (!isApproved)
                        {
                            OrderStatusId = (int)OrderStatus.Feedback;
                        }

                        // An empty order is always set to Draft, even when the approval checks
                        // failed.
                        if (orderItemInfo.Count == 0)
                        {
                            OrderStatusId = (int)OrderStatus.Draft;
                        }
                    }

                    

                    if (orderInfo != null)
                    {
                        // The extra stage filter applies only when the workflow has a stage named
                        // "Finance Approval". The approval type is then read directly from the
                        // order row with a scalar query.
                        var financeApproval_stage = await stageManager.GetStageAsync(srequest, orderInfo.InstalledAppId, "Finance Approval");

                        if (financeApproval_stage.Result != null)
                        {
                            Select slct_aprvltype = new Select().From("galmeliotransact_orders").Where("orderid", orderId).Columns("approvaltypeid");
                            int approvalTypeId = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(srequest), slct_aprvltype.ToString(), InstructionType.Text, slct_aprvltype.GetParameters(SqlDialect.Default()));

                            if (OrderStatusId == (int)OrderStatus.Feedback)
                            {
                                // For internal approval, a Feedback order is limited to stages
                                // with stageindex 3. The filter is added to srequest, so it
                                // narrows the GetFirstStageAsync lookup below.
                                if (approvalTypeId == (int)ApprovalType.InternalApproval)
                                {
                                    var exp = srequest.Filter();
                                    exp &= Exp.Eq("stageindex", 3);
                                    srequest.Filter(exp);
                                }
                            }
                        }

                        // Sorting by StageIndex ascending makes the first stage found for the
                        // status the one with the lowest index.
                        srequest.SortBy(new SortList() { new Sort("StageIndex", SortOrder.Ascending) });


                        // When no stage exists for the chosen status, the stage and the stored
                        // status id are left unchanged. _UpdateOrderStatusAsync still runs after
                        // this.
                        var stageInfo = await stageManager.GetFirstStageAsync(srequest, orderInfo.InstalledAppId, OrderStatusId);

                        if (stageInfo.Result != null)
                        {
                            long NewStageId = stageInfo.Result.StageId;

                            if (NewStageId != orderInfo.StageId)
                            {
                                ChangeStage StageReq = new ChangeStage()
                                {
                                    StageId = NewStageId,
                                    InstalledAppId = orderInfo.InstalledAppId,
                                    OldStageId = orderInfo.StageId,
                                    VersionGuid = orderInfo.VersionGuid
                                };

                                ActionResponse stage_res = await stageManager.ChangeStageAsync(request, StageReq);

                                if (stage_res.Status == ResponseStatus.Error)
                                {
                                    if (requestTrans.StartedLocal)
                                        await request.RollbackTransactionAsync(nameof(_UpdateOrderStatusOnAddedItemAsync), "/opt/galmelio/galmelio/transact.orders/Transact.Orders/Managers/OrderManager.Async.cs", 6474);

                                    return ActionResponse.CreateErrorResponse("1", stage_res.Message);
                                }

                                await UpdateOrderStatusIdAsync(request, orderId, OrderStatusId);
                            }
                        }
                    }

                    // _UpdateOrderStatusAsync runs after any stage change. Its error rolls back a
                    // locally started transaction, which also discards the stage change made
                    // above.
                    ActionResponse orderStatus_res = await _UpdateOrderStatusAsync(request, orderId);

                    if (orderStatus_res.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync(nameof(_UpdateOrderStatusOnAddedItemAsync), "/opt/galmelio/galmelio/transact.orders/Transact.Orders/Managers/OrderManager.Async.cs", 6493);

                        return ActionResponse.CreateErrorResponse("1", orderStatus_res.Message);
                    }

                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync(nameof(_UpdateOrderStatusOnAddedItemAsync), "/opt/galmelio/galmelio/transact.orders/Transact.Orders/Managers/OrderManager.Async.cs", 6500);
                }
            }

            // This message is returned after the final commit, and also when orderInfo is null and
            // no status work was done.
            return ActionResponse.CreateSuccessResponse("Order Status Updated Successfully.");
        }

    }
}
