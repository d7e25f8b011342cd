/*
 * Reads order line items through filtered queries on OrderItem records, and builds a summary of
 * the pending lines on one order, each with its stock availability and a split into packs and
 * pieces. GetOrderItemsAsync with the Dctype parameter loads the order and its item summaries and
 * narrows them by order type and Dctype. For each remaining item it then queries the item manager
 * for item details, bill-of-materials children, availability and unit-of-measure data. The other
 * methods write their conditions into the filter of the SelectRequest they are given and then call
 * the base list or single fetch, so the request passed in is changed by the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Dependency;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {

        [SelectMethod(ApiName = "getorderitemsbyorderid",UniqueName = "galmelio_transact_orders_getorderitemsbyorderid", Description = "get order items by orderid",ParamName1 = "id", ParamName2 = "dctype", ParamName3 = "orderitemid", ParamName4 = "branchid", AppName = "transact", MethodName = "getorderitemsbyorderid", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<List<OrderItemSummary>>> GetOrderItemsAsync(SelectRequest request, long Id, int Dctype, long OrderItemId, long BranchId)
        {
            // Resolved once and reused by every item lookup inside the loop below.
            var itemManager = DependencyConfig.Resolve<IItemManager>();
            List<OrderItemSummary> models = new List<OrderItemSummary>();
            // Neither result is null-checked here. A missing order is handled further down, by the
            // checks on OrderInfo.Result.
            var OrderInfo = await GetOrderAsync(request, Id);
            var Iteminfo = await GetItemsSummaryByOrderItemIdAsync(request, Id, OrderItemId);
            // Sorts exchange lines first (ExchangeDC descending), then by InventoryTypeId and Sku.
            // The next statement keeps one row per OrderItemId, and the kept row is the first one
            // in this sort, because GroupBy keeps groups in first-appearance order and a stable
            // OrderBy on an equal key does not reorder them. The output keeps this order.
            var ItemList = Iteminfo.Result.OrderByDescending(x => x.ExchangeDC).ThenBy(x => x.InventoryTypeId).ThenBy(x => x.Sku).ToList();
            //Select uniqueItem
            ItemList = ItemList.GroupBy(c => new { c.OrderItemId }).Select(g => g.OrderBy(c => c.OrderItemId).First()).ToList<OrderItemSummary>();
            // Only DC orders are narrowed. SalesDc keeps composite child lines (non-zero
            // ParentId), while StockDc keeps top-level simple items plus assembled items. Any
            // other combination leaves the list as it is.
            if (OrderInfo.Result!=null)
            {                
                if (OrderInfo.Result.OrderTypeId == (int)Galmelio.Transact.Orders.Enums.OrderType.DC && Dctype == (int)Constants.Dctype.SalesDc)
                    ItemList = ItemList.Where(g => g.ItemTypeId == (int)ItemType.Composite && g.ParentId != 0).ToList();
                else if (OrderInfo.Result.OrderTypeId == (int)Galmelio.Transact.Orders.Enums.OrderType.DC && Dctype == (int)Constants.Dctype.StockDc)
                    ItemList = ItemList.Where(g => (g.ItemTypeId == (int)ItemType.Simple && g.ParentId == 0) || g.ItemTypeId == (int)ItemType.Assembled).ToList();
            }

            // Picks the batch setting that decides ItemType. The sales setting is the default, and
            // StockDc switches to the purchase setting.
            string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
            if (Dctype == (int)Constants.Dctype.StockDc)
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";
            }
            // An order that is not found returns an empty list, with no error set, before any
            // per-item lookups run.
            if (OrderInfo.Result == null)
                return new SelectResponse<List<OrderItemSummary>> { Result = models };
            // The setting is looked up by the order's LobId and the branch, once for the whole
            // list.
            var settinginfo = await GetSettingByLobIdAsync(request, SettingName, OrderInfo.Result.LobId, BranchId);           
            foreach (OrderItemSummary oItem in ItemList)
            {
                var iteminfo = await itemManager.GetItemAsync(request, oItem.ItemId);
                string Itemtype = "";
                // Yields "Batch" only when the item enables batch numbers and the setting value is
                // "Batch/MRP", and "MRP" only when the item enables MRP and the setting value is
                // "MRP". For example, with the setting "Batch/MRP" and an item that has only
                // EnableMRP, the result is null. A missing item also gives null.
                if (settinginfo.Result != null)
                    Itemtype = iteminfo.Result != null && iteminfo.Result.EnableBatchNo && settinginfo.Result.SettingValue == "Batch/MRP" ? "Batch" : iteminfo.Result != null && iteminfo.Result.EnableMRP && settinginfo.Result.SettingValue == "MRP" ? "MRP" : null;
                else
                {
                Itemtype = null;    
                }
                bool IsClaim = false;
                // Warranty and AMC service lines are flagged as claims, and the flag is passed on
                // to the availability lookup.
                if (oItem.OrderTypeId == (int)Galmelio.Transact.Orders.Enums.OrderType.WarrantyOrder || oItem.OrderTypeId == (int)Galmelio.Transact.Orders.Enums.OrderType.AMCService)
                {
                    IsClaim = true;
                }

                bool IsBomItem = false;
                // Any child in the item's bill of materials marks the row as a BoM item.
                var BOMItems = await itemManager.GetItemBoMByParentItemIdAsync(request, oItem.ItemId);
                if (BOMItems.Result.Count > 0)
                {
                    IsBomItem = true;
                }
                var ItemAvailQtyinfo = await itemManager.GetItemAvailabilityAsync(request, oItem.ItemId, BranchId, IsClaim);
                // Missing availability counts as zero stock.
                decimal availQty = ItemAvailQtyinfo.Result== null ? decimal.Zero : ItemAvailQtyinfo.Result.Quantity;
                int availPacks =0, availPieces =0;
                // Zero pack values are replaced by one so the divisions below cannot divide by
                // zero. This changes oItem itself, and the row copies the adjusted values.
                if (oItem.PackCount == decimal.Zero) { oItem.PackCount = decimal.One; }
                if (oItem.PackSize == decimal.Zero) { oItem.PackSize = decimal.One; }

                // Packs is the quantity divided by the units per pack (PackCount × PackSize),
                // passed through RoundHelper. Pieces is whatever remains after those packs,
                // divided by PackSize and rounded to 0 decimals. For example, 20 available with
                // PackCount 2 and PackSize 5 gives 2 packs and 0 pieces.
                availPacks = (int)RoundHelper.AwayFromZero(request, availQty / (oItem.PackCount * oItem.PackSize));
                availPieces = (int)RoundHelper.AwayFromZero((availQty - (availPacks * oItem.PackCount * oItem.PackSize)) / (oItem.PackSize), 0);

                int pendingPacks = 0;
                int pendingPieces = 0;

                // The order's numeric OrderTypeId is turned into a string and parsed back into
                // OrderType, ignoring case. The arguments do not depend on the item, so each pass
                // of the loop repeats the same lookup.
                var InventoryInfo = await GetInventoryApplyTypeAsync(request, OrderInfo.Result.LobId, (Galmelio.Transact.Orders.Enums.OrderType)(Enum.Parse(typeof(OrderType), Convert.ToString(OrderInfo.Result.OrderTypeId), true)), BranchId);
                // Pending quantity is split into packs and pieces with the same formula that is
                // used for availability.
                pendingPacks = (int)RoundHelper.AwayFromZero(request, oItem.PendingQty / (oItem.PackCount * oItem.PackSize));
                pendingPieces = (int)RoundHelper.AwayFromZero((oItem.PendingQty - (pendingPacks * oItem.PackCount * oItem.PackSize)) / (oItem.PackSize), 0);

                decimal PendingQty = oItem.PendingQty;

                // Under PickList, pending quantity is shown only as pieces. For example,
                // PendingQty 20 with PackSize 5 gives 0 packs and 4 pieces.
                if (InventoryInfo != null && InventoryInfo.Result == InventoryApplyType.PickList)
                {
                    pendingPacks = 0;
                    pendingPieces = (int)RoundHelper.AwayFromZero((oItem.PendingQty - (pendingPacks * oItem.PackCount * oItem.PackSize)) / (oItem.PackSize), 0);
                }

                var UomInfo = new SelectResponse<UOMSchemaDetails>();
                // Unit-of-measure details are fetched only for alternate unit ids other than 0 and
                // 1. Otherwise Result is not filled, and the row falls back to empty names and a
                // zero AlternateSize.
                if ((oItem.AlternateUnitId != 0) && (oItem.AlternateUnitId != 1))
                {
                    UomInfo = await itemManager.GetUOMSchemaDetailByAltUnitIdAsync(request, oItem.AlternateUnitId);
                }               
                // Only lines with quantity still pending reach the output, although the lookups
                // above have already run for every line.
                if (PendingQty > decimal.Zero)
                {
                    // Pieces and Packs repeat the pending split, TaxAmount comes from TaxTotal,
                    // and TotalPieces comes from the availability result.
                    OrderItemSummary row = new OrderItemSummary
                    {                        
                        Sku = oItem.Sku,
                        ItemId = oItem.ItemId,
                        ItemName = oItem.ItemName,
                        DeliveredQty = oItem.DeliveredQty,                        
                        AvailableQty = availQty,
                        AvailablePieces = availPieces,
                        AvailablePacks = availPacks,
                        DcQty = oItem.DcQty,
                        DamagedQty = oItem.DamagedQty,
                        OrderedQty = oItem.OrderedQty,
                        MissingQty = oItem.MissingQty,
                        OrderItemId = oItem.OrderItemId,
                        InvoicedQuantity = oItem.InvoicedQuantity,
                        UnitPrice = oItem.UnitPrice,
                        TaxAmount = oItem.TaxTotal,
                        RowTotal = oItem.RowTotal,
                        UnitName = oItem.UnitName,
                        DiscountPercent = oItem.DiscountPercent,
                        DiscountValue = oItem.DiscountValue,
                        ExchangeDC = oItem.ExchangeDC,
                        RowDiscount = oItem.RowDiscount,
                        PackCount = oItem.PackCount,
                        PackSize = oItem.PackSize,
                        PendingQty = PendingQty,
                        OrderedPieces = oItem.OrderedPieces,
                        PendingPieces = pendingPieces,
                        PendingPacks = pendingPacks,
                        LobId = oItem.LobId,
                        IsFoc = oItem.IsFoc,                        
                        InventoryTypeId = oItem.InventoryTypeId,
                        OrderedPacks = oItem.OrderedPacks,
                        IsFlexibleQty = oItem.IsFlexibleQty,
                        Pieces = pendingPieces,
                        Packs = pendingPacks,
                        OrderId = oItem.OrderId,
                        ItemType = Itemtype,
                        Quantity = oItem.Quantity,
                        TotalPieces = ItemAvailQtyinfo.Result == null ? 0 : ItemAvailQtyinfo.Result.TotalPieces,
                        AlternateUnitId = oItem.AlternateUnitId,
                        AlternateUnitName = UomInfo.Result == null ? "" : UomInfo.Result.AlternateUnitName,
                        DefaultSize = oItem.DefaultSize,
                        AlternateSize = UomInfo.Result == null ? decimal.Zero : UomInfo.Result.AlternateSize,
                        DefaultUnitName = UomInfo.Result == null ? "" : UomInfo.Result.DefaultUnitName,
                        IsMultipleUOMs = iteminfo.Result?.IsMultipleUOMs ?? false,
                        ParentId = oItem.ParentId,
                        IsBoMItem = IsBomItem,
                        IsItemLock = oItem.IsItemLock
                    };
                 
                   models.Add(row);

                }                
            }
            var items = new SelectResponse<List<OrderItemSummary>>();
            items.Result = models;
                        
            return items;
        }

        /// <summary>
        /// Extends the filter the request already carries, rather than replacing it.
        /// </summary>
        [SelectMethod(ApiName = "getorderitems",UniqueName = "galmelio_transact_orders_getorderitems", Description = "get order items by orderid", ParamName1 = "orderid", AppName = "transact", MethodName = "getorderitems", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<List<OrderItem>>> _GetOrderItemsAsync(SelectRequest request, long OrderId)
        {
            var filter = request.Filter();

            filter &= Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);
            // Excludes rows whose IsDeleted holds the OrderLCStatus.Replaced value.
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), (int)OrderLCStatus.Replaced);
            request.Filter(filter);

            var infoList = await base.GetListAsync<OrderItem>(request);

            return infoList;
        }

        /// <summary>
        /// Same as _GetOrderItemsAsync but without the IsDeleted exclusion, so replaced rows are
        /// returned as well.
        /// </summary>
        public async Task<SelectResponse<List<OrderItem>>> _GetAllOrderItemsAsync(SelectRequest request, long OrderId)
        {
            var filter = request.Filter();

            filter &= Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);            
            request.Filter(filter);

            var infoList = await base.GetListAsync<OrderItem>(request);

            return infoList;
        }


        [SelectMethod(ApiName = "getorderitemsbyorderidautocomplete",UniqueName = "galmelio_transact_invoices_getorderitemsbyorderidautocomplete", Description = "get order items by orderid autocomplete",ParamName1 = "orderid", ParamName2 = "orderitemids", ParamName3 = "term", ParamName4 = "authtoken", AppName = "transact", MethodName = "getorderitemsbyorderidautocomplete", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> GetOrderItemsByOrderIdAutoComplete(SelectRequest srequest, long OrderId, string OrderItemIds, string term, string authtoken)
        {
            var filter = srequest.Filter();

            // The literal text "undefined" is treated the same as an empty term. When a term is
            // given, it is matched against either ItemName or Sku.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= Exp.Or(Exp.Like(OrderItem.Property.ItemName.ToString(), term), Exp.Like(OrderItem.Property.Sku.ToString(), term));

            if (!string.IsNullOrEmpty(OrderItemIds) && OrderItemIds != "null")
            {
                // Ids may be separated by "|" or ",", and empty entries are dropped. For example,
                // "12|15,,18" excludes the order items 12, 15 and 18. A non-numeric entry makes
                // long.Parse throw.
                var OrderItems = OrderItemIds.Replace("|", ",").Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

                if (OrderItems.Length > 0)
                {
                    var OrderItem_Ids = Array.ConvertAll(OrderItems, s => long.Parse(s));
                    filter &= !Exp.In(nameof(OrderItem.OrderItemId), OrderItem_Ids);
                }
            }

            filter &= Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);
            // Only child lines (non-zero ParentId) with VALID status are offered.
            filter &= !Exp.Eq(OrderItem.Property.ParentId.ToString(), 0);
            filter &= Exp.Eq(OrderItem.Property.LCStatus.ToString(), (int)OrderLCStatus.VALID);

            srequest.Filter(filter);
            // Paging is fixed at (0, 10), whatever paging the caller set.
            srequest.SetPaging(0, 10);

            var ordItemsInfo = await base.GetListAsync<OrderItem>(srequest);
            List<Option> options = new List<Option>();

            // Each option gets the item name, the text "name (SKU)", then the order item id and
            // the item id as strings. For example, the item "Bolt" with SKU "B-1" shows as "Bolt
            // (B-1)".
            if (ordItemsInfo.Result != null && ordItemsInfo.Result.Count() > 0)
                options = ordItemsInfo.Result
                    .Select(obj => new Option(obj.ItemName,
                     obj.ItemName + " (" + obj.SKU + ")", obj.OrderItemId.ToString(), obj.ItemId.ToString())).ToList();

            var response = new SelectResponse<List<Option>>();
            response.Result = options;
            return response;
        }

        [SelectMethod(ApiName = "getorderitem",UniqueName = "galmelio_transact_orders_getorderitem", Description = "get order item details by orderitemid", ParamName1 = "orderitemid", AppName = "transact", MethodName = "getorderitem", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<OrderItem>> GetOrderItemAsync(SelectRequest request, long OrderItemId)
        {
            // Builds a new filter instead of extending request.Filter(), so any filter already on
            // the request is replaced. Rows with IsDeleted equal to 3 are excluded.
            var filter = Exp.Eq(OrderItem.Property.OrderItemId.ToString(), OrderItemId);
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), 3);
            request.Filter(filter);

            var info = await base.GetSingleAsync<OrderItem>(request);
            return info;
        }

        public async Task<SelectResponse<List<OrderItem>>> GetOrderItemsAsync(SelectRequest request, long OrderId, string OrderItemIds)
        {
            // A null or empty id list returns an error response with code "1" and makes no query.
            if (string.IsNullOrEmpty(OrderItemIds))
                return SelectResponse<List<OrderItem>>.CreateErrorResponse("1", "Invalid Order Items.");

            // Splits on commas only and drops empty entries. A non-numeric entry makes long.Parse
            // throw.
            var OrderItems = OrderItemIds.Split(",").Where(x => !string.IsNullOrEmpty(x)).ToArray();
            var OrderItem_Ids = Array.ConvertAll(OrderItems, s => long.Parse(s));

            var filter = Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);

            if (OrderItemIds.Length > 0)
            {
                // The id-list condition is assigned rather than combined, so the query selects the
                // listed order item ids, excluding rows with IsDeleted equal to 3.
                filter = Exp.In(OrderItem.Property.OrderItemId.ToString(), OrderItem_Ids);
                filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), 3);
            }

            request.Filter(filter);
            var info = await base.GetListAsync<OrderItem>(request);
            return info;
        }

        public async Task<SelectResponse<OrderItem>> GetOrderItemByParentIdAndItemIdAsync(SelectRequest request, long ParentId, long ItemId)
        {
            // Finds the child line for one item under a given parent line, skipping rows with
            // IsDeleted equal to 3.
            var filter = Exp.Eq(OrderItem.Property.ParentId.ToString(), ParentId);
            filter &= Exp.Eq(OrderItem.Property.ItemId.ToString(), ItemId);
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), 3);
            request.Filter(filter);

            var info = await base.GetSingleAsync<OrderItem>(request);
            return info;
        }

        public async Task<SelectResponse<List<OrderItem>>> GetOrderItemsByParentIdAsync(SelectRequest request, long ParentId)
        {
            // Returns every child line of a parent line that does not have IsDeleted equal to 3.
            var filter = Exp.Eq(OrderItem.Property.ParentId.ToString(), ParentId);
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), 3);
            request.Filter(filter);

            var info = await base.GetListAsync<OrderItem>(request);
            return info;
        }

        public async Task<SelectResponse<OrderItem>> _GetOrderItemAsync(SelectRequest request, long OrderId, long ItemId, bool IsExchangeItem, decimal UnitPrice, decimal DiscountValue, decimal DiscountPercent)
        {
            bool isexchange = false;
            if (IsExchangeItem)
                isexchange = true;

            var filter = Exp.Eq(OrderItem.Property.OrderId.ToString(), OrderId);
            filter &= Exp.Eq(OrderItem.Property.ItemId.ToString(), ItemId);
            // Every condition is an exact equality, so a line is found only when its exchange
            // flag, unit price, discount percent and discount value all match the arguments
            // exactly, together with its order and item.
            filter &= Exp.Eq(OrderItem.Property.ExchangeDC.ToString(), isexchange);
            filter &= Exp.Eq(OrderItem.Property.UnitPrice.ToString(), UnitPrice);
            filter &= Exp.Eq(OrderItem.Property.DiscountPercent.ToString(), DiscountPercent);
            filter &= Exp.Eq(OrderItem.Property.DiscountValue.ToString(), DiscountValue);
            filter &= !Exp.Eq(OrderItem.Property.IsDeleted.ToString(), 3);
            request.Filter(filter);

            var info = await base.GetSingleAsync<OrderItem>(request);
            return info;
        }

    }
}
