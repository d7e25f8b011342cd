using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Option = Unibase.Core.Helpers.AutoComplete.Option;
using Parameter = Unibase.Data.Parameter;

namespace Galmelio.Transact.Orders.Managers
{
    /// <summary>
    /// The IOrderManager members no other part of the manager writes: credit health and sales
    /// frequency of a customer, the pending-line look-ups, the delivered-quantity refresh, and the
    /// short forms of the order status, totals and item saves.
    /// </summary>
    internal partial class OrderManager
    {
        #region Customer credit

        /// <summary>
        /// Outstanding and overdue amounts of the customer's invoices (the organization's when
        /// OrgId is given, else the contact's), with the available credit limit less the
        /// outstanding amount.
        /// </summary>
        public async Task<SelectResponse<CreditHealth>> GetCustomerCreditHealthAsync(SelectRequest request, long OrgContactId, long OrgId)
        {
            string where = OrgId != 0 ? "organizationid = @id" : "orgcontactid = @id";
            var parameters = new List<Parameter> { new Parameter("@id", OrgId != 0 ? OrgId : OrgContactId) };
            DataTable table = await GetDataTableAsync(request,
                "select coalesce(sum(totalamount - paidamount), 0) as outstanding, " +
                "coalesce(sum(case when duedate < now() then totalamount - paidamount else 0 end), 0) as overdue, " +
                "coalesce(sum(paidamount), 0) as cleared " +
                "from vw_galmeliotransact_invoiceinfo where " + where + " and (totalamount - paidamount) != 0", parameters);

            var health = new CreditHealth();
            if (table.Rows.Count > 0)
            {
                health.OutStandingAmount = Convert.ToDecimal(table.Rows[0]["outstanding"]);
                health.OverDue = Convert.ToDecimal(table.Rows[0]["overdue"]);
                health.ClearanceAmount = Convert.ToDecimal(table.Rows[0]["cleared"]);
            }
            if (OrgId != 0)
            {
                health.CreditLimit = await DependencyConfig.Resolve<IContactDetailManager>().GetAvailableLimitAsync(request, OrgId);
                health.AvailLimit = health.CreditLimit - health.OutStandingAmount;
            }
            return new SelectResponse<CreditHealth> { Result = health };
        }

        /// <summary>
        /// Averages over the customer's invoices: amount, paid amount, the days between the first
        /// and the last invoice per invoice, and the days a fully paid invoice took to clear.
        /// </summary>
        public async Task<SelectResponse<SalesFrequency>> GetSalesFrequencyAsync(SelectRequest srequest, long OrgContactId, long OrgId)
        {
            string where = OrgId != 0 ? "organizationid = @id" : "orgcontactid = @id";
            var parameters = new List<Parameter> { new Parameter("@id", OrgId != 0 ? OrgId : OrgContactId) };
            DataTable table = await GetDataTableAsync(srequest,
                "select coalesce(avg(totalamount), 0) as aveinvoiceamount, coalesce(avg(paidamount), 0) as avepaidamount, " +
                "coalesce(extract(epoch from (max(invoicedate) - min(invoicedate))) / 86400 / nullif(count(*), 0), 0) as aveinvoicedays, " +
                "coalesce(avg(case when totalamount - paidamount = 0 then extract(epoch from (lastupdateddate - invoicedate)) / 86400 end), 0) as aveclearancedays " +
                "from vw_galmeliotransact_invoiceinfo where " + where, parameters);

            var frequency = new SalesFrequency();
            if (table.Rows.Count > 0)
            {
                frequency.AveInvoiceAmount = Convert.ToDecimal(table.Rows[0]["aveinvoiceamount"]);
                frequency.AvePaidAmount = Convert.ToDecimal(table.Rows[0]["avepaidamount"]);
                frequency.AveInvoiceDays = Math.Round(Convert.ToDecimal(table.Rows[0]["aveinvoicedays"]), 2);
                frequency.AveClearanceDays = Math.Round(Convert.ToDecimal(table.Rows[0]["aveclearancedays"]), 2);
                frequency.AvePaymentsDays = frequency.AveClearanceDays;
            }
            return new SelectResponse<SalesFrequency> { Result = frequency };
        }

        /// <summary>The average days the customer's fully paid invoices took to clear, in whole days.</summary>
        public async Task<int> GetAvgClearanceDaysAsync(SelectRequest request, long OrgContactId, long OrgId)
        {
            var frequency = await GetSalesFrequencyAsync(request, OrgContactId, OrgId);
            return (int)Math.Round(frequency.Result.AveClearanceDays, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Whether a sales order stays within the customer's credit: the available limit less the
        /// outstanding amount must cover the order total. Other order types need no credit
        /// approval. With isLeverageError set, an order over the limit is reported as not approved.
        /// </summary>
        public async Task<bool> _IsOrderApprovedAsync(SelectRequest srequest, OrderType orderType, decimal orderTotalAmount, long OrgContactId, string Notes, long OrganizationId, long OrderId, bool isLeverageError)
        {
            if (orderType != OrderType.Sales)
                return true;

            decimal availLimit = await DependencyConfig.Resolve<IContactDetailManager>().GetAvailableLimitAsync(srequest, OrganizationId);
            var health = await GetCustomerCreditHealthAsync(srequest, OrgContactId, OrganizationId);
            if (health.Result != null)
                availLimit -= health.Result.OutStandingAmount;

            if (availLimit < orderTotalAmount)
                return !isLeverageError;
            return true;
        }

        #endregion

        #region Order lines

        /// <summary>The order's line for the item, exchange or not.</summary>
        public async Task<SelectResponse<OrderItem>> GetOrderItemAsync(SelectRequest request, long OrderId, long ItemId, bool IsExchangeItem)
        {
            var filter = Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);
            filter &= Exp.Eq(OrderItem.Property.ItemId.ToString(), ItemId);
            filter &= Exp.Eq(OrderItem.Property.ExchangeDC.ToString(), IsExchangeItem);
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), (int)OrderLCStatus.Replaced);
            request.Filter(filter);
            return await base.GetSingleAsync<OrderItem>(request);
        }

        /// <summary>The order's line for the item of the given stock journal type and quantity.</summary>
        public async Task<SelectResponse<OrderItem>> _GetOrderItemAsync(SelectRequest request, long OrderId, long ItemId, bool IsExchangeItem, int StockJournalType, decimal Quantity)
        {
            var filter = Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);
            filter &= Exp.Eq(OrderItem.Property.ItemId.ToString(), ItemId);
            filter &= Exp.Eq(OrderItem.Property.ExchangeDC.ToString(), IsExchangeItem);
            filter &= Exp.Eq(OrderItem.Property.StockJournalType.ToString(), StockJournalType);
            filter &= Exp.Eq(OrderItem.Property.Quantity.ToString(), Quantity);
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), (int)OrderLCStatus.Replaced);
            request.Filter(filter);
            return await base.GetSingleAsync<OrderItem>(request);
        }

        /// <summary>The order's line for the item at the given unit price.</summary>
        public async Task<SelectResponse<OrderItem>> _GetOrderItemAsync(SelectRequest request, long OrderId, long ItemId, decimal UnitPrice)
        {
            var filter = Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);
            filter &= Exp.Eq(OrderItem.Property.ItemId.ToString(), ItemId);
            filter &= Exp.Eq(OrderItem.Property.UnitPrice.ToString(), UnitPrice);
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), (int)OrderLCStatus.Replaced);
            request.Filter(filter);
            return await base.GetSingleAsync<OrderItem>(request);
        }

        /// <summary>The lines of a claim order, as the order lines of any order.</summary>
        public Task<SelectResponse<List<OrderItemSummary>>> GetClaimOrderItemsAsync(SelectRequest request, long Id, int Dctype, long OrderItemId, long BranchId) =>
            GetOrderItemsAsync(request, Id, Dctype, OrderItemId, BranchId);

        /// <summary>
        /// The order's lines with a quantity still to deliver (in the inward DC quantity for
        /// inward DC types, else the outward one) as options, leaving out the lines already
        /// chosen (Orderitemids, comma separated) and those whose name or SKU does not hold term.
        /// </summary>
        public async Task<SelectResponse<List<Option>>> GetPendingItemsSummaryAsync(SelectRequest request, long Id, string Orderitemids, int Dctype, string term, string authtoken)
        {
            var chosen = (Orderitemids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToHashSet();
            var lines = await _GetOrderItemsAsync(SelectRequest.FromRequest(request), Id);
            bool inward = Dctype == (int)Inventory.Enums.DcType.Inward || Dctype == (int)Inventory.Enums.DcType.ClaimInward;
            var options = new List<Option>();
            foreach (var line in lines.Result ?? new List<OrderItem>())
            {
                decimal pending = line.Quantity - (inward ? line.In_DcQty : line.Out_DcQty);
                if (pending <= 0 || chosen.Contains(line.OrderItemId.ToString())) continue;
                if (!string.IsNullOrEmpty(term)
                    && (line.ItemName ?? "").IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0
                    && (line.SKU ?? "").IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0) continue;
                options.Add(new Option(line.ItemName, line.OrderItemId.ToString(), line.ItemId.ToString(), pending));
            }
            return new SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
        }

        /// <summary>
        /// The open lines of the item on orders of the given type (branch, line of business and
        /// organization when given; the order itself left out), with the quantity still to deliver.
        /// </summary>
        public async Task<DataTable> GetPendingOrderItemsAsync(SelectRequest request, OrderType OrderType, long ItemId, long BranchId, long LobId, long OrganizationId, long OrderId)
        {
            var parameters = new List<Parameter>
            {
                new Parameter("@ordertypeid", (int)OrderType), new Parameter("@itemid", ItemId), new Parameter("@branchid", BranchId),
                new Parameter("@lobid", LobId), new Parameter("@organizationid", OrganizationId), new Parameter("@orderid", OrderId)
            };
            string sql = "select oi.orderitemid, oi.orderid, o.orderno, o.orderdate, oi.itemid, oi.quantity, oi.dcqty, oi.invoicedqty, " +
                         "(oi.quantity - oi.dcqty) as pendingqty from galmeliotransact_orderitems oi " +
                         "inner join galmeliotransact_orders o on o.orderid = oi.orderid " +
                         "where o.ordertypeid = @ordertypeid and oi.itemid = @itemid and oi.quantity > oi.dcqty and o.orderid <> @orderid " +
                         "and (@branchid = 0 or o.branchid = @branchid) and (@lobid = 0 or o.lobid = @lobid) " +
                         "and (@organizationid = 0 or o.organizationid = @organizationid) order by o.orderdate, oi.orderitemid";
            return await GetDataTableAsync(request, sql, parameters);
        }

        /// <summary>
        /// The lines of the item still to deliver on the organization's other orders of the given
        /// type, a page at a time.
        /// </summary>
        public async Task<SelectResponse<List<OrderItem>>> GetPendingOrderItemsByItemandCustomerAsync(SelectRequest srequest, OrderType OrderType, long itemid, long OrganizationId, long OrderId, int page, int rows)
        {
            var orders = new Unibase.Data.Sql.Select("galmeliotransact_orders").Columns("orderid")
                .Where(Exp.Eq("ordertypeid", (int)OrderType) & Exp.Eq("organizationid", OrganizationId) & Exp.NotEq("orderid", OrderId));
            var filter = Exp.Eq(OrderItem.Property.ItemId.ToString(), itemid);
            filter &= Exp.InQuery(OrderItem.Property.OrderId.ToString(), orders);
            filter &= Exp.GtColumns("quantity", "dcqty");
            srequest.Filter(filter);
            srequest.SetPaging(page, rows);
            return await base.GetListAsync<OrderItem>(srequest);
        }

        /// <summary>The quantity of the item invoiced against the order (invoice lines of its invoices).</summary>
        public async Task<decimal> _GetInvoicedQtyAsync(SelectRequest srequest, long OrderId, long ItemId)
        {
            DataTable table = await GetDataTableAsync(srequest,
                "select coalesce(sum(ii.quantity), 0) as qty from galmeliotransact_invoiceitems ii " +
                "inner join galmeliotransact_invoices i on i.invoiceid = ii.invoiceid where i.orderid = @orderid and ii.itemid = @itemid",
                new List<Parameter> { new Parameter("@orderid", OrderId), new Parameter("@itemid", ItemId) });
            return table.Rows.Count > 0 ? Convert.ToDecimal(table.Rows[0]["qty"]) : 0;
        }

        /// <summary>The line's quantity times its unit price, rounded as the request's settings say.</summary>
        public async Task<decimal> _GetTotalAsync(SelectRequest srequest, long orderItemId, decimal TotalDiscount, decimal TotalTax, decimal AfterDiscountAmount, decimal CalculatedUnitPrice)
        {
            var iteminfo = await GetOrderItemAsync(srequest, orderItemId);
            if (iteminfo.Result == null) return 0;
            decimal rowTotal = iteminfo.Result.Quantity * iteminfo.Result.UnitPrice;
            return RoundHelper.AwayFromZero(srequest, rowTotal);
        }

        #endregion

        #region Saves and refreshes

        /// <summary>Saves the order's lines without applying offers or bills of materials.</summary>
        public Task<ActionResponse<List<OrderItem>>> SaveOrderItemsAsync(ActionRequest request, List<Galmelio.Transact.Orders.Requests.OrderItem> obj, bool IsDirectSave, long OrderId, bool IsIntegration, bool IsFromAddOrderItems) =>
            SaveOrderItemsAsync(request, obj, IsDirectSave, OrderId, IsIntegration, IsFromAddOrderItems, false, false);

        /// <summary>Saves the work order's operations (and their tasks when the first operation asks for them).</summary>
        public Task<ActionResponse<List<WorkOrderOperation>>> SaveWorkOrderOperationsAsync(ActionRequest request, List<Galmelio.Transact.Orders.Requests.WorkOrderOperation> obj, long OrderId, string OrderVersionGuid) =>
            AddWorkOrderOperationsTaskAsync(request, OrderId, OrderVersionGuid, obj);

        /// <summary>Recomputes the order's totals from its lines.</summary>
        public async Task<ActionResponse<Order>> RefreshTotalsAsync(ActionRequest request, long orderId, bool IsRefresh)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var orderInfo = await GetOrderAsync(srequest, orderId);
            if (orderInfo.Result == null)
                return ActionResponse<Order>.CreateErrorResponse("1", "Order not found");
            var orderItems = await _GetOrderItemsAsync(SelectRequest.FromRequest(request), orderId);
            return await RefreshTotalsAsync(request, orderInfo.Result, orderItems.Result ?? new List<OrderItem>(), IsRefresh);
        }

        /// <summary>Works out the order's status again, checking approval first.</summary>
        public Task<ActionResponse> _UpdateOrderStatusAsync(ActionRequest request, long orderId) =>
            _UpdateOrderStatusAsync(request, orderId, true);

        /// <summary>
        /// Sets the delivered quantities of the order's lines from the DC lines against them (the
        /// inward and outward quantities of DCs that are not void), then the order's status.
        /// </summary>
        public async Task<ActionResponse<Order>> Update_DeliveredQtyAsync(ActionRequest request, long OrderId)
        {
            await _RefreshDcQtyAsync(request, OrderId, 0);
            var status = await _UpdateOrderStatusAsync(request, OrderId);
            if (status.Status == ResponseStatus.Error)
                return ActionResponse<Order>.CreateErrorResponse("1", status.Message);
            return ActionResponse<Order>.CreateSuccessResponse("Delivered quantities refreshed", null);
        }

        /// <summary>The same refresh as Update_DeliveredQtyAsync.</summary>
        public Task<ActionResponse<Order>> UpdateDeliveredQtyAsync(ActionRequest request, long orderId) =>
            Update_DeliveredQtyAsync(request, orderId);

        /// <summary>Sets one line's inward and outward DC quantities from the DC lines against it.</summary>
        public async Task<ActionResponse> UpdateInandOutQtyByOrderItemIdAsync(ActionRequest request, long OrderItemId)
        {
            int count = await _RefreshDcQtyAsync(request, 0, OrderItemId);
            return ActionResponse.CreateSuccessResponse("Order item quantities refreshed", count);
        }

        /// <summary>The same refresh as UpdateInandOutQtyByOrderItemIdAsync.</summary>
        public Task<ActionResponse> UpdateOrderInAndOutDCQtyAsync(ActionRequest request, long OrderItemId) =>
            UpdateInandOutQtyByOrderItemIdAsync(request, OrderItemId);

        private async Task<int> _RefreshDcQtyAsync(ActionRequest request, long OrderId, long OrderItemId)
        {
            string sql = "update galmeliotransact_orderitems oi set " +
                         "in_dcqty = coalesce(d.inqty, 0), out_dcqty = coalesce(d.outqty, 0), dcqty = coalesce(d.inqty, 0) + coalesce(d.outqty, 0), lastupdateddate = now() " +
                         "from galmeliotransact_orderitems x left join (select di.orderitemid, sum(di.in_deliveredqty) as inqty, sum(di.out_deliveredqty) as outqty " +
                         "from galmeliotransact_dcitems di inner join galmeliotransact_dcs dc on dc.dcid = di.dcid where dc.dcstatusid <> @void group by di.orderitemid) d " +
                         "on d.orderitemid = x.orderitemid where x.orderitemid = oi.orderitemid " +
                         (OrderItemId != 0 ? "and oi.orderitemid = @orderitemid" : "and oi.orderid = @orderid");
            return await ExecuteAsync(request, sql, new List<Parameter>
            {
                new Parameter("@void", (int)Inventory.Enums.DcStatus.Void),
                new Parameter("@orderitemid", OrderItemId), new Parameter("@orderid", OrderId)
            });
        }

        /// <summary>
        /// Joins the lines of the same item, price, discount, exchange flag and stock journal type
        /// into one line carrying their summed quantity, packs and pieces; other lines stay as they are.
        /// </summary>
        private Task<List<Galmelio.Transact.Orders.Requests.OrderItem>> _mergeOrderItemsAsync(List<Galmelio.Transact.Orders.Requests.OrderItem> obj)
        {
            var merged = new List<Galmelio.Transact.Orders.Requests.OrderItem>();
            foreach (var item in obj)
            {
                var same = item.OrderItemId == 0 ? merged.Find(m => m.OrderItemId == 0 && m.ItemId == item.ItemId && m.UnitPrice == item.UnitPrice
                    && m.DiscountValue == item.DiscountValue && m.DiscountPercent == item.DiscountPercent && m.ExchangeDC == item.ExchangeDC
                    && m.StockJournalType == item.StockJournalType && m.IsFoc == item.IsFoc) : null;
                if (same == null) { merged.Add(item); continue; }
                same.Quantity += item.Quantity;
                same.Packs += item.Packs;
                same.Pieces += item.Pieces;
            }
            return Task.FromResult(merged);
        }

        #endregion

        #region Tax

        /// <summary>The item with the tax group it carries, for working out the tax of a line.</summary>
        public async Task<SelectResponse<Galmelio.Transact.Inventory.Infos.Item>> GetItemTaxDetailsAsync(SelectRequest srequest, long ItemId, decimal AssessableAmount, OrderType OrderType, long OrderPortalId, long BillingAddressId, bool isCform, bool IsExcise)
        {
            return await DependencyConfig.Resolve<IItemManager>().GetItemAsync(srequest, ItemId);
        }

        #endregion

        #region Purchase plan and DC checks

        /// <summary>
        /// The totals of the purchase plan's confirmed lines (the estimate's rows in
        /// galmeliotransact_purchaseplanitems): quantity, packs, pieces, gross, discount,
        /// assessable and tax amounts, and the net total.
        /// </summary>
        private async Task<ActionResponse<OrderTotals>> GetPurchasePlanTotalsAsync(ActionRequest arequest, Galmelio.Transact.Orders.Requests.Order obj)
        {
            DataTable table = await GetDataTableAsync(arequest,
                "select coalesce(sum(confirmedqty), 0) as qty, coalesce(sum(confirmedpacks), 0) as packs, coalesce(sum(confirmedpieces), 0) as pieces, " +
                "coalesce(sum(rowgrossamount), 0) as gross, coalesce(sum(rowdiscount), 0) as discount, coalesce(sum(rowaccessableamount), 0) as assessable, " +
                "coalesce(sum(taxtotal), 0) as tax from galmeliotransact_purchaseplanitems where estimateid = @estimateid and isconfirmed = true",
                new List<Parameter> { new Parameter("@estimateid", obj.EstimateId) });
            var totals = new OrderTotals();
            if (table.Rows.Count > 0)
            {
                var row = table.Rows[0];
                totals.TotalQuantity = Convert.ToDecimal(row["qty"]);
                totals.TotalPacks = Convert.ToDecimal(row["packs"]);
                totals.TotalPieces = Convert.ToDecimal(row["pieces"]);
                totals.GrossAmount = Convert.ToDecimal(row["gross"]);
                totals.TotalDiscount = Convert.ToDecimal(row["discount"]);
                totals.AssessableAmount = Convert.ToDecimal(row["assessable"]);
                totals.TotalTax = Convert.ToDecimal(row["tax"]);
                totals.TotalAmount = totals.GrossAmount;
                totals.TotalAmountWithDiscount = totals.GrossAmount - totals.TotalDiscount;
                totals.NetTotal = RoundHelper.AwayFromZero(arequest, totals.AssessableAmount + totals.TotalTax);
            }
            return new ActionResponse<OrderTotals> { Result = totals };
        }

        /// <summary>
        /// The order's quantities as checkOrderDcCompletedAsync gives them; for a stock
        /// reservation check the delivered quantity counts only the DC lines of the given DC type.
        /// </summary>
        public async Task<SelectResponse<Dictionary<string, decimal>>> checkOrderDcCompletedAsync(SelectRequest srequest, long OrderId, long DcTypeId, bool IsStockReservation)
        {
            var result = await checkOrderDcCompletedAsync(srequest, OrderId, DcTypeId);
            if (IsStockReservation && result.Result != null)
            {
                DataTable table = await GetDataTableAsync(srequest,
                    "select coalesce(sum(di.in_deliveredqty + di.out_deliveredqty), 0) as qty from galmeliotransact_dcitems di " +
                    "inner join galmeliotransact_dcs dc on dc.dcid = di.dcid inner join galmeliotransact_orderitems oi on oi.orderitemid = di.orderitemid " +
                    "where oi.orderid = @orderid and dc.dctypeid = @dctypeid and dc.dcstatusid <> @void",
                    new List<Parameter> { new Parameter("@orderid", OrderId), new Parameter("@dctypeid", DcTypeId), new Parameter("@void", (int)Inventory.Enums.DcStatus.Void) });
                result.Result["DcQty"] = table.Rows.Count > 0 ? Convert.ToDecimal(table.Rows[0]["qty"]) : 0;
            }
            return result;
        }

        #endregion
    }
}
