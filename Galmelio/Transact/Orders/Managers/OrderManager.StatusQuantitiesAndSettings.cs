/*
 * Recalculates an order's status from its items' ordered, invoiced and delivery-challan
 * quantities, refreshes those stored item quantities, and looks up order-related settings by line
 * of business and branch. The refresh entry points chain together: UpdateDCAndInvoiceQtyAsync
 * refreshes delivered quantities, then UpdateInvoicedQtyAsync rewrites each item's invoiced
 * quantity and recomputes the status, and finally the order is re-read for the caller. Status
 * recomputation moves the order to the first workflow stage for the new status through
 * IStageManager, then writes the status id. The settings lookups share one pattern: filter on the
 * requested branch plus branch 0 and sort so that one row is picked by GetSingleAsync.
 */
using Galmelio.Transact.Orders.Core.Types;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Payments.Managers;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Common.Managers;
using UnibasePlatformObjectManagers = Unibase.Platform.Objects.Managers;
using OrderSettings = Galmelio.Transact.Orders.Infos.OrderSettings;
using PurPlanLoB = Galmelio.Transact.Orders.Infos.PurPlanLoB;
using Unibase.Data.Sql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Paybacks.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Apps.Infos;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Derives Closed, Open or New from the item quantities and moves the order to the matching
        /// workflow stage inside a transaction; it commits or rolls back only when it started that
        /// transaction. When the order isn't found, nothing is changed and the same success message
        /// is returned.
        /// </summary>
        public async Task<ActionResponse> _UpdateOrderStatusAsync(ActionRequest request, long orderId, bool IsCheckApproval)
        {
            using RequestTransaction requestTrans = await request.BeginTransactionAsync();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            SelectResponse<Infos.Order> OrderInfo = await GetOrderAsync(srequest, orderId);
            if (OrderInfo.Result != null)
            {
                // A returned cash sale is left as it is and reported as success with an empty
                // message.
                if (OrderInfo.Result.OrderTypeId == (int)SalesDocumentTypes.CashSales && OrderInfo.Result.RefStatusId == (int)PosSalesStatuses.Returned)
                {
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();

                    return ActionResponse.CreateSuccessResponse("");
                }
                // With approval checking on, orders pending approval, or approved with no
                // reference source, are skipped so that their status is not recalculated.
                if (IsCheckApproval)
                {
                    if (OrderInfo.Result.RefStatusId == (int)ApprovalStatuses.Pending
                       || (OrderInfo.Result.RefSourceId == 0 && OrderInfo.Result.RefStatusId == (int)ApprovalStatuses.Approved))
                    {
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();

                        return ActionResponse.CreateSuccessResponse("");
                    }
                }
                

                SelectResponse<List<Infos.OrderItem>> orderItems = await GetOrderItemsAsync(srequest, orderId);
                // Starts as Closed and becomes Open as soon as one item still has unbilled or
                // undelivered quantity.
                int OrderStatusId = (int)OrderStatuses.Closed;
                foreach (Infos.OrderItem item in orderItems.Result)
                {
                    // The delivered quantity to compare depends on direction: outward DC quantity
                    // for sales orders, inward for purchase orders, plain DcQty otherwise.
                    decimal DcQty = item.DcQty;
                    if (OrderInfo.Result.OrderTypeId == (int)SalesDocumentTypes.SalesOrder)
                    {
                        DcQty = item.Out_DcQty;
                    }
                    else if (OrderInfo.Result.OrderTypeId == (int)SalesDocumentTypes.PurchaseOrder)
                    {
                        DcQty = item.In_DcQty;
                    }

                    // Items flagged ExchangeDC never reopen the order. Example: a sales order item
                    // with Quantity 10, InvoicedQty 10 and Out_DcQty 6 makes the order Open.
                    if (!item.ExchangeDC)
                    {
                        if (item.Quantity > item.InvoicedQty || item.Quantity > DcQty)
                            OrderStatusId = (int)OrderStatuses.Open;
                    }
                }

                // *** Start *** Check Items Qty Clear ***
                decimal orderqty = orderItems.Result.Sum(x => x.Quantity);
                // These totals use each item's plain DcQty whatever the order type, unlike the
                // per-item check above.
                decimal invoicedqty = orderItems.Result.Sum(x => x.InvoicedQty);
                decimal dcqty = orderItems.Result.Sum(x => x.DcQty);

                // With nothing delivered and nothing invoiced the order is New, which overrides
                // Open or Closed from the loop.
                if (dcqty == 0 && invoicedqty == 0)
                    OrderStatusId = (int)OrderStatuses.New;
                // *** End *** Check Items Qty Clear ***

                if (invoicedqty > 0)
                {
                    // Only for partly invoiced orders is the stage lookup sorted by StageIndex
                    // ascending before asking for the first stage.
                    if (orderqty != invoicedqty)
                        srequest.SortBy(new SortList { new Sort("StageIndex", SortOrder.Ascending) });
                }

                // Stage and status are only changed for orders tied to an installed app; otherwise
                // the order is left as it is and the call still reports success.
                if (OrderInfo.Result.InstalledAppId != 0)
                {
                    IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                    SelectResponse<Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, OrderInfo.Result.InstalledAppId, OrderStatusId);
                    if (stageInfo.Result != null)
                    {
                        long NewStageId = stageInfo.Result.StageId;
                        // The stored status id is only written when the stage actually changes,
                        // and always after the stage change succeeds.
                        if (NewStageId != OrderInfo.Result.StageId)
                        {
                            // VersionGuid is passed along with the old and new stage ids in the
                            // stage-change request.
                            ChangeStage StageReq = new ChangeStage()
                            {
                                StageId = NewStageId,
                                InstalledAppId = OrderInfo.Result.InstalledAppId,
                                OldStageId = OrderInfo.Result.StageId,
                                VersionGuid = OrderInfo.Result.VersionGuid
                            };
                            var stageRes = await stageManager.ChangeStageAsync(request, StageReq);
                            // A stage change reporting Error rolls back the locally started
                            // transaction and returns its message with code "1".
                            if (stageRes.Status == ResponseStatus.Error)
                            {
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();

                                return ActionResponse.CreateErrorResponse("1", stageRes.Message);
                            }
                            await UpdateOrderStatusIdAsync(request, orderId, OrderStatusId);
                        }
                    }
                }
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
            }
            return ActionResponse.CreateSuccessResponse("Order Status Updated Successfully.");
        }

        /// <summary>
        /// Update Return QTY for Order Item
        /// </summary>
        /// <param name="request"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public async Task<ActionResponse<Infos.Order>> UpdateReturnedQtyAsync(ActionRequest request, long orderId)
        {
            // Wraps a single SQL update in its own transaction; any exception rolls back a locally
            // started transaction and becomes an error response with code "1".
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    IInvoiceManager invManager = DependencyConfig.Resolve<IInvoiceManager>();
                    SelectRequest srequest = SelectRequest.FromRequest(request);

                    // Sets each item's returnedqty to the summed journal item quantities of the
                    // order's sales and purchase credit memos, grouped per order item, and stamps
                    // lastupdateddate with the current UTC time. Only order items that appear in
                    // the grouped subquery d are updated.
                    var sql = "update galmeliotransact_orderitems" +
                                    " set lastupdateddate = '" + DateTime.UtcNow.ToString() + "', returnedqty=d.invoicedqty from(select oi.Quantity" +
                                    " , sum(coalesce(ji.Quantity, 0)) as invoicedqty, oi.orderitemid from galmeliotransact_orders o" +
                                    " inner join galmeliotransact_orderitems oi on o.orderid = oi.orderid left outer join galmeliotransact_invoices inv " +
                                    " on inv.orderid = o.orderid left outer join  galmeliotransact_journalentries je on inv.invoiceid = je.journalid " +
                                    " left outer join galmeliotransact_journalitems ji on ji.journalentryid = je.journalentryid and oi.orderitemid = ji.orderitemid" +
                                    " where invoicetypeid in(" + (int)Core.Types.SalesDocumentTypes.SalesCreditMemo + "," + (int)Core.Types.SalesDocumentTypes.PurchaseCreditMemo + ")" +
                                    " and o.orderid = " + orderId.ToString() + " group by oi.Quantity, oi.orderitemid)d where " +
                                    " d.orderitemid = galmeliotransact_orderitems.orderitemid";
                    var result = await ExecuteAsync(srequest, sql, null);

                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();

                    // The success response carries no order data.
                    return ActionResponse<Infos.Order>.CreateSuccessResponse("Order Items are Refreshed", null);
                }
                catch (Exception ex)
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();

                    return ActionResponse<Infos.Order>.CreateErrorResponse("1", ex.Message);
                }
            }
        }

        /// <summary>
        /// Recomputes each item's invoiced quantity from its invoice items in Open or Closed
        /// status, then recalculates the order status. No transaction is begun here, so items
        /// written before an error keep their new values unless the request already holds a
        /// transaction.
        /// </summary>
        [ActionMethod(ApiName = "refreshinvoicedqty", UniqueName = "galmelio_transact_orders_refreshinvoicedqty", PackageName = "galmelio", AppName = "transact", ModuleName = "orders", MethodName = "refreshinvoicedqty", Description = "refreshinvoicedqty", ParamName1 = "orderid")]
        public async Task<ActionResponse<Infos.Order>> UpdateInvoicedQtyAsync(ActionRequest request, long orderId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IInvoiceManager invManager = DependencyConfig.Resolve<IInvoiceManager>();
            SelectResponse<List<Infos.OrderItem>> orderitems = await GetOrderItemsAsync(srequest, orderId);
            foreach (Infos.OrderItem item in orderitems.Result)
            {
                List<int> ids = new List<int>();
                ids.Add((int)JournalStatuses.Open);
                ids.Add((int)JournalStatuses.Closed);
                // The status filter is set on the shared srequest on every pass, before fetching
                // the invoice items for that order item.
                srequest.Filter(Exp.In(Invoices.Infos.InvoiceItem.Property.StatusId.ToString(), ids));
                SelectResponse<List<Invoices.Infos.InvoiceItem>> invoiceitems = await invManager.GetInvoiceItemsByOrderItemAsync(srequest, item.OrderItemId);
                // Items with no matching invoice items are not updated and keep their stored
                // invoicedqty.
                if (invoiceitems.Result != null && invoiceitems.Result.Count > 0)
                {
                    decimal TotalinvoiceQuantity = invoiceitems.Result.Sum(x => x.Quantity);
                    // The check uses the net invoiced quantity, but the stored value is the gross
                    // total. Example: invoice items of 8 and 4 with 3 returned give a total of 12
                    // and a net of 9; with an order quantity of 10 the check passes and 12 is
                    // stored.
                    decimal invoicedQuantity = invoiceitems.Result.Sum(x => x.Quantity - x.ReturnedQty);
                    if (invoicedQuantity > item.Quantity)
                    {
                        // The first item over its order quantity stops the loop and skips the
                        // status recalculation; the SKU is named in the message.
                        return ActionResponse<Infos.Order>.CreateErrorResponse("1", "Invoice  Quantity,can't greater than Order Quantity for this " + item.SKU);
                    }
                    else
                    {
                        Dictionary<string, object> _values = new Dictionary<string, object>//add audit props.
                                        {
                                            {"lastupdateddate", DateTime.UtcNow},
                                            {"invoicedqty", TotalinvoiceQuantity }
                                        };

                        Update update_qry = new Update("galmeliotransact_orderitems").Values(_values)
                                            .Where(Exp.Eq("orderitemid", item.OrderItemId));
                        var res = await _repository.ExecuteAsync(request, update_qry);
                        // Only a Failed status from the repository aborts here.
                        if (res.Status == ResponseStatus.Failed)
                        {
                            return ActionResponse<Infos.Order>.CreateErrorResponse("1", res.Message);
                        }
                    }
                }
            }
            // Calls the two-argument _UpdateOrderStatusAsync overload; its result is not checked,
            // so the call reports success regardless.
            await _UpdateOrderStatusAsync(request, orderId);
            return ActionResponse<Infos.Order>.CreateSuccessResponse("Order Items are Refreshed", null);
        }

        /// <summary>
        /// Writes orderstatusid on the order row directly, with no workflow or stage handling.
        /// </summary>
        public async Task<ActionResponse<Infos.Order>> UpdateOrderStatusIdAsync(ActionRequest request, long orderId, int orderStatusId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            Dictionary<string, object> _values = new Dictionary<string, object> { { "orderstatusid", orderStatusId } };
            Update update_qry = new Update("galmeliotransact_orders").Values(_values).Where(Exp.Eq("orderid", orderId));
            ActionResponse res = await _repository.ExecuteAsync(request, update_qry);
            if (res.Status == ResponseStatus.Failed)
            {
                return ActionResponse<Infos.Order>.CreateErrorResponse("1", res.Message);
            }
            return ActionResponse<Infos.Order>.CreateSuccessResponse("Order StatusId Updated", null);
        }

        /// <summary>
        /// Delivered quantities are refreshed before invoiced quantities because the invoiced
        /// refresh ends by recalculating the order status.
        /// </summary>
        [ActionMethod(ApiName = "refreshdcandinvoiceqty", UniqueName = "galmelio_transact_orders_refreshdcandinvoiceqty", PackageName = "galmelio", AppName = "transact", ModuleName = "orders", MethodName = "refreshdcandinvoiceqty", Description = "refreshdcandinvoiceqty", ParamName1 = "orderid")]
        public async Task<ActionResponse<Infos.Order>> UpdateDCAndInvoiceQtyAsync(ActionRequest request, long orderId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            ActionResponse<Infos.Order> dc_res = await Update_DeliveredQtyAsync(request, orderId);
            if (dc_res.Status == ResponseStatus.Failed)
            {
                return ActionResponse<Infos.Order>.CreateErrorResponse("1", dc_res.Message);
            }

            ActionResponse<Infos.Order> invoice_res = await UpdateInvoicedQtyAsync(request, orderId);

            if (invoice_res.Status == ResponseStatus.Failed)
            {
                return ActionResponse<Infos.Order>.CreateErrorResponse("1", invoice_res.Message);
            }

            // The order is re-read after both refreshes so the response carries the updated
            // values.
            SelectResponse<Infos.Order> ord_Info = await GetOrderAsync(srequest, orderId);
            if (ord_Info.Result == null)
            {
                return ActionResponse<Infos.Order>.CreateErrorResponse("1", "Order Not Found");
            }
            return ActionResponse<Infos.Order>.CreateSuccessResponse("Order DC, Invoice Quantities are Refreshed.", ord_Info.Result);
        }


        #region GetOrderItemQuantity

        [SelectMethod(ApiName = "getorderitemquantity", UniqueName = "galmelio_transact_orders_getorderitemquantity", PackageName = "galmelio", AppName = "transact", ModuleName = "orders", MethodName = "getorderitemquantity", Description = "get order item qty by orderid", ParamName1 = "orderid")]
        public async Task<SelectResponse<List<Infos.OrderItemQuantitySummary>>> GetOrderItemQuantityAsync(SelectRequest request, long OrderId)
        {
            // The caller's existing filter is kept and extended, and the list is limited to the
            // given order with product type 3 excluded.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.OrderItemQuantitySummary.Property.OrderId.ToString(), OrderId);
            exp &= !Exp.Eq(Infos.OrderItemQuantitySummary.Property.ProductType.ToString(), 3);
            request.Filter(exp);
            var infoList = await GetListAsync<Infos.OrderItemQuantitySummary>(request);
            return infoList;
        }


        /// <summary>
        /// Same filtering as GetOrderItemQuantityAsync, but keyed on a single order item and
        /// returning a single summary row.
        /// </summary>
        public async Task<SelectResponse<Infos.OrderItemQuantitySummary>> GetOrderItemQuantitySummaryAsync(SelectRequest request, long OrderItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.OrderItemQuantitySummary.Property.OrderItemId.ToString(), OrderItemId);
            exp &= !Exp.Eq(Infos.OrderItemQuantitySummary.Property.ProductType.ToString(), 3);
            request.Filter(exp);

            var Info = await GetSingleAsync<Infos.OrderItemQuantitySummary>(request);
            return Info;
        }
        #endregion GetOrderItemQuantity

        #region OrderSetting

        /// <summary>
        /// Gets Settings
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="OrderId"></param>
        /// <returns></returns>
        [SelectMethod(ApiName = "getordersettings", UniqueName = "galmelio_transact_orders_getordersettings", PackageName = "galmelio", AppName = "transact", ModuleName = "orders", MethodName = "getordersettings", Description = "getordersettings", ParamName1 = "orderid")]
        public async Task<SelectResponse<OrderSettings>> GetOrderSettingsAsync(SelectRequest srequest, long OrderId)
        {
            // The setting name and the branch key depend on the order type. Sales orders and POS
            // sales use the sales setting with the order's BranchId; every other type uses the
            // purchase setting keyed by BillingAddressId.
            SelectResponse<Orders.Infos.Order> orderInfo = await GetOrderAsync(srequest, OrderId);
            string SettingName = "";

            long BranchId = 0;

            if (orderInfo.Result.OrderTypeId == (int)Core.Types.SalesDocumentTypes.SalesOrder || orderInfo.Result.OrderTypeId == (long)Core.Types.SalesDocumentTypes.PosSales)
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                BranchId = orderInfo.Result.BranchId;
            }
            else
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                BranchId = orderInfo.Result.BillingAddressId;
            }

            SelectResponse<OrderSettings> setingInfo = await GetSettingByLobIdAsync(srequest, SettingName, orderInfo.Result.LobId, BranchId);
            return setingInfo;
        }

        /// <summary>
        /// Get Order Setting By LOB Id
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="SettingName"></param>
        /// <param name="LobId"></param>
        /// <returns></returns>
        [SelectMethod(ApiName = "getordersettingsbylob", UniqueName = "galmelio_transact_orders_getordersettingsbylob", PackageName = "galmelio", AppName = "transact", ModuleName = "orders", MethodName = "getordersettingsbylob", Description = "getordersettingsbylob", ParamName1 = "settingname", ParamName2 = "lobid", ParamName3 = "branchid")]
        public async Task<SelectResponse<OrderSettings>> GetSettingByLobIdAsync(SelectRequest srequest, string SettingName, long LobId, long BranchId = 0)
        {
            // The branch-0 row acts as the fallback. With a descending BranchId sort, a row for a
            // positive BranchId such as 7 comes ahead of the branch-0 row.
            long[] BranchIds = { 0, BranchId };
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(OrderSettings.Property.SettingName.ToString(), SettingName);
            exp &= Exp.Eq(OrderSettings.Property.LobId.ToString(), LobId);

            // With BranchId 0 no branch filter is added, so rows for every branch match and the
            // highest branch id sorts first.
            if (BranchId != 0)
                exp &= Exp.In(OrderSettings.Property.BranchId.ToString(), BranchIds);

            srequest.Filter(exp);
            srequest.SortBy(new SortList { new Sort(OrderSettings.Property.BranchId.ToString(), SortOrder.Descending) });
            SelectResponse<OrderSettings> setingInfo = await GetSingleAsync<OrderSettings>(srequest);
            return setingInfo;
        }

        #endregion OrderSetting

        /// <summary>
        /// Order ledger header mapping
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="LobId"></param>
        /// <returns></returns>
        public async Task<SelectResponse<LobLedgerSetting>> GetLobLedgerSettingAsync(SelectRequest srequest, long LobId, long BranchId)
        {
            // Unlike the order settings lookup, this replaces any filter already on srequest
            // instead of extending it. A BranchId of 0 gives {0, 0}, which matches only branch-0
            // rows.
            long[] BranchIds = { 0, BranchId };

            // LobId and BranchId are the only filter conditions on the ledger setting.
            Exp exp = Exp.Eq(LobLedgerSetting.Property.LobId.ToString(), LobId);
            exp &= Exp.In(LobLedgerSetting.Property.BranchId.ToString(), BranchIds);

            srequest.Filter(exp);
            // A descending BranchId sort puts a positive branch-specific ledger row ahead of the
            // branch-0 default.
            srequest.SortBy(new SortList { new Sort(LobLedgerSetting.Property.BranchId.ToString(), SortOrder.Descending) });
            SelectResponse<LobLedgerSetting> LobLedgerInfo = await GetSingleAsync<LobLedgerSetting>(srequest);
            return LobLedgerInfo;
        }
        #region PurPlanLoB
        /// <summary>
        /// BranchIds is a comma-separated list of branch ids, and ContactId 0 means any contact.
        /// </summary>
        public async Task<SelectResponse<PurPlanLoB>> GetPurPlanLoBSettingsAsync(SelectRequest srequest, long LobId, string BranchIds, long ContactId)
        {
            // Appending ",0" always adds branch 0, and empty entries are dropped. Example: "3,5"
            // becomes 3, 5 and 0, while "" becomes just 0.
            BranchIds += ",0";
            string[] Branches = BranchIds.Split(",").Where(x => !string.IsNullOrEmpty(x)).ToArray();

            Exp exp = Exp.Eq(PurPlanLoB.Property.LobId.ToString(), LobId);

            if (ContactId != 0)
                exp &= Exp.Eq(PurPlanLoB.Property.ContactId.ToString(), ContactId);

            if (Branches.Length != 0)
            {
                // An entry that is not a number makes long.Parse throw a FormatException, which
                // this method does not catch.
                long[] Branch_Ids = Array.ConvertAll(Branches, s => long.Parse(s));
                exp &= Exp.In(PurPlanLoB.Property.BranchId.ToString(), Branch_Ids);
            }
            // This replaces any filter already on srequest with the LobId, contact and branch
            // conditions.
            srequest.Filter(exp);
            // Sorting by the setting id (PurPlanLobSettingId) descending makes the most recently created matching row win.
            // Branch does not affect the order, so a branch-0 row can beat a branch-specific one.
            srequest.SortBy(new SortList { new Sort(PurPlanLoB.Property.PurPlanLobSettingId.ToString(), SortOrder.Descending) });
            // The row picked follows the setting-id sort above, not the branch.
            SelectResponse<PurPlanLoB> setingInfo = await GetSingleAsync<PurPlanLoB>(srequest);
            return setingInfo;
        }
        #endregion PurPlanLoB
    }
}
