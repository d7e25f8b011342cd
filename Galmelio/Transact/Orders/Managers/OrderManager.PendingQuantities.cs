/*
 * Works out pending quantities for order items by comparing order quantities with delivered
 * quantities recorded on delivery challan (DC) items, and reports them in three forms. One form is
 * an autocomplete option list, one is a pack-and-piece breakdown for a single item, and one is a
 * list of non-invoiced order items merged with active catalog items. The claim picker loads the
 * order and its item summaries, drops order items the caller has already chosen, and runs a raw
 * SQL query per remaining item; the DC type and order type decide which query runs. The methods
 * share no state and only call the class's data helpers, such as GetOrderAsync,
 * _GetOrderItemsAsync, GetListAsync and GetDataTableAsync.
 */
using Galmelio.Transact.Orders.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Orders.Infos;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Galmelio.Paybacks.Managers;
using Unibase.Platform.Helpers;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Core;
using Unibase.Core.Helpers;

namespace Galmelio.Transact.Orders.Managers
{
    /// <summary>
    /// Manager to handle all business operations related to <see cref="Order"/>.
    /// </summary>
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// The attribute exposes this method as an API; its ParamName1 to ParamName5 match, in
        /// order, the Id, Orderitemids, Dctype, term and authtoken arguments after the request.
        /// </summary>
        [SelectMethod(ApiName = "getclaimpendingorderitemsbyorderid", ParamName1 = "id", ParamName2 = "itemids", ParamName3 = "dctype", ParamName4 = "term", ParamName5 = "authtoken", AppName = "transact", Description = "get pending order items by orderid", UniqueName = "galmelio_transact_orders_getclaimpendingorderitemsbyorderid", MethodName = "getclaimpendingorderitemsbyorderid", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Unibase.Core.Helpers.AutoComplete.Option>>> GetClaimPendingItemsSummaryAsync(SelectRequest request, long Id, string Orderitemids, int Dctype, string term, string authtoken)
        {
            // The order is loaded first because its OrderTypeId decides whether the order-type-5
            // branch runs for every item in the loop.
            var orderinfo = await GetOrderAsync(request, Id);
            var exp = request.Filter();
            exp &= Exp.Eq(OrderItemSummary.Property.OrderId.ToString(), Id);
            // Summary rows with StatusId 3 are left out, so those items never become options.
            exp &= !Exp.Eq(OrderItemSummary.Property.StatusId.ToString(), 3);
            // Sorting by item name before the fetch makes the final option list come out
            // alphabetical, because the grouping and filtering below keep the fetched order.
            request.SortBy(new Unibase.Data.Sorting.SortList()
            { new Unibase.Data.Sorting.Sort(Galmelio.Transact.Inventory.Infos.Item.Property.ItemName.ToString(), Unibase.Data.Enums.SortOrder.Asc) });
            request.Filter(exp);
            var info = await GetListAsync<OrderItemSummary>(request);
            List<OrderItemSummary> ItemsList = new List<OrderItemSummary>();
            if (info.Result.Count > 0)
                ItemsList = info.Result.GroupBy(c => c.OrderItemId).Select(g => g.OrderBy(c => c.OrderItemId).First()).ToList();

            List<OrderItemSummary> iteminfo = new List<OrderItemSummary>();
            List<OrderItemSummary> ItemList = new List<OrderItemSummary>();
            if (ItemsList.Count > 0)
            {
                // Orderitemids is a comma-separated list of order item ids already chosen by the
                // caller, and empty entries, such as those from a trailing comma, are discarded.
                var strarray = Orderitemids.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                if (strarray.Length > 0)
                {
                    List<OrderItemSummary> Items = new List<OrderItemSummary>();
                    // The ids are compared as strings against OrderItemId.ToString(), so "12,15"
                    // removes order items 12 and 15 and keeps every other item.
                    Items = ItemsList.Where(x => !strarray.Contains(x.OrderItemId.ToString())).ToList();
                    ItemList = Items;
                }
                else
                {
                    ItemList = ItemsList;
                }
            }
            foreach (var oitem in ItemList)
            {
                var sql = "";
                // PendingQty starts at zero, so an item that matches no branch below, or whose
                // query returns no row, fails the PendingQty > 0 test and is not offered.
                decimal PendingQty = new decimal();
                if (orderinfo.Result.OrderTypeId == 5)
                {
                    if (Dctype == (Int32)DCStatusTypes.ClaimInwardDC)
                    {
                        // This query returns the order item quantity minus the sum of
                        // in_deliveredqty over that item's DC rows with dctypeid 3. For example,
                        // quantity 10 with deliveries of 4 and 3 gives 3. With no such DC rows,
                        // the query returns no row and PendingQty stays 0.
                        sql = " select galmeliotransact_orderitems.quantity-sum(COALESCE(in_deliveredqty, 0::numeric)) Claimin_pendingqty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid=galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid= galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId and galmeliotransact_dcs.dctypeid=3 group by galmeliotransact_orderitems.quantity";
                        var sqlquery = new Select().FromQuery(sql).AllColumns();
                        var parameters = new List<Unibase.Data.Parameter>();
                        parameters.Add(new Unibase.Data.Parameter("@OrderItemId", oitem.OrderItemId));

                        DataTable dt = await GetDataTableAsync(request, sqlquery, parameters);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                PendingQty = decimal.Parse(dt.Rows[0]["Claimin_pendingqty"].ToString());
                            }
                        }
                    }
                    else if (Dctype == (Int32)DCStatusTypes.ClaimOutwardDC || Dctype == (Int32)DCStatusTypes.ClaimDCtoMerchant)
                    {
                        // Each of the three inner sums is wrapped in coalesce, so the query always
                        // returns one row. The result is the dctypeid 3 in_deliveredqty total
                        // minus the out_deliveredqty totals for dctypeid 2 and 4. For example, 8
                        // received, 2 and 1 sent out gives 5. The column named Claimin_pendingqty
                        // here holds the received total, not a remaining quantity.
                        sql = "select Claimin_pendingqty - (Claimin_outqty+out_qty) as Claimout_pendingqty from " +
                            "(select(select coalesce((select sum(COALESCE(in_deliveredqty, 0::numeric)) Claimin_pendingqty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid = galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid = galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId" +
                        " and galmeliotransact_dcs.dctypeid = 3 group by galmeliotransact_orderitems.quantity), 0) as Claimin_pendingqty)," +
                        "(select coalesce((select sum(COALESCE(out_deliveredqty, 0::numeric)) Claimin_outqty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid = galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid = galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId" +
                        " and galmeliotransact_dcs.dctypeid = 2 group by galmeliotransact_orderitems.quantity),0) as Claimin_outqty)," +
                        "(select coalesce((select sum(COALESCE(out_deliveredqty, 0::numeric)) out_qty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid = galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid = galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId" +
                        " and galmeliotransact_dcs.dctypeid = 4 group by galmeliotransact_orderitems.quantity),0)as out_qty))t";
                        var sqlquery = new Select().FromQuery(sql).AllColumns();
                        var parameters = new List<Unibase.Data.Parameter>();
                        parameters.Add(new Unibase.Data.Parameter("@OrderItemId", oitem.OrderItemId));

                        DataTable dt = await GetDataTableAsync(request, sqlquery, parameters);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                PendingQty = decimal.Parse(dt.Rows[0]["Claimout_pendingqty"].ToString());
                            }
                        }

                    }
                }

                // This block is checked on its own rather than as an else. It uses the summary
                // row's OrderTypeId instead of the loaded order's, and if both blocks assign a
                // value, this one replaces the earlier value.
                if (oitem.OrderTypeId == 6)
                {
                    if (Dctype == (Int32)DCStatusTypes.ClaimOutwardDC)
                    {
                        // This returns the order item quantity minus the out_deliveredqty total
                        // over dctypeid 4 DC rows, and it returns no row when the item has none.
                        sql = " select galmeliotransact_orderitems.quantity-sum(COALESCE(out_deliveredqty, 0::numeric)) Claimout_pendingqty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid=galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid= galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId and galmeliotransact_dcs.dctypeid=4 group by galmeliotransact_orderitems.quantity";
                        var sqlquery = new Select().FromQuery(sql).AllColumns();
                        var parameters = new List<Unibase.Data.Parameter>();
                        parameters.Add(new Unibase.Data.Parameter("@OrderItemId", oitem.OrderItemId));

                        DataTable dt = await GetDataTableAsync(request, sqlquery, parameters);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                PendingQty = decimal.Parse(dt.Rows[0]["Claimout_pendingqty"].ToString());
                            }
                        }
                        // A zero result, either because no dctypeid 4 rows exist or because the
                        // item is fully sent out, is replaced with the summary row's own
                        // PendingQty.
                        if (PendingQty == 0)
                            PendingQty = oitem.PendingQty;
                    }
                    else if (Dctype == (Int32)DCStatusTypes.ClaimInwardDC || Dctype == (Int32)DCStatusTypes.ClaimDCfromCustomer)
                    {
                        // As in the claim-in query, coalesce makes every part default to 0. The
                        // result is the dctypeid 4 out_deliveredqty total minus the
                        // in_deliveredqty totals for dctypeid 3 and 1. For example, 6 sent out, 2
                        // and 1 received back gives 3.
                        sql = "select Claimout_pendingqty - (Claimin_qty+in_qty) as Claimout_pendingqty from " +
                            "(select(select coalesce((select sum(COALESCE(out_deliveredqty, 0::numeric)) Claimout_pendingqty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid = galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid = galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId" +
                        " and galmeliotransact_dcs.dctypeid = 4 group by galmeliotransact_orderitems.quantity), 0) as Claimout_pendingqty)," +
                        "(select coalesce((select sum(COALESCE(in_deliveredqty, 0::numeric)) Claimin_qty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid = galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid = galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId" +
                        " and galmeliotransact_dcs.dctypeid = 3 group by galmeliotransact_orderitems.quantity),0) as Claimin_qty)," +
                        "(select coalesce((select sum(COALESCE(in_deliveredqty, 0::numeric)) in_qty from galmeliotransact_dcitems join galmeliotransact_dcs on galmeliotransact_dcs.dcid = galmeliotransact_dcitems.dcid join galmeliotransact_orderitems on galmeliotransact_orderitems.orderitemid = galmeliotransact_dcitems.orderitemid where galmeliotransact_dcitems.orderitemid = @OrderItemId" +
                        " and galmeliotransact_dcs.dctypeid = 1 group by galmeliotransact_orderitems.quantity),0)as in_qty))t";
                        var sqlquery = new Select().FromQuery(sql).AllColumns();
                        var parameters = new List<Unibase.Data.Parameter>();
                        parameters.Add(new Unibase.Data.Parameter("@OrderItemId", oitem.OrderItemId));

                        DataTable dt = await GetDataTableAsync(request, sqlquery, parameters);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                PendingQty = decimal.Parse(dt.Rows[0]["Claimout_pendingqty"].ToString());
                            }
                        }
                    }
                }
                // Only strictly positive pending quantities produce an option; zero or negative
                // results drop the item.
                if (PendingQty > 0)
                {
                    // The kept row carries only the display and id fields that the option list
                    // reads.
                    OrderItemSummary row = new OrderItemSummary() { ItemSKU = oitem.Sku, ItemId = oitem.ItemId, ItemName = oitem.ItemName, OrderItemId = oitem.OrderItemId };
                    iteminfo.Add(row);
                }
            }
            var options = new List<Unibase.Core.Helpers.AutoComplete.Option>();
            // The choice depends on whether the summary query returned rows, not on iteminfo. If
            // rows came back but none had pending quantity, the result is an empty list rather
            // than the "No item found" entry.
            if (info.Result.Count() > 0)
                options = iteminfo.Select(obj => new Unibase.Core.Helpers.AutoComplete.Option(obj.ItemName + " (" + obj.ItemSKU + ")", obj.ItemName + " (" + obj.ItemSKU + ")", obj.ItemId.ToString(), obj.OrderItemId.ToString())).ToList();
            else
            {
                options.Add(new Unibase.Core.Helpers.AutoComplete.Option("No item found", "", "0"));
            }

            var items = new SelectResponse<List<Unibase.Core.Helpers.AutoComplete.Option>> { Result = options };
            return items;
        }

        /// <summary>
        /// The attribute's ParamName1 to ParamName4 map, in order, to OrderId, ItemId, Dctype and
        /// OrderItemId.
        /// </summary>
        [SelectMethod(ApiName = "getitempendingqty", ParamName1 = "orderid", ParamName2 = "itemid", ParamName3 = "dctype", ParamName4 = "orderitemid", AppName = "transact", Description = "get item pending qty by orderid", UniqueName = "galmelio_transact_orders_getitempendingqty", MethodName = "getitempendingqty", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<OrderItemSummary>> GetItemPendingQtyAsync(SelectRequest request, long OrderId, long ItemId, int Dctype, long OrderItemId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(OrderItemSummary.Property.OrderId.ToString(), OrderId);
            exp &= Exp.Eq(OrderItemSummary.Property.ItemId.ToString(), ItemId);
            exp &= !Exp.Eq(OrderItemSummary.Property.StatusId.ToString(), 3);
            // An OrderItemId of 0 means no order item filter, so the single row returned is
            // whichever row matches the order and item.
            if (OrderItemId != 0)
                exp &= Exp.Eq(OrderItemSummary.Property.OrderItemId.ToString(), OrderItemId);
            request.Filter(exp);
            var info = await GetSingleAsync<OrderItemSummary>(request);
            OrderItemSummary models = new OrderItemSummary();
            // When no summary row matches, these zeros are not used, and the method returns a new
            // empty OrderItemSummary with default values.
            int pendingPacks = 0;
            int pendingPieces = 0;
            if (info.Result != null)
            {
                // A zero PackCount or PackSize is set to 1 on the loaded row so that the pack and
                // piece divisions below never divide by zero.
                if (info.Result.PackCount == 0)
                {
                    info.Result.PackCount = 1;
                }
                if (info.Result.PackSize == 0)
                {
                    info.Result.PackSize = 1;
                }
                // Packs are truncated to whole packs, so pieces hold the remainder. For example,
                // with PendingQty 15, PackCount 1 and PackSize 10, 1.5 gives 1 pack and
                // pieces = (15 - 10) / 10 = 0.5, which rounds to 1.
                pendingPacks = (int)Math.Truncate(info.Result.PendingQty / (info.Result.PackCount * info.Result.PackSize));
                pendingPieces = (int)RoundHelper.AwayFromZero((info.Result.PendingQty - (pendingPacks * info.Result.PackCount * info.Result.PackSize)) / info.Result.PackSize, 0);
                // The full pending quantity is returned unchanged next to the pack and piece
                // split, so callers can show both.
                decimal PendingQty = info.Result.PendingQty;

                models = new OrderItemSummary()
                {
                    PendingPacks = pendingPacks,
                    PendingQty = PendingQty,
                    PendingPieces = pendingPieces,
                    OrderItemId = info.Result.OrderItemId

                };
            }

            var data = new SelectResponse<OrderItemSummary> { Result = models };
            return data;
        }

        /// <summary>
        /// Returns the order's items that are not fully invoiced, one per ItemId and minus the
        /// ItemIds already chosen, followed by catalog items that match the status and
        /// line-of-business filter.
        /// </summary>
        public async Task<SelectResponse<List<OrderItem>>> GetNonInvoicedOrderItemsAsync(SelectRequest srequest, long OrderId, string ItemIds)
        {
            try
            {
                var itemList = await _GetOrderItemsAsync(srequest, OrderId);
                // An item is kept while its ordered Quantity exceeds InvoicedQty, so 10 ordered
                // with 6 invoiced stays and 10 with 10 invoiced is dropped.
                var noninvoicedList = itemList.Result.Where(x => x.Quantity > x.InvoicedQty).ToList();
                var ordinfo = await GetOrderAsync(srequest, OrderId);
                // The catalog lookup keeps only items whose StatusId is in this list.
                var li = new List<int>()
                    { 2 };
                var exp = Exp.In(Galmelio.Transact.Inventory.Infos.Item.Property.StatusId.ToString(), li);
                // When the order is found, catalog items are also limited to the order's LobId;
                // otherwise only the status filter applies.
                if (ordinfo.Result != null)
                    exp = exp & Exp.Eq(Galmelio.Transact.Inventory.Infos.Item.Property.LobId.ToString(), ordinfo.Result.LobId);

                // The catalog filter is set on a request built from srequest rather than on
                // srequest itself.
                var request = SelectRequest.FromRequest(srequest);
                request.Filter(exp);
                // The item manager is resolved from the dependency container at call time instead
                // of being held by this manager.
                var itmManager = DependencyConfig.Resolve<IItemManager>();
                var serviceitems = await itmManager.GetItemsAsync(request);

                List<OrderItem> Items = new List<OrderItem>();
                // ItemIds is a comma-separated list of item ids, with empty entries removed, and
                // it is matched against ItemId.ToString().
                var strarray = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                if (strarray.Length > 0)
                {
                    Items = noninvoicedList.Where(x => !strarray.Contains(x.ItemId.ToString())).ToList();
                }
                else
                    Items = noninvoicedList;
                var results = new List<OrderItem>();
                // Grouping by ItemId collapses several order lines for the same item into one
                // entry that takes the first line's OrderItemId, name and SKU.
                var temp = Items.GroupBy(p => p.ItemId).Select(g => new { ItemId = g.Key, OrderItemId = g.Select(x => x.OrderItemId).FirstOrDefault(), ItemName = g.Select(x => x.ItemName).FirstOrDefault(), SKU = g.Select(x => x.SKU).FirstOrDefault() });
                foreach (var item in temp)
                {
                    OrderItem x = new OrderItem() { ItemId = item.ItemId, OrderItemId = item.OrderItemId, ItemName = item.ItemName, SKU = item.SKU };
                    results.Add(x);
                }
                // Catalog items are appended without the ItemIds exclusion or a duplicate check,
                // so an item can appear both as an order line and as a catalog entry with no
                // OrderItemId.
                if (serviceitems.Result.Count > 0)
                {
                    foreach (var item in serviceitems.Result)
                    {
                        results.Add(new OrderItem()
                        {
                            ItemId = item.ItemId,
                            ItemName = item.ItemName,
                            PackSize = item.PackSize,
                            PackCount = item.PackCount,
                            LobId = item.LobId,
                            SKU = item.SKU,
                            TariffNo = item.TariffNo
                        });
                    }
                }
                return new SelectResponse<List<OrderItem>> { Result = results };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts the action request into a select request, loads the order and its items, and
        /// hands both to the overload that takes the loaded objects.
        /// </summary>
        public async Task<Unibase.Platform.Data.ActionResponse<OrderItem>> _RefreshFocItemsAsync(ActionRequest request, long OrderId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            var ordInfo = await GetOrderAsync(srequest, OrderId);
            // The items are loaded before the order existence check, so the item query still runs
            // when the order is missing.
            var ordItmInfo = await _GetOrderItemsAsync(srequest, OrderId);

            // A missing order (no response or a null Result) ends here with the error.
            if (ordInfo == null || ordInfo.Result == null)
                return ActionResponse<OrderItem>.CreateErrorResponse("1", "Order does not exist.");

            // The overload receives the loaded order and item list, not the OrderId.
            return await _RefreshFocItemsAsync(request, ordInfo.Result, ordItmInfo.Result);
        }
    }
}
