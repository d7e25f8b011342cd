/*
 * Keeps order items and their orders in step with what has been delivered or invoiced.
 * AutoCompleteOrderAsync sets each item's delivery status inside one transaction, then completes
 * the order and moves it to its first completed stage once no items come back. The two adjust
 * methods rewrite an item's quantity to its non-rejected delivered quantity, reprice it through
 * GetTotalsAsync, and refresh the order's status and totals; the by-order variant calls the
 * by-item variant for each item. The remaining select methods report pending quantity, active
 * discounts, and delivery, invoice and auto-DC figures for an order.
 */
using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Requests;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Apps.Requests;
using Unibase.Data.Sql;
using Unibase.Platform.Objects;
using Microsoft.AspNetCore.Http;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

using OrderItem = Galmelio.Transact.Orders.Infos.OrderItem;
namespace Galmelio.Transact.Orders.Managers;

partial class OrderManager : BaseManager_Ext, IOrderManager
{
    /// <summary>
    /// Marks items delivered or partially delivered from invoiced quantities, then completes the
    /// order and changes its stage once the order has no items left to fetch; always answers
    /// success when it finishes.
    /// </summary>
    public async Task<ActionResponse<OrderItem>> AutoCompleteOrderAsync(ActionRequest request, long OrderId)
    {
        // All status and stage writes share this transaction, which is committed only when this
        // call opened it; an outer caller's transaction is left for that caller to commit.
        using (var requestTrans = await request.BeginTransactionAsync())
        {

            // Reads use a SelectRequest built from the action request, while saves and stage
            // changes pass the ActionRequest itself so they run inside the transaction.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            //get OrderItems
            //select the orderitems against order

            var orderitems = await _GetOrderItemsAsync(srequest, OrderId);
            // Each item is reloaded as an entity so that only its status changes before it is
            // saved back.
            foreach (OrderItem orderItem in orderitems.Result)
            {
                //set PartiallyDelivered - if deliveredQty > 0 and less thn orderqty
                //set delivered - if deliveredQty == orderQty
                decimal deliveredQty = await _GetInvoicedQtyAsync(srequest, OrderId, orderItem.ItemId);

                // Quantity is read from the stored entity rather than the fetched info, so the
                // comparison uses the persisted ordered quantity.
                var ordItemEntity = await _repository.GetAsync<OrderItemEntity>(srequest, orderItem.OrderItemId);
                // Worked example: ordered 10 and invoiced 10 or 12 gives Delivered; invoiced 4
                // gives PartiallyDelivered; invoiced 0 leaves the status as it was, though the
                // entity is still saved.
                if (deliveredQty >= ordItemEntity.Quantity)
                {
                    ordItemEntity.OrderItemStatusId = (long)OrderItemStatus.Delivered;
                }
                else if (deliveredQty > 0)
                {
                    ordItemEntity.OrderItemStatusId = (long)OrderItemStatus.PartiallyDelivered;
                }

                // The save result is not checked, so one failed item save does not stop the loop
                // or the commit.
                var res = await _repository.SaveAsync<OrderItemEntity>(request, ordItemEntity);


            }
            // The items are fetched again after the saves, and the order is completed only when
            // this second fetch returns no rows.
            var undeliveredItems = await _GetOrderItemsAsync(srequest, OrderId);
            // When at least one item is returned, the order keeps its current status and stage.
            if (undeliveredItems.Result.Count == 0)
            {
                //complete the order , change the order to Completed status
                //get Stage from Order
                //Changestage to Completed - Completed stage belongs to LOB
                //1.move to completed status
                var orderinfo = await GetOrderAsync(srequest, OrderId);
                // Both ids are set on the loaded info only; RefStatusId then selects the target
                // stage, and the status reaches storage through the stage change and
                // UpdateOrderStatusIdAsync below.
                orderinfo.Result.OrderStatusId = (short)Galmelio.Transact.Orders.Enums.OrderStatus.Completed;
                orderinfo.Result.RefStatusId = (short)ObjectStandardStatus.Completed;

                var appUniqueName = "";

                switch ((long)orderinfo.Result.OrderTypeId)
                {
                    case (long)OrderType.SalesOrder:
                        appUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                        break;

                    case (long)OrderType.PurchaseOrder:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                        break;

                    case (long)OrderType.SalesClaim:
                        appUniqueName = "Galmelio_Extension_Transact_SalesClaim_App_SalesClaim";
                        break;
                    case (long)OrderType.PurchaseClaim:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseClaim_App_PurchaseClaim";
                        break;
                    default:
                        appUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                        break;
                }
                //2.Move the record to the first stage of the completed status
                if (orderinfo.Result.InstalledAppId != 0)
                {
                    // The stage manager is resolved from the dependency container at call time
                    // instead of being injected.
                    var stageManager = DependencyConfig.Resolve<IStageManager>();
                    // Looks up the first stage of the installed app that carries the Completed
                    // standard status.
                    var stageInfo = await stageManager.GetFirstStageAsync(srequest, orderinfo.Result.InstalledAppId, orderinfo.Result.RefStatusId);
                    if (stageInfo.Result != null)
                    {
                        long NewStageId = stageInfo.Result.StageId;
                        // When the order already sits in that stage, no stage change and no status
                        // sync are made.
                        if (NewStageId != orderinfo.Result.StageId)
                        {
                            // The old stage and VersionGuid travel with the request so the stage
                            // manager can act on the version of the record that was read.
                            var StageReq = new ChangeStage()
                            {
                                StageId = NewStageId,
                                InstalledAppId = orderinfo.Result.InstalledAppId,
                                OldStageId = orderinfo.Result.StageId,
                                VersionGuid = orderinfo.Result.VersionGuid
                            };

                            // The stage change response is not checked before the order status is
                            // synced.
                            var StageResp = await stageManager.ChangeStageAsync(request, StageReq);
                            //OrderStatusId mapped to StageId, ensure sync
                            await UpdateOrderStatusIdAsync(request, OrderId, orderinfo.Result.RefStatusId);
                        }
                    }


                }
            }
            // StartedLocal is true only when BeginTransactionAsync opened a new transaction for
            // this call.
            if (requestTrans.StartedLocal)
                await request.CommitTransactionAsync();

            return ActionResponse<OrderItem>.CreateSuccessResponse("Success");
        }
    }

    /// <summary>
    /// Sets an item's quantity to its delivered quantity, splits that into packs and pieces,
    /// reprices the row, saves it, then updates the order status and totals.
    /// </summary>
    [ActionMethod("galmelio_transact_orders_adjustorderitemquantitybyitem", "transact", "orders", "galmelio", "adjust orderitem quantity by orderitemid",
        ApiName = "adjustorderitemquantitybyitem", ParamName1 = "orderitemid")]
    public async Task<ActionResponse<OrderItem>> AdjustOrderItemQuantitybyItemAsync(ActionRequest request, long OrderItemId)
    {
        // The summary and order reads share this select request, built from the action request.
        var srequest = SelectRequest.FromRequest(request);
        var orderiteminfo = await GetOrderItemAsync(srequest, OrderItemId);
        decimal DeliveredQty = default(decimal);
        decimal orderQuantity = default(decimal);

         

        // orderQuantity stays 0 when the item is missing, but that case returns an error further
        // down before it is used.
        if (orderiteminfo.Result != null)
        {
            orderQuantity = orderiteminfo.Result.Quantity;
        }

        long OrderId = 0;
        var orderInfo = new SelectResponse<Infos.Order>();
        // Each delivery summary row for the item contributes to the delivered quantity unless its
        // DC item status is Rejected.
        var OrderItemsSummaryInfo = await GetItemsSummaryByOrderItemIdAsync(srequest, OrderItemId);
        var OrderItemsSummaryData = OrderItemsSummaryInfo.Result;
        if (OrderItemsSummaryData != null && OrderItemsSummaryData.Count > 0)
        {
            DeliveredQty = OrderItemsSummaryData.FindAll(x => x.DcItemStatusId != (long)DcOrderItemStatus.Rejected).Sum(oi => oi.DeliveredQty);
            // The order id taken from the summaries is replaced below by the item's own OrderId
            // whenever the item exists.
            OrderId = OrderItemsSummaryData[0].OrderId;
        }

        if (orderiteminfo.Result != null)
        {
            OrderId = orderiteminfo.Result.OrderId;
            orderInfo = await GetOrderAsync(srequest, OrderId);
            if (orderInfo.Result == null)
            {
                return ActionResponse<OrderItem>.CreateErrorResponse("1", "Order Does Not Exist.");
            }
        }
        else
        {
            return ActionResponse<OrderItem>.CreateErrorResponse("1", "OrderItem Does Not Exist.");
        }


        bool CalculateTax = true;
        var orderSettingInfo = await GetOrderSettingsAsync(srequest, OrderId);
        // Points orders never calculate tax; other orders follow their order settings, and tax
        // stays on when no settings row is found.
        if (orderInfo.Result.IsPointsOrder)
        {
            CalculateTax = false;
        }
        else if (orderSettingInfo.Result != null)
        {
            CalculateTax = orderSettingInfo.Result.CalculateTax;
        }

        bool IsCompositePrice = false;
        bool IsPiecePrice = false;


        var OrderItemsReq = new List<Orders.Requests.OrderItem>();
        var item = orderiteminfo.Result;
        // Worked example: PackCount 2, PackSize 6, delivered 30 gives Packs = floor(30 / 12) = 2
        // and Pieces = round((30 - 24) / 6) = 1.
        decimal Packs = Math.Floor(DeliveredQty / (item.PackCount * item.PackSize));
        decimal Pieces = RoundHelper.AwayFromZero((DeliveredQty - Packs * item.PackCount * item.PackSize) / (item.PackSize), 0);


        // Rejects the adjustment when more has been delivered than was ordered, so the ordered
        // quantity is never raised by this method.
        if (orderQuantity < DeliveredQty)
        { return ActionResponse<OrderItem>.CreateErrorResponse("1", "Quantity can't be less than " + orderQuantity.ToString() + " (DC Qty) for item with SKU '" + orderiteminfo.Result.SKU + "'"); }

        // A zero delivered quantity is refused rather than zeroing the row; this also covers items
        // with no summary rows.
        if (DeliveredQty == 0)
        { return ActionResponse<OrderItem>.CreateErrorResponse("1", "Quantity can't be zero for item with SKU '" + orderiteminfo.Result.SKU + "'"); }

        // Builds a single-line order request with the item's existing prices and discounts and the
        // delivered quantity, so only the new quantity drives the recalculated totals.
        var orditm = new Orders.Requests.OrderItem()
        {
            PackCount = item.PackCount,
            PackSize = item.PackSize,
            Packs = Packs,
            Pieces = Pieces,
            UnitPrice = item.UnitPrice,
            UnitPriceWithOutTax = item.UnitPrice,
            DiscountValue = item.DiscountValue,
            DiscountPercent = item.DiscountPercent,
            ExchangeDC = item.ExchangeDC,
            Quantity = DeliveredQty,
            ItemId = item.ItemId
        };
        OrderItemsReq.Add(orditm);

        //Select the InventoryApplyType
        var InventoryApplyType = await GetInventoryApplyTypeAsync(srequest, orderInfo.Result.LobId, Enum.Parse<OrderType>(orderInfo.Result.OrderTypeId.ToString()), orderInfo.Result.BranchId);

        // Composite and piece pricing are both off for this calculation, while tax inclusivity,
        // branch, billing address and inventory apply type come from the stored order.
        var OrderReq = new Orders.Requests.Order()
        {
            IsCompositePrice = IsCompositePrice,
            IsPiecePrice = IsPiecePrice,
            IsTaxInclusive = orderInfo.Result.IsTaxInclusive,
            IsCalculateTax = CalculateTax,
            OrderTypeId = orderInfo.Result.OrderTypeId,
            BranchId = orderInfo.Result.BranchId,
            BillingAddressId = orderInfo.Result.BillingAddressId,
            InventoryApplyType = (int)InventoryApplyType.Result,
            OrderItems = OrderItemsReq
        };

        //Costruct the order Request and reuse it for projectorderfinancialsAsync
        var Totals = await GetTotalsAsync(request, OrderReq);
        decimal RowTotal = default(decimal);
        decimal RowTax = default(decimal);
        decimal RowDiscount = default(decimal);
        // When GetTotalsAsync returns no result, the row total, tax and discount are all saved as
        // 0.
        if (Totals.Result != null)
        {
            RowTotal = Totals.Result.GrossAmount;
            RowTax = Totals.Result.TotalTax;
            RowDiscount = Totals.Result.TotalDiscount;
        }

        // The entity is reloaded so only quantity, packs, pieces and the three row amounts are
        // overwritten.
        var entity = await _repository.GetAsync<OrderItemEntity>(srequest, orderiteminfo.Result.OrderItemId);
        entity.Packs = Packs;
        entity.Pieces = Pieces;
        entity.Quantity = DeliveredQty;
        entity.RowDiscount = RowDiscount;
        entity.RowTotal = RowTotal;
        entity.TaxTotal = RowTax;

        var orderitemResult = await _repository.SaveAsync<OrderItemEntity>(request, entity);


        //Refresh Order Totals
        await _UpdateOrderStatusAsync(request, orderiteminfo.Result.OrderId); //AutoOrderStatus Update
        // The order status update and totals refresh run before the save result is checked, and
        // the returned response depends only on that save status.
        var refreshResult = await RefreshTotalsAsync(request, orderiteminfo.Result.OrderId, false);
        if (orderitemResult.Status == ResponseStatus.Error)
            return ActionResponse<OrderItem>.CreateErrorResponse("1", "Order Quantity Not Adjusted.");

        return ActionResponse<OrderItem>.CreateSuccessResponse("Adjusted Order Quantity Successfully.");
    }

    /// <summary>
    /// Applies the by-item adjustment to every item of the order, one call per item, and reports
    /// success whatever each call returned.
    /// </summary>
    [ActionMethod("galmelio_transact_orders_adjustorderitemquantitybyorder", "transact", "orders", "galmelio", "adjust orderitem quantity by orderid",
       ApiName = "adjustorderitemquantitybyorder", ParamName1 = "orderid")]
    public async Task<ActionResponse<OrderItem>> AdjustOrderItemQuantitybyOrderAsync(ActionRequest request, long OrderId)
    {
        var srequest = SelectRequest.FromRequest(request);
        var orderInfo = await GetOrderAsync(srequest, OrderId);
        // This compares the response object itself with null, not its Result.
        if (orderInfo == null)
        {
            return ActionResponse<OrderItem>.CreateErrorResponse("1", "Order Does Not Exist.");
        }
        var orderitems = await GetOrderItemsAsync(srequest, OrderId);
        if (orderitems.Result.Count != 0)
        {
            foreach (OrderItem orderitem in orderitems.Result)
            {
                // Each item's adjustment saves its row and refreshes the order totals on its own,
                // so the totals are refreshed once per item.
                await AdjustOrderItemQuantitybyItemAsync(request, orderitem.OrderItemId);
            }
        }
        return ActionResponse<OrderItem>.CreateSuccessResponse("Adjusted Order Quantity Successfully.");
    }
    [SelectMethod("galmelio_transact_orders_getpendingorderitemqty", "transact", "getpendingorderitemqty", "galmelio", "orders", ApiName = "getpendingorderitemqty", ParamName1 = "orderitemid")]
    public async Task<SelectResponse<OrderItemSummary>> GetPendingOrderItemQtyAsync(SelectRequest request, long OrderItemId)
    {
        // Adds to the filter already on the request, so the caller's conditions still apply
        // alongside the item id and the not-Delivered status.
        Exp exp = request.Filter();
        exp &= Exp.Eq(OrderItemSummary.Property.OrderItemId.ToString(), OrderItemId);        
        exp &= !Exp.Eq(OrderItem.Property.OrderItemStatusId.ToString(), (int)OrderItemStatus.Delivered);
        request.Filter(exp);

        // Returns one summary row, so a fully delivered item yields no pending row.
        return await base.GetSingleAsync<OrderItemSummary>(request);
    }
    /// retrive list of discount 
    public async Task<SelectResponse<List<Discount>>> GetDiscountsAsync(SelectRequest request, long Id)
    {
        // Builds a new filter and sets it on the request, so any filter the caller placed there is
        // replaced rather than combined.
        Exp exp = Exp.And
            (
            Exp.Eq(Discount.Property.OrderId.ToString(), Id),
            !Exp.Eq(Discount.Property.StatusId.ToString(), (int)ObjectStatus.Deleted)
            );

        request.Filter(exp);

        return await base.GetListAsync<Discount>(request);
    }

    /// <summary>
    /// Returns a dictionary with the keys OrderQuantity, DcQty, InvoicedQty and AutoDc, all stored
    /// as decimals.
    /// </summary>
    [SelectMethodAttribute("galmelio_transact_orders_checkorderdccompleted", "transact", "checkorderdccompleted", "galmelio", "orders", ApiName = "checkorderdccompleted", ParamName1 = "orderid", ParamName2 = "dctypeid")]
    public async Task<SelectResponse<Dictionary<string, decimal>>> checkOrderDcCompletedAsync(SelectRequest srequest, long OrderId, long DcTypeId)
    {
        decimal OrderQuantity = default(decimal);
        int AutoDc = 0;
        // Summaries feed the DC and invoiced sums, while the ordered quantity comes from the order
        // items.
        var OrderItemsSummaryInfo = await GetItemsSummaryByOrderIdAsync(srequest, OrderId);
        Dictionary<string, decimal> values = new Dictionary<string, decimal>();
        var OrderItemsSummaryData = OrderItemsSummaryInfo.Result;
        var OrderItemInfo = await GetOrderItemsAsync(srequest, OrderId);
        if (OrderItemInfo.Result != null && OrderItemInfo.Result.Count > 0)
            OrderQuantity = OrderItemInfo.Result.Sum(oi => oi.Quantity);


        // Summary rows whose DC item status is Rejected are left out of DcQty but still count
        // toward InvoicedQty.
        var DcQty = OrderItemsSummaryData.FindAll(x => x.DcItemStatusId != (long)DcOrderItemStatus.Rejected).Sum(oi => oi.DeliveredQty);
        var InvoicedQty = OrderItemsSummaryData.Sum(oi => oi.InvoicedQuantity);

        //Check if autoDc
        Select select = new Select().From("galmeliotransact_invoices i")
            .InnerJoin("unibase_stages s", Exp.EqColumns("i.stageid", "s.stageid"))
            .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("s.stagestatusid", "ss.stagestatusid"))
            .Where(!Exp.Eq("ss.refstatusid", (int)ObjectStandardStatus.Rejected))
            .Where("autodc", true)
            .Where("orderid", OrderId)
            .SelectCount();

        // Counts the order's invoices flagged autodc whose stage status does not map to Rejected.
        var AutoDc_Count = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), select.ToString(), InstructionType.Sql, select.GetParameters());
        if (AutoDc_Count > 0)
        {
            // AutoDc holds the Active numeric status when at least one such invoice exists and 0
            // when none do.
            AutoDc = (int)NumericStatus.Active;
        }

        values.Add("OrderQuantity", OrderQuantity);
        values.Add("DcQty", DcQty);
        values.Add("InvoicedQty", InvoicedQty);
        values.Add("AutoDc", AutoDc);
        return new SelectResponse<Dictionary<string, decimal>> { Result = values };

    }

    [SelectMethodAttribute("galmelio_transact_orders_checkorderdccompleted_new", "transact", "checkorderdccompleted_new", "galmelio", "orders", ApiName = "checkorderdccompleted_new", ParamName1 = "orderid", ParamName2 = "dctypeid")]
    public async Task<SelectResponse<Dictionary<string, decimal>>> checkOrderDcCompletedAsync_new(SelectRequest srequest, long OrderId, long DcTypeId)
    {

        // Delegates to the four-argument overload with its boolean argument set to false.
        return await checkOrderDcCompletedAsync(srequest, OrderId, DcTypeId, false);

    }

    [SelectMethodAttribute("galmelio_transact_orders_checkorderstockreservationcompleted", "transact", "checkorderstockreservationcompleted", "galmelio", "orders", ApiName = "checkorderstockreservationcompleted", ParamName1 = "orderid", ParamName2 = "dctypeid")]
    public async Task<SelectResponse<Dictionary<string, decimal>>> checkOrderStockReservationCompletedAsync(SelectRequest srequest, long OrderId, long DcTypeId)
    {

        // Uses the same overload as the DC check, differing only in passing true for the boolean
        // argument.
        return await checkOrderDcCompletedAsync(srequest, OrderId, DcTypeId, true);

    }
}
