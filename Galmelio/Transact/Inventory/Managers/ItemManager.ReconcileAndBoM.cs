/*
 * Reports an item's stock at a branch, resets an item reconciliation to a first stage, reads
 * bill-of-materials (BoM) rows, and rolls child list prices up into parent items. Availability
 * runs raw SQL that subtracts quantities summed from dctypeid 2 challans shipped from the branch
 * from those summed from dctypeid 1 challans shipped to it. The result is then split into packs
 * and pieces using the item's PackCount and PackSize. The BoM lookups AND their conditions onto
 * the caller's filter. RefreshListPriceAsync finds every parent using a child item and calls
 * UpdateBoMListPriceAsync for each parent, which writes the summed price into the parent's price
 * value row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using System.Threading.Tasks;
using System.Data.Common;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        #region Items
        #region Item Availability
        [Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "Get Item Availability", AppName = "transact", Description = "Get Item AvailableQty by ItemId and branchid", UniqueName = "unibase_transact_items_GetItemAvailability_Rec", MethodName = "getitemavailability_rec", ModuleName = "items", PackageName = "galmelio", ParamName1 = "ItemId", ParamName2 = "BranchId")]
        public async Task<SelectResponse<ItemAvailability>> GetItemAvailability_RecAsync(SelectRequest request, long ItemId, long BranchId)
        {
            // Both subqueries are left joined so an item with no challans still yields one row,
            // with coalesce turning the missing sums into 0. Only challans dated before @dcdate
            // count, and those whose refstatusid is 1 or 5 are excluded.
            var sql = @"  select galmeliotransact_items.itemId,galmeliotransact_items.itemname,(coalesce(inward.inward, 0) - coalesce(
                      outward.outward, 0)) as availableqty ,(coalesce(inward.inwardDamagedQty, 0) - coalesce(
                      outward.outwardDamagedQty, 0)) as AvailableDamagedQty, galmeliotransact_items.PackSize,galmeliotransact_items.PackCount from 
                      galmeliotransact_items left join (select  it.itemid,  sum(dci.in_DeliveredQty) as inward,
                      sum(dci.in_DamagedQty) as inwardDamagedQty  from galmeliotransact_items it join galmeliotransact_dcitems
                      dci on dci.itemid = it.itemid join galmeliotransact_dcs inwarddcs on inwarddcs.dcid = dci.dcid join
                      unibase_stages stg on stg.stageid = inwarddcs.stageid join unibase_stagestatus
                      stgs on stgs.stagestatusid = stg.stagestatusid where inwarddcs.dctypeid in (1)
                       and refstatusid not in (1, 5) and 
                      inwarddcs.dcDate < @dcdate and inwarddcs.ShipToAddressId = @BranchId group by it.itemid
                      ) inward on inward.itemid = galmeliotransact_items.ItemId left join 
                      (select galmeliotransact_items.itemid, sum(dci.out_deliveredqty) as outward, sum(dci.out_damagedqty) as outwardDamagedQty 
                       from galmeliotransact_items  join galmeliotransact_dcitems
                       dci on dci.itemid = galmeliotransact_items.itemid join galmeliotransact_dcs
                       inwarddcs on inwarddcs.dcid = dci.dcid join unibase_stages stg on stg.stageid = 
                       inwarddcs.stageid join unibase_stagestatus stgs on stgs.stagestatusid =
                       stg.stagestatusid where inwarddcs.dctypeid in (2) and refstatusid not in (1, 5) and inwarddcs.dcDate < @dcdate and 
                       inwarddcs.ShipFromAddressId = @BranchId group by galmeliotransact_items.itemid) outward
                       on outward.itemid = galmeliotransact_items.ItemId   where galmeliotransact_items.itemid = @ItemId";

            var info = new ItemAvailability();

            var parameters = new List<Unibase.Data.Parameter>();
            parameters.Add(new Unibase.Data.Parameter("@ItemId", ItemId));
            parameters.Add(new Unibase.Data.Parameter("@BranchId", BranchId));
            // The cutoff is the current UTC time plus one day, so challans dated today (UTC) are
            // still counted by the strict "<" comparison.
            parameters.Add(new Unibase.Data.Parameter("@dcdate", DateTime.UtcNow.AddDays(1)));
            var sqlquery = new Unibase.Data.Sql.Select().FromQuery(sql).Columns("availableqty", "itemid", "availabledamagedqty");
            System.Data.DataTable dt = await GetDataTableAsync(request, sqlquery, parameters);

            // The item is loaded for its pack sizes, but iteminfo.Result is only read when the
            // query returned a row.
            var iteminfo = await GetItemAsync(request, ItemId);
            int Packs = 0;
            int DmgPacks = 0;

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // Packs is the quantity divided by the units per pack (PackCount × PackSize),
                    // passed through RoundHelper.AwayFromZero and cast to int. Pieces divides the
                    // remainder by PackSize. For example, PackCount 10, PackSize 2 and quantity 45
                    // give 20 units per pack and a quotient of 2.25. If that becomes 2 packs, the
                    // remainder 5 divided by 2 gives 2.5 pieces before rounding. A PackCount or
                    // PackSize of zero makes the decimal division throw.
                    Packs = (int)Unibase.Platform.Helpers.RoundHelper.AwayFromZero(request, Convert.ToDecimal(dt.Rows[0]["availableqty"]) / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                    decimal Pieces = (decimal)Unibase.Platform.Helpers.RoundHelper.AwayFromZero(request, (Convert.ToDecimal(dt.Rows[0]["availableqty"]) - Packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / (iteminfo.Result.PackSize));
                    // The damaged quantity is split into packs and pieces the same way as the good
                    // quantity.
                    DmgPacks = (int)Unibase.Platform.Helpers.RoundHelper.AwayFromZero(request, Convert.ToDecimal(dt.Rows[0]["availabledamagedqty"]) / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                    decimal DmgPieces = (decimal)Unibase.Platform.Helpers.RoundHelper.AwayFromZero(request, (Convert.ToDecimal(dt.Rows[0]["availabledamagedqty"]) - DmgPacks * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / (iteminfo.Result.PackSize));
                    // Quantity and AvailDamagedQty keep the raw unit totals alongside the
                    // pack/piece breakdown. When no row comes back, the empty ItemAvailability
                    // created earlier is returned instead.
                    info = new ItemAvailability { Packs = Packs, Pieces = Pieces, DmgPacks = DmgPacks, DmgPieces = DmgPieces, Quantity = Convert.ToDecimal(dt.Rows[0]["availableqty"]), AvailDamagedQty = Convert.ToDecimal(dt.Rows[0]["availabledamagedqty"]) };
                }
            }
            var data = new SelectResponse<ItemAvailability> { Result = info };
            return data;
        }
        #endregion

        #region Item Group Summary  

        /// <summary>
        /// Adds the reconciliation id to whatever filter the request already carries and writes the
        /// combined filter back into the same request, so the caller's request is changed.
        /// </summary>
        public async Task<SelectResponse<ItemReconcilation>> GetItemReconcilationAsync(SelectRequest request, long ReconcileId)
        {

            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemReconcilation.Property.ItemRecId.ToString(), ReconcileId);
            request.Filter(exp);

            return await GetSingleAsync<ItemReconcilation>(request);
        }
        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "updateitemreconcilestage", AppName = "transact", Description = "updateitemreconcilestage", UniqueName = "galmelio_transact_itemrecon_updateitemreconcilestage", MethodName = "updateitemreconcilestage", ModuleName = "itemrecon", PackageName = "galmelio", ParamName1 = "reconcileid")]
        public async Task<ActionResponse> UpdateItemReconcileStage(ActionRequest arequest, long ReconcileId)
        {
            // Looks up the installed reconciliation app by its unique name, then the
            // reconciliation record, and moves that record from its current stage to the app's
            // first stage. A missing app or missing record returns a 417 error.
            var srequest = SelectRequest.FromRequest(arequest);
            var _stagemanager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
            var appUniqueName = "Galmelio_Extension_Transact_ItemReconciliation_App_ItemReconciliation";
            var _appManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            var AppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

            if (AppInfo.Result != null)
            {
                var ReconcileInfo = await GetItemReconcilationAsync(srequest, ReconcileId);

                if (ReconcileInfo.Result != null)
                {
                    // stageInfo.Result is used without a null check, so the app must have a first
                    // stage for the argument 3.
                    var stageInfo = await _stagemanager.GetFirstStageAsync(srequest, AppInfo.Result.InstalledAppId, 3);
                    // The VersionGuid and the current StageId identify which version of the record
                    // and which stage the change starts from.
                    var stageChangeReq = new Unibase.Platform.Apps.Requests.ChangeStage
                    {
                        VersionGuid = ReconcileInfo.Result.VersionGuid,
                        StageId = stageInfo.Result.StageId,
                        InstalledAppId = AppInfo.Result.InstalledAppId,
                        OldStageId = ReconcileInfo.Result.StageId
                    };

                    // StopLoop is set on the caller's own ActionRequest, creating
                    // AutomationSettings if needed, so the flag is still set after this method
                    // returns.
                    if (arequest.AutomationSettings == null)
                    {
                        arequest.AutomationSettings = new Unibase.Platform.Data.AutomationSettings();
                    }
                    arequest.AutomationSettings.StopLoop = true;
                    var changedStageInfo = await _stagemanager.ChangeStageAsync(arequest, stageChangeReq);

                    // Only an Error status is treated as failure. Any other status falls through
                    // to the success response.
                    if (changedStageInfo.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", changedStageInfo.Message);
                    }
                }
                else
                {

                    return ActionResponse.CreateErrorResponse("417", "Item Reconciliation Info not Found");
                }
            }
            else
            {

                return ActionResponse.CreateErrorResponse("417", "Item Reconciliation App not Found");
            }

            return ActionResponse.CreateSuccessResponse("Item Reconciliation Updated Successfully");
        }
        #endregion
        #region ItemBoM
        /// <summary>
        /// Returns every BoM row under the parent that is not marked deleted, ANDed onto the
        /// request's existing filter.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "GetItemBoMByParentItemId", AppName = "transact", Description = "Get ItemBOMs", UniqueName = "unibase_transact_items_GetItemBOMs", MethodName = "GetItemBOMs", ModuleName = "items", PackageName = "galmelio", ParamName1 = "parentitemid")]
        public async Task<SelectResponse<List<ItemBoM>>> GetItemBoMByParentItemIdAsync(SelectRequest request, long ParentItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemBoM.Property.ParentItemId.ToString(), ParentItemId);
            exp &= Exp.Eq(ItemBoM.Property.IsDeleted.ToString(), 0);
            request.Filter(exp);
            return await GetListAsync<ItemBoM>(request);
        }

        public async Task<SelectResponse<List<ItemBoM>>> GetItemsBoMByParentItemIdsAsync(SelectRequest request, string ParentItemIds)
        {
            Exp exp = request.Filter();

            // The id list is split on commas and empty entries are dropped, so "4,,7," becomes [4,
            // 7]. A non-numeric entry makes long.Parse throw.
            string[] ParentItemIds_Array = ParentItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            // When no ids remain, neither the id condition nor the IsDeleted condition is added.
            // The query then returns whatever the caller's own filter matches.
            if (ParentItemIds_Array.Length > 0)
            {
                long[] ParentItem_Ids = Array.ConvertAll(ParentItemIds_Array, s => long.Parse(s));
                exp &= Exp.In(ItemBoM.Property.ParentItemId.ToString(), ParentItem_Ids);
                exp &= Exp.Eq(ItemBoM.Property.IsDeleted.ToString(), 0);
            }
            request.Filter(exp);
            return await GetListAsync<ItemBoM>(request);
        }

        /// <summary>
        /// Works like the BoM-by-parents lookup but reads ItemBoMDefinition rows matched on ItemId,
        /// and adds no IsDeleted condition.
        /// </summary>
        public async Task<SelectResponse<List<ItemBoMDefinition>>> GetItemsDefinitinBoMByParentItemIdsAsync(SelectRequest request, string ParentItemIds)
        {
            Exp exp = request.Filter();

            string[] ParentItemIds_Array = ParentItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            if (ParentItemIds_Array.Length > 0)
            {
                long[] ParentItem_Ids = Array.ConvertAll(ParentItemIds_Array, s => long.Parse(s));
                exp &= Exp.In(ItemBoMDefinition.Property.ItemId.ToString(), ParentItem_Ids);
            }
            request.Filter(exp);
            return await GetListAsync<ItemBoMDefinition>(request);
        }

        /// <summary>
        /// Matches on the child only, so if the child appears under several parents, which row
        /// comes back is left to GetSingleAsync.
        /// </summary>
        public async Task<SelectResponse<ItemBoM>> GetItemBoMByItemIdAsync(SelectRequest request, long ItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemBoM.Property.ChildItemId.ToString(), ItemId);
            request.Filter(exp);
            return await GetSingleAsync<ItemBoM>(request);
        }

        /// <summary>
        /// Matching on both child and parent narrows the result to the one BoM line linking the two
        /// items.
        /// </summary>
        public async Task<SelectResponse<ItemBoM>> GetItemBoMByItemIdAndParentItemIdAsync(SelectRequest request, long ChildItemId, long ParentItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemBoM.Property.ChildItemId.ToString(), ChildItemId);
            exp &= Exp.Eq(ItemBoM.Property.ParentItemId.ToString(), ParentItemId);
            request.Filter(exp);
            return await GetSingleAsync<ItemBoM>(request);
        }

        /// <summary>
        /// Deleted rows are not excluded here.
        /// </summary>
        public async Task<SelectResponse<List<ItemBoM>>> GetItemBoMByChildItemIdAsync(SelectRequest request, long ChildItemId)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(ItemBoM.Property.ChildItemId.ToString(), ChildItemId);
            // The combined filter goes into a new request that carries only the transaction and
            // identity. The caller's request object is not modified, though its existing filter
            // conditions are still applied.
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            srequest.Filter(filter);
            SelectResponse<List<ItemBoM>> Info = await GetListAsync<ItemBoM>(srequest);
            return Info;
        }

        #endregion

        /// <summary>
        /// Recomputes the list price of every parent that contains the child item. Nothing is done
        /// when the child is in no BoM.
        /// </summary>
        public async Task<ActionResponse> RefreshListPriceAsync(ActionRequest request, long ChildItemId, long PriceListId)
        {
            var _priceListManager = DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var ChildBom = await GetItemBoMByChildItemIdAsync(srequest, ChildItemId);
            if (ChildBom.Result.Count > 0)
            {
                // Parents are de-duplicated so each one is recomputed once, even when the child
                // appears on several lines of the same parent.
                List<long> ParentBoM = ChildBom.Result.Select(o => o.ParentItemId).Distinct().ToList();
                if (ParentBoM.Count > 0)
                {
                    foreach (long item in ParentBoM)
                    {
                        var result = await UpdateBoMListPriceAsync(request, item, PriceListId);
                        // The loop stops at the first failing parent and returns that error.
                        // Updates already executed for earlier parents are not undone here.
                        if (result.Status == ResponseStatus.Error)
                        {
                            return result;
                        }
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("ListPrice Refreshed Successfully");
        }

        /// <summary>
        /// The parent's list price is the sum of each child's list price in the given price list
        /// multiplied by that BoM line's Quantity.
        /// </summary>
        public async Task<ActionResponse> UpdateBoMListPriceAsync(ActionRequest request, long ParentItemId, long PriceListId)
        {
            var srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };

            var _priceListManager = DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();
            var ParentItems = await GetItemBoMByParentItemIdAsync(srequest, ParentItemId);
            // The child ids are joined into one comma-separated string, for example "11,12", so
            // that all child prices are fetched in one call.
            List<long> ChildItems = ParentItems.Result.Select(o => o.ChildItemId).Distinct().ToList();
            string ItemIds = string.Join(",", ChildItems);
            var childPriceValues = await _priceListManager.GetPriceValuesAsync(srequest, PriceListId, ItemIds, 0);
            var ParentPriceValue = await _priceListManager.GetPriceValueAsync(srequest, PriceListId, ParentItemId, 0);
            decimal ListPrice = 0;
            foreach (ItemBoM item in ParentItems.Result)
            {
                // Only the first price row found for the child is used. A child with no price in
                // the list adds nothing. For example, child A at 10 with quantity 2 and child B at
                // 5 with quantity 3 give 10×2 + 5×3 = 35.
                List<decimal> childlistprice = childPriceValues.Result.Where(x => x.ItemId == item.ChildItemId).Select(x => x.ListPrice).ToList();
                if (childlistprice.Count > 0) ListPrice += (childlistprice[0] * item.Quantity);
            }
            // An existing parent price value row is updated directly by SQL on its pricevalueid,
            // and only its listprice column is changed.
            if (ParentPriceValue.Result != null)
            {
                // The dictionary is typed dynamic, so the Add call is bound at run time rather
                // than checked when compiled.
                dynamic pricevalueparameterss = new Dictionary<string, object>();
                pricevalueparameterss.Add("listprice", ListPrice);
                var update = new Unibase.Data.Sql.Update("galmeliotransact_pricevalues");
                update.Values(pricevalueparameterss).Where(Exp.Eq("pricevalueid", ParentPriceValue.Result.PriceValueId));
                ActionResponse response = await _repository.ExecuteAsync(request, update);
                if (response.Status == ResponseStatus.Error)
                {
                    return response;
                }
            }
            else
            {
                // With no existing row, a new price value is saved for the parent with Mrp and
                // MrpId set to 0 and the computed list price.
                var req = new PriceLists.Requests.PriceValue
                {
                    Mrp = 0,
                    MrpId = 0,
                    ItemId = ParentItemId,
                    PriceListId = PriceListId,
                    ListPrice = ListPrice
                };
                var result = await _priceListManager.SavePriceValueAsync(request, req);
                if (result.Status == ResponseStatus.Error)
                {
                    // A failed save is re-wrapped as a 417 error carrying the save's message.
                    return ActionResponse.CreateErrorResponse("417", result.Message);
                }
            }
            return ActionResponse.CreateSuccessResponse("ListPrice Refreshed Successfully");
        }
        #endregion

    }
}
