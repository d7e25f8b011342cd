/*
 * Builds two purchase-planning views for the order manager: a filtered summary of an order's
 * unfinished items and a reorder suggestion for each item that the reorder query returns. The
 * summary method filters summary rows by order, then checks each order item against its
 * delivery-challan items to decide whether the pending-only view shows anything at all. The
 * reorder method first moves the estimate's purchase plan stage, then works out suggested packs
 * per row from availability, outstanding inward and outward orders and branch minimum and reorder
 * levels. It saves the resulting plan items either inline when one item is being edited or as a
 * background task for a full refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Estimates.Managers;

using Unibase.Platform.Reminders.Managers;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Apps.Managers;
using System.Web;

namespace Galmelio.Transact.Orders.Managers
{
    partial class OrderManager : Unibase.Platform.Managers.BaseManager_Ext, IOrderManager
    {
        #region ' Action Methods '

        #region GetOrderItemsSummary
		
		[SelectMethod(ApiName = "getorderitemsummary", AppName = "transact", 
			ParamName1 = "orderid", ParamName2 = "ispendingqty", 
			Description = "getorderitemsummary", 
			UniqueName = "galmelio_transact_orders_getorderitemsummary",
            MethodName = "getorderitemsummary", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<List<OrderItemSummary>>> GetOrderItemsSummaryAsync(SelectRequest srequest, long OrderId, bool IsPendingQty)
        {
            // The challan manager is resolved here because challan lookups happen once per order
            // item inside the loop below.
            IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();

            // Only summary rows for this order whose status is not Completed are loaded; the same
            // request object, now carrying this filter, is reused for the order item and challan
            // lookups that follow.
            Exp exp = Exp.Eq(OrderItemSummary.Property.OrderId.ToString(), OrderId);
            exp &= !Exp.Eq(OrderItemSummary.Property.OrderStatusId.ToString(), (int)OrderStatus.Completed);

            srequest.Filter(exp);
            SelectResponse<List<OrderItemSummary>> infoList = await base.GetListAsync<OrderItemSummary>(srequest).ConfigureAwait(false);

            SelectResponse<List<OrderItem>> orderiteminfo = await _GetOrderItemsAsync(srequest, OrderId);
            // Counts order items still not fully delivered: an item counts when it has no challan
            // items at all, or when its ordered quantity exceeds the challan total. For example,
            // an item of 10 with challan quantities 4 and 3 gives a total of 7, so it counts. An
            // item with no challans sums to 0 and counts through the first test.
            int count = 0;
            if (orderiteminfo.Result.Count > 0)
            {
                foreach (OrderItem item in orderiteminfo.Result)
                {
                    SelectResponse<List<DcItem>> dciteminfo = await _dcManager.GetDcItemsByOrderItemAsync(srequest, item.OrderItemId);

                    decimal TotDcQuantity = dciteminfo.Result.Sum(x => x.Quantity);

                    if (dciteminfo.Result.Count == 0 || item.Quantity > TotDcQuantity)
                    {
                        count = count + 1;
                    }
                }
            }

            List<OrderItemSummary> result = new();

            // Because count is one value for the whole order, the pending-only view returns either
            // every row with PendingQty above zero or no rows at all; it is not a per-row check.
            if (IsPendingQty)
                result = infoList.Result.Where(p => p.PendingQty > 0 && count > 0).ToList();
            else
                result = infoList.Result.Where(p => p.PendingQty > 0).ToList();

            // A fresh response is built, so only Result is carried over from the list query.
            SelectResponse<List<OrderItemSummary>> resp = new();
            resp.Result = result;
            return resp;
        }
		
        #endregion GetOrderItemsSummary

        

        #region ActionMethods
        #region PurchasePlanning
        #region GetReorderItems

        [ActionMethod(ApiName = "get reorder items", AppName = "transact",
             Description = "get reorder items",
             UniqueName = "galmelio_transact_orders_getreorderitems",
             MethodName = "getreorderitems", ModuleName = "orders", PackageName = "galmelio"
             )]
        public async Task<ActionResponse<List<OrderItem>>> GetReorderItemsAsync(ActionRequest arequest, Galmelio.Transact.Orders.Requests.Order obj)
        {
            // The plan stage change comes first, and any error from it stops the method before any
            // reorder data is read.
            ActionResponse stageRes = await this.ChangePurchasePlanStageAsync(arequest, 4,obj.EstimateId).ConfigureAwait(false);
            if(stageRes.Status == ResponseStatus.Error)
            {
                return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", stageRes.Message);
            }



            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();
            ITaxManager _taxManager = DependencyConfig.Resolve<ITaxManager>();
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            IPriceListManager _priceListManager = DependencyConfig.Resolve<IPriceListManager>();

            SelectRequest srequest = SelectRequest.FromRequest(arequest); 
            ActionResponse<List<OrderItem>> list = new();
            // A nonzero ItemId marks an edit of a single item's reorder quantity. It also limits
            // the reorder query to that item and makes the save below run inline instead of as a
            // background task.
            bool IsEditRoQ = false;
            if(obj.ItemId != 0)
            {
                IsEditRoQ = true;
            }
            DataTable dt = await this.GetReOrderItemsAsync(srequest, obj.LobId, obj.BranchId, DateTime.UtcNow,obj.ItemId).ConfigureAwait(false);

           List<OrderItem> OrderItems_Info = new();
            List<Requests.OrderItem> OrderItems_Req = new();

            // BranchId falls back to the caller's branchid setting. This fallback is applied after
            // the reorder query above, so it affects the portal lookup and the saved items but not
            // that query.
            if (obj.BranchId == 0) obj.BranchId = Convert.ToInt64(srequest.Identity.GetSetting<long>("branchid"));
            // When no price code is supplied, one is looked up for the contact and line of
            // business; if none is found, PriceCodeId stays 0.
            if (obj.PriceCodeId == 0)
            {
                SelectResponse<Galmelio.Transact.PriceLists.Infos.PriceCode> PriceCodeInfo = await _priceListManager.GetPriceCodeByContactAsync(srequest, obj.ContactId, obj.LobId).ConfigureAwait(false);
                if (PriceCodeInfo.Result != null) {
                    obj.PriceCodeId = PriceCodeInfo.Result.PriceCodeId;
                }
            }
            foreach (DataRow dr in dt.Rows)
            {


                decimal PackSize = decimal.Parse(dr["PackSize"].ToString());
                decimal PackCount = decimal.Parse(dr["PackCount"].ToString());
                // Zero pack sizes or counts are replaced by 1 so that every later division by
                // PackCount * PackSize has a nonzero divisor.
                if (PackSize == 0) PackSize = 1;
                if (PackCount == 0) PackCount = 1;
                decimal Total_InwardOrder = decimal.Parse(dr["InwardOrderQty"].ToString());
                decimal Total_OutwardOrder = decimal.Parse(dr["OutwardOrderQty"].ToString());
                decimal Total_InwardDelivered = decimal.Parse(dr["InwardDeliveredQty"].ToString());
                decimal Total_OutwardDelivered = decimal.Parse(dr["OutwardDeliveredQty"].ToString());

                decimal InwardOrder = Total_InwardOrder;
                decimal OutwardOrder = Total_OutwardOrder;
                decimal Total_OutwardQuantity = 0;
                decimal Total_InwardQuantity = 0;

                decimal Avail = 0;
                decimal AvailQty = 0;
                decimal AvailPacks = 0;
                decimal AvailPieces = 0;

                // Availability is fetched per row for the row's item with the resolved price code,
                // contact and warehouse; only the first entry of the result is read.
                SelectResponse<List<Item>> Availability = await _itemManager.GetVariantDetailsWithAvailabilityAsync(srequest, dr["ItemId"].ToString(), obj.PriceCodeId, obj.ContactId, OrderType.Ordering, obj.IsExcise,obj.WareHouseId).ConfigureAwait(false);
                List<Item> AvailInfo = Availability.Result;

                if (AvailInfo[0] != null)
                {
                    Avail = AvailInfo[0].AvailableQuantity;
                    AvailQty = AvailInfo[0].AvailableQuantity;
                    AvailPacks = AvailInfo[0].AvailablePacks;
                    AvailPieces = AvailInfo[0].AvailablePieces;
                }

                // In the two warehouse modes, quantities are converted to packs of PackCount *
                // PackSize units, and inward and outward orders become outstanding packs (ordered
                // minus delivered). In other modes, InwardOrder and OutwardOrder stay as the raw
                // ordered totals, Avail stays as the raw available quantity, and both
                // Total_*Quantity values stay 0.
                if (obj.InventoryApplyType == (int)InventoryApplyType.Warehouse || obj.InventoryApplyType == (int)InventoryApplyType.WarehouseSaleOut)
                {
                    decimal Total_InwardOrderPacks = RoundHelper.AwayFromZero(srequest, (Total_InwardOrder / (PackCount * PackSize)));
                    decimal Total_OutwardOrderPacks = RoundHelper.AwayFromZero(srequest, (Total_OutwardOrder / (PackCount * PackSize)));
                    decimal Total_InwardDeliveredPacks = RoundHelper.AwayFromZero(srequest, (Total_InwardDelivered / (PackCount * PackSize)));
                    decimal Total_OutwardDeliveredPacks = RoundHelper.AwayFromZero(srequest, (Total_OutwardDelivered / (PackCount * PackSize)));

                    // These unit quantities are outstanding amounts: ordered minus already
                    // delivered, before any pack conversion.
                    Total_InwardQuantity = InwardOrder - Total_InwardDelivered;
                    Total_OutwardQuantity = Total_OutwardOrder - Total_OutwardDelivered;

                    InwardOrder = Total_InwardOrderPacks - Total_InwardDeliveredPacks;
                    OutwardOrder = Total_OutwardOrderPacks - Total_OutwardDeliveredPacks;
                    Avail = RoundHelper.AwayFromZero(srequest, (Avail / (PackCount * PackSize)));
                }

                SelectResponse<Galmelio.Transact.Inventory.Infos.ItemPortal> ItemBranchInfo = await _itemManager.GetItemPortalByBranchIdsAsync(srequest, Convert.ToInt64(dr["ItemId"]), obj.BranchId.ToString()).ConfigureAwait(false);

                decimal MinQty=0;
                decimal ReOrderQty = 0;
                decimal AvgQty = 0;
                decimal MinPacks = 0;
                decimal ReOrderPacks = 0;
                decimal AvgPacks = 0;

                // With no branch portal record, minimum, reorder and average levels all stay 0. In
                // that case only the shortfall rule below can produce a suggestion.
                if (ItemBranchInfo.Result != null)
                {
                    MinQty = ItemBranchInfo.Result.MinQty;
                    ReOrderQty = ItemBranchInfo.Result.RoQ;
                    AvgQty = ItemBranchInfo.Result.Avg;
                    MinPacks = ItemBranchInfo.Result.MinQty;
                    ReOrderPacks = ItemBranchInfo.Result.RoQ;
                    AvgPacks = ItemBranchInfo.Result.Avg;
                    // Levels are converted to whole packs only in warehouse modes and only when
                    // not entered manually; manually entered values are kept exactly as stored.
                    if ((obj.InventoryApplyType == (int)InventoryApplyType.Warehouse || obj.InventoryApplyType == (int)InventoryApplyType.WarehouseSaleOut) && !ItemBranchInfo.Result.IsManualEntry)
                    {
                        // Example: MinQty 30 with PackCount 2 and PackSize 6 gives 30 / 12 = 2.5
                        // before it is rounded to whole packs.
                        MinPacks = RoundHelper.AwayFromZero(MinPacks / (PackCount * PackSize), 0);
                        ReOrderPacks = RoundHelper.AwayFromZero(ReOrderPacks / (PackCount * PackSize), 0);
                        AvgPacks = RoundHelper.AwayFromZero(AvgPacks / (PackCount * PackSize), 0);

                    }
                }
                // Projected stock is current availability plus what is still coming in, minus what
                // is still owed out.
                decimal Current_Avail = Avail + InwardOrder - OutwardOrder;
                decimal Current_Order = 0;

                // First rule: when projected stock is below the minimum, suggest one reorder lot.
                if (Current_Avail < MinPacks)

                    Current_Order = ReOrderPacks;

                // Second rule, which overrides the first: when stock plus inward cannot cover
                // outward orders, suggest the shortfall plus a reorder lot. Example: Avail 5,
                // InwardOrder 2, OutwardOrder 10, MinPacks 4, ReOrderPacks 6 gives projected stock
                // -3, so the first rule sets 6; since 6 <= 10 and 7 < 10, the order becomes 10 - 7
                // + 6 = 9.
                if (Current_Order <= OutwardOrder && (Avail + InwardOrder) < OutwardOrder)
                {
                    Current_Order = OutwardOrder - (Avail + InwardOrder) + ReOrderPacks;
                }


                // Third rule: with no minimum set and stock plus inward exactly matching outward
                // orders, a reorder lot is still suggested. Example: Avail 3, InwardOrder 2,
                // OutwardOrder 5, MinPacks 0, ReOrderPacks 4 gives 4.
                if (Current_Order == 0 && MinPacks == 0 && ReOrderPacks > 0 &&  OutwardOrder == (Avail + InwardOrder))
                {
                    Current_Order = ReOrderPacks;
                }

                decimal UnitPrice = 0;
                decimal PurchasePrice = 0;
                long ItemId = long.Parse(dr["ItemId"].ToString());

                SelectResponse<Galmelio.Transact.Inventory.Infos.Item> ItemInfo = await _itemManager.GetItemAsync(srequest, ItemId).ConfigureAwait(false);

                // The unit price is taken from availability only when something is suggested or
                // inward packs are outstanding; otherwise it stays 0.
                if (Current_Order > 0 || InwardOrder > 0)
                {
                    UnitPrice = AvailInfo[0].UnitPrice;
                }

                decimal LeadTime = 0;
                decimal SDLeadTime = 0;
                decimal ServiceLevel = 0;
                // Lead time and service level come from the item's alias for the contact, and stay
                // 0 when there is no contact or no alias.
                if (obj.ContactId != 0)
                {
                    SelectResponse<ItemAlias> ItemAliasInfo = await _itemManager.GetItemAliasAsync(srequest, ItemId, obj.ContactId);
                    if (ItemAliasInfo.Result != null)
                    {
                        LeadTime = ItemAliasInfo.Result.LeadTime;
                        SDLeadTime = ItemAliasInfo.Result.SDLeadTime;
                        ServiceLevel = ItemAliasInfo.Result.ServiceLevel;
                    }
                }

                decimal SuggestedPacks = Current_Order;
                decimal InwardOrderPacks = InwardOrder;
                int LoadTypeId = (int)ProdPlanStatus.Loaded;

                // Rows with a suggestion or outstanding inward packs are marked Loaded, and all
                // other rows are marked Pending.
                if (SuggestedPacks > 0 || InwardOrderPacks > 0)
                {
                    LoadTypeId = (int)ProdPlanStatus.Loaded;
                }
                else
                {
                    LoadTypeId = (int)ProdPlanStatus.Pending;
                }
                // This is the view item returned for display, with Packs set to the suggested
                // order.
                OrderItem Info_PrItem = new OrderItem()
                {
                    OrderItemId = 0,
                    ItemId = ItemId,
                    ItemName = dr["ItemName"].ToString(),
                    UnitName = dr["UnitName"].ToString(),
                    SKU = dr["SKU"].ToString(),
                    PackSize = decimal.Parse(dr["PackSize"].ToString()),
                    PackCount = decimal.Parse(dr["PackCount"].ToString()),
                    ProductId= long.Parse(dr["ProductId"].ToString()),
                    InwardOrderPacks = InwardOrder,
                    OutwardOrderPacks = OutwardOrder,
                    Packs = Current_Order,
                    AvailablePacks = AvailPacks,
                    AvailableQty = AvailQty,
                    AvailablePieces = AvailPieces,
                    MinPacks = MinPacks,
                    ReorderPacks = ReOrderPacks,
                    SuggestedPacks = Current_Order,
                    UnitPrice = UnitPrice,
                    PurchasePrice = PurchasePrice,
                    AvgPacks = AvgPacks,
                    LeadTime = LeadTime,
                    SDLeadTime = SDLeadTime,
                    ServiceLevel = ServiceLevel,
                    Total_OutwardQuantity = OutwardOrder != 0 ? Total_OutwardQuantity : 0,
                    Total_InwardQuantity = InwardOrder != 0 ? Total_InwardQuantity : 0,
                    IsManualEntry = ItemBranchInfo.Result != null ? ItemBranchInfo.Result.IsManualEntry : false,
                    MinQty = MinQty,
                    ReorderQty = ReOrderQty,
                    AvgQty = AvgQty,
                    LoadTypeId = LoadTypeId

                };
                OrderItems_Info.Add(Info_PrItem);



                // This is the request item that gets saved. It differs from the view item in
                // carrying Packs = Avail rather than the suggestion, and it also carries the
                // estimate, branch and edit flag.
                Requests.OrderItem Req_PrItem = new Requests.OrderItem()
                {
                    OrderItemId = 0,
                    ItemId = ItemId,
                    ItemName = dr["ItemName"].ToString(),
                    UnitName = dr["UnitName"].ToString(),
                    SKU = dr["SKU"].ToString(),
                    PackSize = decimal.Parse(dr["PackSize"].ToString()),
                    PackCount = decimal.Parse(dr["PackCount"].ToString()),
                    ProductId= long.Parse(dr["ProductId"].ToString()),
                    InwardOrderPacks = InwardOrder,
                    OutwardOrderPacks = OutwardOrder,
                    Packs = Avail,
                    AvailablePacks = AvailPacks,
                    AvailableQty = AvailQty,
                    AvailablePieces = AvailPieces,
                    MinPacks = MinPacks,
                    ReorderPacks = ReOrderPacks,
                    SuggestedPacks = Current_Order,
                    UnitPrice = UnitPrice,
                    PurchasePrice = PurchasePrice,
                    AvgPacks = AvgPacks,
                    LeadTime = LeadTime,
                    SDLeadTime = SDLeadTime,
                    ServiceLevel = ServiceLevel,
                    Total_OutwardQuantity = OutwardOrder != 0 ? Total_OutwardQuantity : 0,
                    Total_InwardQuantity = InwardOrder != 0 ? Total_InwardQuantity : 0,
                    IsManualEntry = ItemBranchInfo.Result != null ? ItemBranchInfo.Result.IsManualEntry : false,
                    MinQty = MinQty,
                    ReorderQty = ReOrderQty,
                    AvgQty = AvgQty,
                    EstimateId=obj.EstimateId,
                    LoadTypeId = LoadTypeId,
                    BranchId = obj.BranchId,
                    IsEditROQ= IsEditRoQ
                };
                OrderItems_Req.Add(Req_PrItem);
            }


            if (OrderItems_Info != null)
            {
                list = new()
                {
                    Result = OrderItems_Info
                };

                // The installed purchase-planning app is looked up by unique name so that the
                // background task can be tied to it; InstalledAppId stays 0 if the app is not
                // installed.
                IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

                long InstalledAppId = 0;
                string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
                SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

                if (InstalledAppInfo.Result != null)
                {
                    InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
                }
                // The estimate number is used only in the background task's title and stays empty
                // if the estimate is not found.
                string EstimateNo = "";
                IEstimateManager _estimateManager = DependencyConfig.Resolve<IEstimateManager>();
                SelectResponse<Galmelio.Transact.Estimates.Infos.Estimate> EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, obj.EstimateId);
                if (EstimateInfo.Result != null)
                {
                    EstimateNo = EstimateInfo.Result.EstimateNo;
                }

                // A single-item edit saves inline, so a save error can be returned to the caller
                // straight away.
                if (IsEditRoQ == true)
                {
                    ActionResponse res = await SavePurchasePlanItemsAsync(arequest, OrderItems_Req).ConfigureAwait(false);
                    if(res.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", res.Message);
                    }
                }
                else
                {

                    // For a full refresh the save runs as a background task and the call is not
                    // awaited. Any failure in it is therefore not reported in this response.
                    IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
                    _reminderManager.RunUnibaseTaskAsync(arequest, $"'{EstimateNo}' - Refresh Purchase Plan ", () => SavePurchasePlanItemsAsync(arequest, OrderItems_Req), true, InstalledAppId, obj.EstimateId);
                }
                // Both save paths return the same success message with a null result, so the built
                // item list is not sent back to the caller.
                return ActionResponse<List<OrderItem>>.CreateSuccessResponse("You will receive a notification once Purchase Plan is Refreshed.", null);
            }
            else
            {
                return null;
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
