/*
 * Reads orders and their line items through filtered select requests, and builds the list of order
 * lines still open for invoicing. GetPendingItemsForInvoiceAsync loads the order and takes its
 * lines from GetPendingOrderItemsAsync. For each line it gathers item settings, stock
 * availability, a journal type and a tax-ledger mapping, then builds a new row holding the pending
 * quantity. A second pass splits or tags those rows by batch or MRP stock, using a stock direction
 * and branch chosen once from the order type. The other queries AND extra terms onto the caller's
 * filter, and GetOrderItemsByDcIdAsync overlays quantities taken from a DC's items.
 */
#region $Namespaces

using Galmelio.Transact.Inventory.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Platform.Helpers;

using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Paybacks.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Automation.Managers;



#endregion

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        public async Task<SelectResponse<Order>> GetOrderByOpportunityIdAsync(SelectRequest request, long RefOpportunityId)
        {
            // The opportunity match is ANDed onto whatever filter the caller already set, and
            // Filter(exp) writes the result back onto the caller's own request object.
            Exp exp = request.Filter();
            exp &= Order.Property.RefOpportunityId.Eq(RefOpportunityId);
            request.Filter(exp);

            return await GetSingleAsync<Order>(request);
        }

        [SelectMethod(
          ApiName = "getorderitemsbyorderidanditemid",
          ParamName1 = "orderid",
          ParamName2 = "itemid",
          AppName = "transact",
          Description = "getorderitemsbyorderidanditemid",
          UniqueName = "galmelio_transact_orders_getorderitemsbyorderidanditemid",
          MethodName = "getorderitemsbyorderidanditemid",
          ModuleName = "orders",
           PackageName = "galmelio"
    )]
        public async Task<SelectResponse<List<OrderItem>>> GetOrderItemsAsync(SelectRequest request, long OrderId = 0, long ItemId = 0)
        {
            // An id of zero means that column is not filtered, so with both ids zero the query
            // returns every non-cancelled line that matches the caller's filter.
            Exp exp = request.Filter();

            if (OrderId != 0)
                exp &= OrderItem.Property.OrderId.Eq(OrderId);
            if (ItemId != 0)
                exp &= OrderItem.Property.ItemId.Eq(ItemId);

            // Cancelled lines are excluded whatever ids are passed.
            exp &= OrderItem.Property.StatusId.Neq((int)OrderDetailStatus.Cancelled);

            request.Filter(exp);

            SelectResponse<List<OrderItem>> infoList = await GetListAsync<OrderItem>(request);

            return infoList;
        }
        public async Task<SelectResponse<OrderItem>> GetOrderItembyOrderandItemAsync(SelectRequest request, long OrderId = 0, long ItemId = 0)
        {
            Exp exp = request.Filter();

            // Unlike GetOrderItemsAsync, both ids are always applied, so a zero id filters for
            // zero rather than being skipped.
            exp &= OrderItem.Property.OrderId.Eq(OrderId);
            exp &= OrderItem.Property.ItemId.Eq(ItemId);
            exp &= OrderItem.Property.StatusId.Neq((int)OrderDetailStatus.Cancelled);

            request.Filter(exp);

            return await GetSingleAsync<OrderItem>(request);
        }
        public async Task<SelectResponse<List<OrderItem>>> GetOrderItemsByDcIdAsync(SelectRequest request, long DcId)
        {
            IDcManager DcManager = DependencyConfig.Resolve<IDcManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);

            SelectResponse<List<DcItem>> dcitems = await DcManager.GetDcItemsbydcIdAsync(srequest, DcId);
            SelectResponse<Dc> dcinfo = await DcManager.GetDcAsync(srequest, DcId);


            Exp exp = request.Filter();

            // Subquery that returns the OrderItemIds referenced by this DC's items, so only order
            // lines that appear on the DC are selected.
            Select sql = new Select(new DcItem().__TableName)
                                    .Columns(DcItem.Property.OrderItemId)
                                    .Where(DcItem.Property.DcId, DcId);

            exp &= OrderItem.Property.OrderItemId.In(sql);
            exp &= OrderItem.Property.StatusId.Neq((int)OrderDetailStatus.Cancelled);

            srequest.Filter(exp);

            SelectResponse<List<OrderItem>> infoList = await GetListAsync<OrderItem>(srequest);

            // retrieving dc quantity from dcitems
            foreach (OrderItem orderitem in infoList.Result)
            {
                // Each line's Quantity is overwritten with the first matching DC item's
                // In_Quantity for an incoming DC, or Out_Quantity otherwise; when no DC item
                // matches, FirstOrDefault gives the type's default value.
                if (dcitems != null)
                {
                    if (dcinfo.Result.DcTypeId == (int)DcType.Incoming)
                        orderitem.Quantity = dcitems.Result.Where(dcitem => dcitem.OrderItemId == orderitem.OrderItemId).Select(dcitem => dcitem.In_Quantity).FirstOrDefault();
                    else
                        orderitem.Quantity = dcitems.Result.Where(dcitem => dcitem.OrderItemId == orderitem.OrderItemId).Select(dcitem => dcitem.Out_Quantity).FirstOrDefault();
                }
                    
            }
            return infoList;
        }


        [SelectMethod(
            ApiName = "getpendingitemsforinvoice",
            AppName = "transact",
            Description = "getpendingitemsforinvoice",
            UniqueName = "unibase_transact_getpendingitemsforinvoice",
            MethodName = "getpendingitemsforinvoice",
            ModuleName = "Orders",
            PackageName = "galmelio",
            ParamName1 = "orderid",
            ParamName2 = "ismergeorder")]
        public async Task<SelectResponse<List<OrderItem>>> GetPendingItemsForInvoiceAsync(SelectRequest sRequest, long orderId, bool isMergeOrder)
        {
            List<OrderItem> models = new List<OrderItem>();
            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();

            SelectResponse<List<OrderItem>> ordItems = new SelectResponse<List<OrderItem>>();

            //// Get Order Info
            SelectResponse<Order> orderinfo = await GetOrderAsync(sRequest, orderId);

            // Get All Order Items
            ordItems = await GetPendingOrderItemsAsync(sRequest, orderId);

            // BranchId and dctype are fixed once per order. An Incoming order uses
            // ShipFromAddressId with the Outgoing stock direction, and an Outgoing order uses
            // ShippingAddressId with Incoming. Any other order type keeps BranchId at 0 and dctype
            // at Incoming.
            long BranchId = default;
            int dctype = (int)DcType.Incoming;

            if (orderinfo.Result != null)
            {
                if (orderinfo.Result.OrderTypeId == (int)OrderType.Incoming)
                {
                    BranchId = orderinfo.Result.ShipFromAddressId;
                    dctype = (int)DcType.Outgoing;
                }
                else if (orderinfo.Result.OrderTypeId == (int)OrderType.Outgoing)
                    BranchId = orderinfo.Result.ShippingAddressId;
            }

            //// Get Item Details            
            IItemManager itemmanager = DependencyConfig.Resolve<IItemManager>();
            IPriceListManager pricelistmanager = DependencyConfig.Resolve<IPriceListManager>();

            List<OrderItem> orderitems = new List<OrderItem>();

            foreach (OrderItem oItem in ordItems.Result)
            {
                bool enableMRP = default;
                bool enableBatch = default;

                // Both flags stay false unless the item and its settings are found; such a row
                // then falls through to the plain case in the second pass.
                SelectResponse<Inventory.Infos.Item> iteminfo = await itemmanager.GetItemAsync(sRequest, oItem.ItemId);
                if (iteminfo.Result != null)
                {
                    int type = (int)ItemType.Purchase;
                    // The settings branch and item type are chosen separately from BranchId above:
                    // Purchase with ShipFromAddressId, unless the order type is Outgoing, which
                    // gives Sales with ShippingAddressId.
                    long Branch = orderinfo.Result.ShipFromAddressId;

                    if (orderinfo.Result.OrderType == OrderType.Outgoing)
                    {
                        type = (int)ItemType.Sales;
                        Branch = orderinfo.Result.ShippingAddressId;
                    }

                    SelectResponse<Inventory.Infos.Item> settinginfo = await itemManager.GetItemSettingAsync(sRequest, oItem.ItemId, Branch, type);
                    if (settinginfo.Result != null)
                    {
                        enableMRP = settinginfo.Result.EnableMRP;
                        enableBatch = settinginfo.Result.EnableBatchNo;
                    }
                }

                // Availability is read at the branch chosen from the order type before the loop,
                // not at the settings branch.
                SelectResponse<ItemAvailability> availQty = await itemManager.GetItemAvailabilityAsync(sRequest, oItem.ItemId, BranchId, false);

                // A zero PackCount or PackSize gives 0 packs. For example, 120 units in stock with
                // PackCount 2 and PackSize 12 gives 120 / 24 = 5 packs.
                decimal availPacks = (oItem.PackCount * oItem.PackSize) != 0 ? availQty.Result.Quantity / (oItem.PackCount * oItem.PackSize) : 0;

                decimal qty;
                // For PaidMounts and ConsignmentSales the DC quantity is also deducted. For
                // example, Quantity 10, DcQty 3 and InvoicedQty 2 give 10 - 3 = 7, then 7 - 2 = 5.
                // Other types give 10 - 2 = 8. Each step rounds to whole units away from zero, so
                // 4.5 becomes 5.
                if (orderinfo.Result.OrderTypeId == (int)OrderType.PaidMounts || orderinfo.Result.OrderTypeId == (int)OrderType.ConsignmentSales)
                {
                    decimal pendingqty = RoundHelper.AwayFromZero(oItem.Quantity - oItem.DcQty, 0);
                    qty = RoundHelper.AwayFromZero(pendingqty - oItem.InvoicedQty, 0);
                }
                else
                    qty = RoundHelper.AwayFromZero(oItem.Quantity - oItem.InvoicedQty, 0);

                

                //Tax detail fetch
                IInvoiceManager invManager = DependencyConfig.Resolve<IInvoiceManager>();

                // The invoice type follows the order type; for any type not listed, InvoiceTypeId
                // keeps the request's default.
                Invoices.Requests.Invoice invReq = new Invoices.Requests.Invoice();

                if (orderinfo.Result.OrderTypeId == (int)OrderType.PaidMounts)
                {
                    invReq.InvoiceTypeId = Convert.ToInt32(InvoiceType.InvoiceReturn);
                }
                else if (orderinfo.Result.OrderTypeId == (int)OrderType.ConsignmentSales)
                {
                    invReq.InvoiceTypeId = Convert.ToInt32(InvoiceType.INVReturn);
                }
                else if (orderinfo.Result.OrderTypeId == (int)OrderType.Incoming)
                {
                    invReq.InvoiceTypeId = Convert.ToInt32(InvoiceType.PurchaseInvoice);
                }
                else if (orderinfo.Result.OrderTypeId == (int)OrderType.Outgoing)
                {
                    invReq.InvoiceTypeId = Convert.ToInt32(InvoiceType.SalesInvoice);
                }


                invReq.InvoiceModeId = (int)InvoiceMode.System;
                // The journal type, derived from the invoice type and System mode, selects the tax
                // account setting for the order's LOB and the line's tax group.
                int journaltypeid = await invManager.GetJournalTypeIdAsync(sRequest, invReq);

                IRuleManager setManager = DependencyConfig.Resolve<IRuleManager>();
                ILedgerManager ledManager = DependencyConfig.Resolve<ILedgerManager>();
                SelectResponse<TaxAccountSetting> taxAccDetails = await setManager.GetTaxAccountAsync(sRequest, orderinfo.Result.LobId, oItem.TaxGroupId, journaltypeid);
                SelectResponse<Ledger> ledgerInfo = new SelectResponse<Ledger>();
                if (taxAccDetails.Result != null)
                {
                    ledgerInfo = await ledManager.GetLedgerAsync(sRequest, taxAccDetails.Result.LedgerId);
                }


                // Only lines with Quantity above InvoicedQty produce a row.
                // GetPendingOrderItemsAsync also returns lines where the two are equal, and those
                // are dropped here.
                if (oItem.Quantity > oItem.InvoicedQty)
                {
                    // Quantity and OrderItemPendingQty both take the computed pending qty, while
                    // TaxAmount comes from TaxTotal and DiscountAmount from DiscountValue.
                    OrderItem row = new OrderItem()
                    {
                        ItemSKU = oItem.SKU,
                        Description = oItem.Description,
                        ItemId = oItem.ItemId,
                        ItemName = oItem.ItemName,
                        UnitName = oItem.UnitName,
                        Quantity = qty,
                        Packs = oItem.Packs,
                        OrderItemId = oItem.OrderItemId,
                        InvoicedQty = oItem.InvoicedQty,
                        UnitPrice = oItem.UnitPrice,
                        TaxAmount = oItem.TaxTotal,
                        DiscountAmount = oItem.DiscountValue,
                        DiscountPercent = oItem.DiscountPercent,
                        RowTotal = oItem.RowTotal,
                        PackCount = oItem.PackCount,
                        PackSize = oItem.PackSize,
                        TaxGroupId = oItem.TaxGroupId,
                        TaxGroupName = oItem.TaxGroupName,
                        RefNo = oItem.RefNo,
                        AvailableQty = availQty.Result.Quantity,
                        AvailablePacks = availPacks,
                        ExciseAmount = decimal.Zero,
                        DiscountGroupId = oItem.DiscountGroupId,
                        DiscountGroupName = oItem.DiscountGroupName,
                        ExchangeDC = oItem.ExchangeDC,
                        OrderItemPendingQty = qty,
                        LedgerId = oItem.LedgerId,
                        LedgerName = oItem.LedgerName,
                        EnableMRP = enableMRP,
                        EnableBatch = enableBatch,
                        IsFoc = oItem.IsFoc,
                        IsItemLock = oItem.IsItemLock
                    };


                    if (ledgerInfo.Result != null)
                    {
                        // A ledger found through the tax account setting replaces the ledger
                        // copied from the order line.
                        row.LedgerId = ledgerInfo.Result.LedgerId;
                        row.LedgerName = ledgerInfo.Result.LedgerName;
                    }
                    // A fully dispatched order locks every row it returns.
                    if (orderinfo.Result.IsFullyDispatch)
                        row.IsItemLock = true;
                    // For a locked line with InventoryTypeId 6 and a negative unit price, the
                    // price's size becomes the discount amount and both discount percentages are
                    // zeroed. For example, a unit price of -15 gives DiscountAmount 15.
                    if (oItem.InventoryTypeId == 6 && oItem.UnitPrice < 0 && oItem.IsItemLock)
                    {
                        row.DiscountAmount = oItem.UnitPrice * -1;
                        row.DiscountPercent = 0;
                        row.OverAllDiscount = 0;
                    }

                    models.Add(row);
                }
            }


            // Batch handling takes precedence when both flags are set. Each stock list is fetched
            // with the order-level dctype and BranchId. Incoming orders spread a row across stock
            // entries; other orders keep the row and tag it with the first entry. An empty list
            // clears the flags and ids and keeps the row.
            foreach (OrderItem obj in models)
            {
                if (obj.EnableBatch)
                {
                    decimal ItemQty = obj.Quantity;

                    SelectResponse<List<Invoices.Infos.Batch>> batchlist = await pricelistmanager.GetBatchQtyAsync(sRequest, obj.ItemId, dctype, BranchId);

                    if (batchlist.Result.Count > 0)
                    {
                        if (orderinfo.Result.OrderTypeId == (int)OrderType.Incoming)
                        {
                            // ItemQty counts down the amount still to place, and batches with no
                            // positive Quantity are skipped. When ItemQty exceeds a batch, the
                            // clone's Quantity is capped at BatchQuantity. For example, 10 against
                            // a batch of 6 yields a clone of 6 and leaves 4 for later batches.
                            // Once ItemQty is no longer positive, later batches add nothing.
                            foreach (Invoices.Infos.Batch batch in batchlist.Result)
                            {
                                if (batch.Quantity > 0)
                                {
                                    OrderItem odritm = new OrderItem();
                                    if (ItemQty > decimal.Zero && ItemQty <= batch.Quantity)
                                    {
                                        // Each split row is a separate clone, so setting its
                                        // quantity and ids leaves obj and the other splits
                                        // unchanged.
                                        odritm = obj.Clone().ShallowClone();
                                        odritm.AvailableQty = batch.BatchQuantity;
                                        odritm.EnableMRP = false;
                                        odritm.EnableBatch = true;
                                        odritm.MrpId = batch.MrpId;
                                        odritm.BatchId = batch.BatchId;

                                        ItemQty -= batch.BatchQuantity;
                                        orderitems.Add(odritm);
                                    }
                                    else if (ItemQty > decimal.Zero)
                                    {
                                        odritm = obj.Clone().ShallowClone();
                                        odritm.EnableMRP = false;
                                        odritm.EnableBatch = true;
                                        odritm.MrpId = batch.MrpId;
                                        odritm.BatchId = batch.BatchId;
                                        odritm.Quantity = batch.BatchQuantity;
                                        odritm.AvailableQty = batch.BatchQuantity;

                                        ItemQty -= batch.BatchQuantity;
                                        orderitems.Add(odritm);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-incoming orders are not split: the row itself takes the first
                            // batch's quantity as AvailableQty and its ids, and keeps its pending
                            // Quantity.
                            obj.AvailableQty = batchlist.Result[0].Quantity;
                            obj.EnableMRP = false;
                            obj.EnableBatch = true;
                            obj.MrpId = batchlist.Result[0].MrpId;
                            obj.BatchId = batchlist.Result[0].BatchId;
                            orderitems.Add(obj);
                        }
                    }
                    else
                    {
                        // With no batch stock the row is kept as a plain line, with the flags and
                        // ids cleared.
                        obj.EnableBatch = false;
                        obj.EnableMRP = false;
                        obj.MrpId = 0;
                        obj.BatchId = 0;
                        orderitems.Add(obj);
                    }
                }
                else if (obj.EnableMRP)
                {
                    decimal ItemQty = obj.Quantity;

                    SelectResponse<List<MRP>> mrplist = await pricelistmanager.GetMrpsAsync(sRequest, obj.ItemId, dctype, BranchId);

                    if (mrplist.Result.Count > 0)
                    {
                        if (orderinfo.Result.OrderTypeId == (int)OrderType.Incoming)
                        {
                            // Mirrors the batch split, but every amount comes from mrp.Quantity,
                            // EnableMRP is set and BatchId is zero.
                            foreach (MRP mrp in mrplist.Result)
                            {
                                if (mrp.Quantity > decimal.Zero)
                                {
                                    OrderItem odritm = new OrderItem();
                                    if (ItemQty > decimal.Zero && ItemQty <= mrp.Quantity)
                                    {
                                        odritm = obj.Clone().ShallowClone();
                                        odritm.AvailableQty = mrp.Quantity;
                                        odritm.EnableMRP = true;
                                        odritm.EnableBatch = false;
                                        odritm.MrpId = mrp.MrpId;
                                        odritm.BatchId = 0;

                                        ItemQty -= mrp.Quantity;
                                        orderitems.Add(odritm);
                                    }
                                    else if (ItemQty > decimal.Zero)
                                    {
                                        odritm = obj.Clone().ShallowClone();
                                        odritm.EnableMRP = true;
                                        odritm.EnableBatch = false;
                                        odritm.MrpId = mrp.MrpId;
                                        odritm.BatchId = 0;
                                        odritm.Quantity = mrp.Quantity;
                                        odritm.AvailableQty = mrp.Quantity;

                                        ItemQty -= mrp.Quantity;
                                        orderitems.Add(odritm);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-incoming orders keep the single row, tagged with the first MRP
                            // entry's quantity and id.
                            obj.AvailableQty = mrplist.Result[0].Quantity;
                            obj.EnableMRP = true;
                            obj.EnableBatch = false;
                            obj.MrpId = mrplist.Result[0].MrpId;
                            obj.BatchId = 0;
                            orderitems.Add(obj);
                        }
                    }
                    else
                    {
                        // With no MRP entries the row falls back to a plain line, the same as the
                        // empty batch case.
                        obj.EnableBatch = false;
                        obj.EnableMRP = false;
                        obj.MrpId = 0;
                        obj.BatchId = 0;
                        orderitems.Add(obj);
                    }
                }
                else
                {
                    // Rows with neither flag pass through unchanged apart from the cleared ids.
                    obj.EnableBatch = false;
                    obj.EnableMRP = false;
                    obj.MrpId = 0;
                    obj.BatchId = 0;
                    orderitems.Add(obj);
                }

            }

            // Only Result is filled; the response's other fields keep their defaults, and row
            // order follows the ItemId sort from GetPendingOrderItemsAsync.
            SelectResponse<List<OrderItem>> res = new SelectResponse<List<OrderItem>>()
            {
                Result = orderitems
            };

            return res;
        }

        public async Task<SelectResponse<List<OrderItem>>> GetPendingOrderItemsAsync(SelectRequest srequest, long OrderId)
        {
            SelectResponse<Order> ordInfo = await GetOrderAsync(srequest, OrderId);
            // Unlike the other queries here, the expression starts from the order id alone rather
            // than from srequest.Filter().
            Exp exp = OrderItem.Property.OrderId.Eq(OrderId);


            // For PaidMounts and ConsignmentSales, a subquery keeps only lines whose Quantity
            // column exceeds InvoicedQty, comparing the two columns in SQL.
            if (ordInfo.Result.OrderTypeId == (int)OrderType.PaidMounts || ordInfo.Result.OrderTypeId == (int)OrderType.ConsignmentSales)
            {
                Select sql = new Select(new OrderItem().__TableName)
                                       .Columns(OrderItem.Property.OrderItemId)
                                       .Where(Exp.GtColumns("Quantity", "InvoicedQty"));
                exp &= OrderItem.Property.OrderItemId.In(sql);

                srequest.Filter(exp);
            }

            // Sorting by ItemId fixes the order in which GetPendingItemsForInvoiceAsync builds and
            // splits rows.
            srequest.SortBy(new SortList() { new Sort(OrderItem.Property.ItemId.ToString()) });

            exp &= OrderItem.Property.StatusId.Neq((int)OrderDetailStatus.Cancelled);

            // The filter is set again here, now including the status term, so cancelled lines are
            // excluded for every order type.
            srequest.Filter(exp);

            SelectResponse<List<OrderItem>> list = await GetListAsync<OrderItem>(srequest);

            // This in-memory pass applies to every order type and keeps lines where Quantity is at
            // least InvoicedQty, so equal lines survive here and are dropped later by the caller.
            List<OrderItem> s = list.Result.Where(p => p.Quantity >= p.InvoicedQty).ToList();

            SelectResponse<List<OrderItem>> res = new SelectResponse<List<OrderItem>>()
            {
                Result = s
            };

            return res;
        }


        
    }
    
}
