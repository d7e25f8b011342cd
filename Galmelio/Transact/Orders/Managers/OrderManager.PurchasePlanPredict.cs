/*
 * Builds a predicted purchase plan for an estimate and stores it as plan items. It first sets the
 * plan's stage to 4, then fills in any missing branch list, branch and price code on the incoming
 * order. Next it loads availability, per-branch min/reorder/average levels and default prices in
 * bulk for every item returned by GetPurchasePlanDataAsync. For each item it computes outstanding
 * inward and outward packs and a suggested order, and builds two parallel records. The request
 * records are saved through SavePurchasePlanItemsAsync; if no items were found, the stage is set
 * to 3 instead and an empty response is returned.
 */
using Galmelio.Transact.Orders.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Infos;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Mutates obj: BranchIds, BranchId and PriceCodeId are filled in when empty or zero, and
        /// later steps read those filled values. On success the response carries a message and a
        /// null Result, so callers get no item list back from this method.
        /// </summary>
        public async Task<ActionResponse<List<Infos.OrderItem>>> PurchasePlanPredictAsync(ActionRequest arequest, Requests.Order obj)
        {
            // The stage change runs before any data is loaded, so a failure here returns error
            // code "1" with the stage call's message and nothing is computed or saved.
            ActionResponse stageRes = await ChangePurchasePlanStageAsync(arequest, 4, obj.EstimateId);
            if (stageRes.Status == ResponseStatus.Error)
                return ActionResponse<List<Infos.OrderItem>>.CreateErrorResponse("1", stageRes.Message);

            // Managers are resolved from the dependency container on every call rather than
            // injected, so each call gets whatever registrations are current.
            var _itemManager = Unibase.Dependency.DependencyConfig.Resolve<Transact.Inventory.Managers.IItemManager>();
            var _offerManager = Unibase.Dependency.DependencyConfig.Resolve<Transact.Offers.Managers.IOfferManager>();
            var _taxManager = Unibase.Dependency.DependencyConfig.Resolve<Transact.Taxes.Managers.ITaxManager>();
            var _companyManager = Unibase.Dependency.DependencyConfig.Resolve<CRM.Companies.Managers.ICompanyManager>();
            var _priceListManager = Unibase.Dependency.DependencyConfig.Resolve<Transact.PriceLists.Managers.IPriceListManager>();

            SelectRequest srequest = SelectRequest.FromRequest(arequest);

            ActionResponse<List<Infos.OrderItem>> list = new ActionResponse<List<Infos.OrderItem>>();
            // A nonzero ItemId marks an edit of one item's reorder quantity; the flag is copied
            // into every request item and decides whether a save failure is reported.
            bool IsEditRoQ = false;
            if (obj.ItemId != 0)
            {
                IsEditRoQ = true;
            }
            // "0" or empty means all branches: ids are joined with a trailing comma and trimmed,
            // e.g. branches 3 and 7 give "3,7," then "3,7". If the branch lookup has no result,
            // BranchIds keeps its original value.
            if (obj.BranchIds == "0" || string.IsNullOrEmpty(obj.BranchIds))
            {
                var branchesInfo = await _companyManager.GetBranchesAsync(srequest);
                if (branchesInfo.Result != null)
                {
                    obj.BranchIds = "";
                    branchesInfo.Result.ForEach(x => { obj.BranchIds += x.BranchId.ToString() + ","; });
                    obj.BranchIds = obj.BranchIds.Trim(',');
                }
            }
            // The plan data is taken as of the current UTC time and narrowed by line of business,
            // branches, the optional single item and order type.
            var purchasePlanData = await GetPurchasePlanDataAsync(srequest, obj.LobId, obj.BranchIds, DateTime.UtcNow, obj.ItemId, obj.OrderTypeId);
            List<Infos.OrderItem> OrderItems_Info = new List<Infos.OrderItem>();
            List<Requests.OrderItem> OrderItems_Req = new List<Requests.OrderItem>();

            // BranchId falls back to the identity's "branchid" setting; it selects the per-branch
            // min/reorder levels, while BranchIds selects the branches whose stock is counted.
            if (obj.BranchId == 0) obj.BranchId = Convert.ToInt64(srequest.Identity.GetSetting<long>("branchid"));
            string ItemIds = "";
            if (purchasePlanData.Result != null)
            {
                if (purchasePlanData.Result != null)
                {
                    // Item ids are joined into one comma list so the three bulk lookups below need
                    // one call each; with no plan data the list stays empty.
                    purchasePlanData.Result.ForEach(x => { ItemIds += x.ItemId.ToString() + ","; });
                    ItemIds = ItemIds.Trim(',');
                }
            }
            // Without an explicit price code, the code assigned to the contact for this line of
            // business is used; if none is found PriceCodeId stays 0.
            if (obj.PriceCodeId == 0)
            {
                var PriceCodeInfo = await _priceListManager.GetPriceCodeByContactAsync(srequest, obj.ContactId, obj.LobId);
                if (PriceCodeInfo.Result != null)
                {
                    obj.PriceCodeId = PriceCodeInfo.Result.PriceCodeId;
                }
            }

            // Availability, branch levels and default sales prices are each fetched once for all
            // items and then searched per item by ItemId inside the loop.
            var ItemsAvailability = await _itemManager.GetItemsAvailabilityAsync(srequest, ItemIds, obj.BranchIds,false);
            var ItemBranchesInfo = await _itemManager.GetItemsPortalsByBranchIdsAsync(srequest, ItemIds, obj.BranchId.ToString());
            var PriceValuesInfo = await _priceListManager.GetDefaultPriceDetailsAsync(srequest, ItemIds, 0, obj.PriceCodeId, LOBEnum.Sales);

            if (purchasePlanData.Result != null)
            {
                foreach (var dr in purchasePlanData.Result)
                {
                    // A zero pack size or pack count becomes 1, so the divisions by PackCount *
                    // PackSize below never divide by zero and one unit then counts as one pack.
                    decimal PackSize = decimal.Parse(dr.PackSize.ToString());
                    decimal PackCount = decimal.Parse(dr.PackCount.ToString());
                    if (PackSize == 0) PackSize = 1;
                    if (PackCount == 0) PackCount = 1;

                    decimal Total_InwardOrder = decimal.Parse(dr.InwardOrderQty.ToString());
                    decimal Total_OutwardOrder = decimal.Parse(dr.OutwardOrderQty.ToString());
                    decimal Total_InwardDelivered = decimal.Parse(dr.InwardDeliveredQty.ToString());
                    decimal Total_OutwardDelivered = decimal.Parse(dr.OutwardDeliveredQty.ToString());

                    decimal InwardOrder = Total_InwardOrder;
                    decimal OutwardOrder = Total_OutwardOrder;

                    decimal Avail = new decimal();
                    decimal AvailQty = new decimal();
                    decimal AvailPacks = new decimal();
                    decimal AvailPieces = new decimal();

                    var AvailInfo = ItemsAvailability.Result.Find(x => x.ItemId == dr.ItemId);
                    if (AvailInfo != null)
                    {
                        Avail = AvailInfo.Quantity;
                        AvailQty = AvailInfo.Quantity;
                        AvailPacks = AvailInfo.Packs;
                        AvailPieces = AvailInfo.Pieces;

                    }

                    // By default the order and delivery totals are only rounded and stay in base
                    // units.
                    decimal Total_InwardOrderPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest,Total_InwardOrder);
                    decimal Total_OutwardOrderPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Total_OutwardOrder);
                    decimal Total_InwardDeliveredPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Total_InwardDelivered);
                    decimal Total_OutwardDeliveredPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Total_OutwardDelivered);

                    // Inventory apply types 1 and 5 convert quantities to packs. Example: PackSize
                    // 6 and PackCount 2 give 12 units per pack, so an ordered total of 30 becomes
                    // 30 / 12 = 2.5 before rounding. Only Avail is converted; AvailQty, AvailPacks
                    // and AvailPieces keep the raw availability values.
                    if (obj.InventoryApplyType == 1 || obj.InventoryApplyType == 5)
                    {
                        Total_InwardOrderPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Total_InwardOrder / (PackCount * PackSize));
                        Total_OutwardOrderPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Total_OutwardOrder / (PackCount * PackSize));
                        Total_InwardDeliveredPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Total_InwardDelivered / (PackCount * PackSize));
                        Total_OutwardDeliveredPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Total_OutwardDelivered / (PackCount * PackSize));
                        Avail = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(srequest, Avail / (PackCount * PackSize));
                    }

                    // InwardOrder still equals Total_InwardOrder here, so both totals are
                    // outstanding base quantities (ordered minus delivered), taken before
                    // InwardOrder is overwritten below.
                    decimal Total_InwardQuantity = InwardOrder - Total_InwardDelivered;
                    decimal Total_OutwardQuantity = Total_OutwardOrder - Total_OutwardDelivered;

                    // From here InwardOrder and OutwardOrder hold outstanding packs (or rounded
                    // units when no pack conversion applies).
                    InwardOrder = Total_InwardOrderPacks - Total_InwardDeliveredPacks;
                    OutwardOrder = Total_OutwardOrderPacks - Total_OutwardDeliveredPacks;

                    // Without branch settings for the item, min, reorder and average all stay
                    // zero, so only the outward-shortfall rule can produce an order.
                    var ItemBranchInfo = ItemBranchesInfo.Result.Find(x => x.ItemId == dr.ItemId);

                    decimal MinQty = new decimal();
                    decimal ReOrderQty = new decimal();
                    decimal AvgQty = new decimal();

                    decimal MinPacks = new decimal();
                    decimal ReOrderPacks = new decimal();
                    decimal AvgPacks = new decimal();

                    if (ItemBranchInfo != null)
                    {
                        MinQty = ItemBranchInfo.MinQty;
                        ReOrderQty = ItemBranchInfo.RoQ;
                        AvgQty = ItemBranchInfo.Avg;

                        MinPacks = ItemBranchInfo.MinQty;
                        ReOrderPacks = ItemBranchInfo.RoQ;
                        AvgPacks = ItemBranchInfo.Avg;

                        // Manually entered branch levels are used as they stand; computed ones are
                        // divided into packs and rounded to zero decimals for apply types 1 and 5.
                        if ((obj.InventoryApplyType == 1 || obj.InventoryApplyType == 5) && !ItemBranchInfo.IsManualEntry)
                        {
                            MinPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(MinPacks / (PackCount * PackSize), 0);
                            ReOrderPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(ReOrderPacks / (PackCount * PackSize), 0);
                            AvgPacks = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(AvgPacks / (PackCount * PackSize), 0);
                        }
                    }

                    // Projected stock is on hand plus incoming minus outgoing.
                    decimal Current_Avail = Avail + InwardOrder - OutwardOrder;
                    decimal Current_Order = new decimal();

                    // Falling below the minimum orders one reorder quantity. When on hand plus
                    // incoming cannot cover outgoing, the shortfall is added to a reorder
                    // quantity. Example: Avail 4, InwardOrder 2, OutwardOrder 10, MinPacks 5,
                    // ReOrderPacks 6 gives projected -4 < 5, so the order is 6. Then 6 <= 10 and 6
                    // < 10, so the order becomes (10 - 6) + 6 = 10.
                    if (Current_Avail < MinPacks) Current_Order = ReOrderPacks;
                    if (Current_Order <= OutwardOrder && (Avail + InwardOrder) < OutwardOrder)
                    {
                        Current_Order = (OutwardOrder - (Avail + InwardOrder)) + ReOrderPacks;
                    }

                    // Covers items with no minimum whose stock exactly meets outgoing demand.
                    // Example: Avail 3, InwardOrder 2, OutwardOrder 5, MinPacks 0, ReOrderPacks 4:
                    // projected 0 is not below 0 and 5 < 5 is false, so the order would stay 0;
                    // this rule sets it to 4.
                    if (Current_Order == 0 && MinPacks == 0 && ReOrderPacks > 0 && OutwardOrder == (Avail + InwardOrder))
                    {
                        Current_Order = ReOrderPacks;
                    }
                    // PurchasePrice is never assigned and stays zero; UnitPrice comes from the
                    // default sales price details when the item has an entry.
                    decimal UnitPrice = new decimal();
                    decimal PurchasePrice = new decimal();
                    long ItemId = dr.ItemId;


                    var ItemInfo = await _itemManager.GetItemAsync(srequest, ItemId);

                    decimal LeadTime = new decimal();
                    decimal SDLeadTime = new decimal();
                    decimal ServiceLevel = new decimal();

                    var PriceValueInfo = PriceValuesInfo.Result.Find(x => x.ItemId == ItemId);
                    if (PriceValueInfo != null)
                    {
                        UnitPrice = PriceValueInfo.UnitPrice;
                    }
                    // Lead time, its standard deviation and service level come from the item's
                    // alias for the contact, one lookup per item, and stay zero without a contact
                    // or alias.
                    if (obj.ContactId != 0)
                    {
                        var ItemAliasInfo = await _itemManager.GetItemAliasAsync(srequest, ItemId, obj.ContactId);
                        if (ItemAliasInfo.Result != null)
                        {
                            LeadTime = ItemAliasInfo.Result.LeadTime;
                            SDLeadTime = ItemAliasInfo.Result.SDLeadTime;
                            ServiceLevel = ItemAliasInfo.Result.ServiceLevel;
                        }

                    }
                    decimal SuggestedPacks = Current_Order;
                    decimal InwardOrderPacks = InwardOrder;

                    // Items with a suggested order or incoming packs get load type 1; all others
                    // get 2.
                    int LoadTypeId = 1;

                    if (SuggestedPacks > 0 || InwardOrderPacks > 0)
                    {
                        LoadTypeId = 1;
                    }
                    else
                    {
                        LoadTypeId = 2;
                    }

                    // The display record uses the suggested order as Packs. Outstanding base
                    // quantities are zeroed when the matching outstanding pack count is zero.
                    Infos.OrderItem Info_PrItem = new Infos.OrderItem()
                    {
                        OrderItemId = 0,
                        ItemId = ItemId,
                        ItemName = dr.ItemName,
                        UnitName = dr.UnitName,
                        SKU = dr.SKU,
                        PackSize = dr.PackSize,
                        PackCount = dr.PackCount,
                        ProductId = dr.ProductId,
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
                        IsManualEntry = ItemBranchInfo != null ? ItemBranchInfo.IsManualEntry : false,
                        MinQty = MinQty,
                        ReorderQty = ReOrderQty,
                        AvgQty = AvgQty,
                        LoadTypeId = LoadTypeId,
                    };

                    // The request record differs from the display record. Packs holds Avail
                    // (converted to packs for apply types 1 and 5), and it also carries the
                    // estimate, branch ids and edit flag needed for saving.
                    Requests.OrderItem Req_PrItem = new Requests.OrderItem()
                    {
                        OrderItemId = 0,
                        ItemId = ItemId,
                        ItemName = dr.ItemName,
                        UnitName = dr.UnitName,
                        SKU = dr.SKU,
                        PackSize = dr.PackSize,
                        PackCount = dr.PackCount,
                        ProductId = dr.ProductId,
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
                        IsManualEntry = ItemBranchInfo != null ? ItemBranchInfo.IsManualEntry : false,
                        MinQty = MinQty,
                        ReorderQty = ReOrderQty,
                        AvgQty = AvgQty,
                        EstimateId = obj.EstimateId,
                        LoadTypeId = LoadTypeId,
                        BranchId = obj.BranchId,
                        BranchIds = obj.BranchIds,
                        IsEditROQ = IsEditRoQ
                    };

                    OrderItems_Info.Add(Info_PrItem);
                    OrderItems_Req.Add(Req_PrItem);

                }

            }

            // Only a non-empty item list reaches the save; otherwise control falls through to the
            // stage-3 path at the end.
            if (OrderItems_Info != null && OrderItems_Info.Count > 0)
            {
                list = new ActionResponse<List<Infos.OrderItem>>
                {
                    Result = OrderItems_Info

                };
                var _appManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
                long InstalledAppId = 0;
                string appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
                var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
                if (InstalledAppInfo.Result != null)
                {
                    InstalledAppId = InstalledAppInfo.Result.InstalledAppId;

                }

                string EstimateNo = "";
                var _estimateManager = Unibase.Dependency.DependencyConfig.Resolve<Estimates.Managers.IEstimateManager>();
                var EstimateInfo = await _estimateManager.GetEstimateAsync(srequest, obj.EstimateId);
                if (EstimateInfo.Result != null)
                {
                    EstimateNo = EstimateInfo.Result.EstimateNo;
                }
                // In edit mode a failed save returns error code "1"; otherwise the save result is
                // not checked and success is returned regardless.
                if (IsEditRoQ)
                {
                    var res = await SavePurchasePlanItemsAsync(arequest, OrderItems_Req);
                    if(res.Status == ResponseStatus.Error)
                        return ActionResponse<List<Infos.OrderItem>>.CreateErrorResponse("1", res.Message);
                }
                else
                {
                    var res2 = await SavePurchasePlanItemsAsync(arequest, OrderItems_Req);
                }
                // The success response carries only the notification message and a null Result,
                // not the computed items.
                return ActionResponse<List<Infos.OrderItem>>.CreateSuccessResponse("You will receive a notification once Purchase Plan is Refreshed.",null);
                
            }
            

            // No items were predicted, so the plan moves to stage 3; a stage error returns code
            // "1", otherwise an empty response with a null Result is returned.
            list = new ActionResponse<List<Infos.OrderItem>>();
            ActionResponse stage_Res = await ChangePurchasePlanStageAsync(arequest, 3, obj.EstimateId);
            if (stage_Res.Status == ResponseStatus.Error)
                return ActionResponse<List<Infos.OrderItem>>.CreateErrorResponse("1", stage_Res.Message);

            return list;
        }
    }
}
