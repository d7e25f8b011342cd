/*
 * Saves edited reorder settings for one item on a purchase plan estimate, then recalculates that
 * item's plan. Values are read from the request dictionary and written to the matching purchase
 * plan item rows. They are then upserted into an item alias record for the estimate's organization
 * and into an item-per-branch record for the caller's branch. Each upsert first looks up an
 * existing record to choose between insert and update. Any failed save or prediction returns an
 * error response with code "1", and later steps do not run.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Orders.Managers;

namespace Galmelio.Transact.Orders.ActionProviders;

/// <summary>
/// Form action provider whose identity properties register this action, and whose ExecuteAsync
/// performs the whole edit in one ordered pass.
/// </summary>
public class EditROQPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
    public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.EditROQPreActionProvider";
    public string FormActionName => "EditROQPreActionProvider";
    public string Description => "EditROQPreActionProvider";
    public UniqueKey UniqueId => Actions.EditROQPreAction;
    public int ActionType => 1;

    /// <summary>
    /// Runs the lookups and saves in a fixed order: the estimate's organization is needed for the
    /// alias lookup, and both records must be saved before the prediction runs.
    /// </summary>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        var idValue = providerObject.IdValue;
        var requestObject = providerObject.RequestObject;
        var paramList = providerObject.DocParametersList;
        var defaultPKValue = providerObject.DefaultPKValue;
        var sreq = SelectRequest.FromRequest(request);
        var query = requestObject as IDictionary<string, dynamic>;
        var itemManager = Unibase.Dependency.DependencyConfig.Resolve<IItemManager>();
        var estimateManager = Unibase.Dependency.DependencyConfig.Resolve<IEstimateManager>();
        var orderManager = Unibase.Dependency.DependencyConfig.Resolve<IOrderManager>();
        // Zero and empty defaults remain in use for any key the request omits and for any lookup
        // that finds nothing.
        long itemId = 0;
        string itemName = "";
        string sku = "";
        long contactId = 0;
        decimal leadtime = 0;
        decimal sdleadtime = 0;
        decimal servicelevel = 0;
        long estimateId = 0;
        decimal avg = 0;
        decimal minqty = 0;
        decimal reorderqty = 0;
        long itemaliasId = 0;
        // Starts as true and becomes false only when the matching lookup finds an existing record,
        // so a missing record is inserted.
        bool isNewEntity = true;
        long itemBranchId = 0;
        bool isNewEntityItemBranch = true;
        var isManualEntry = false;
        // Taken from the caller's identity settings, not from the request, so the branch record
        // always targets the caller's branch.
        var branchId = sreq.Identity.GetSetting<long>("branchid");
        // Strings are parsed with Convert, so "12.5" gives 12.5m; a present but non-numeric value
        // throws instead of falling back to the default.
        if (query.ContainsKey("estimateid")) estimateId = Convert.ToInt64(query["estimateid"].ToString());
        if (query.ContainsKey("itemid")) itemId = Convert.ToInt64(query["itemid"].ToString());
        if (query.ContainsKey("leadtime")) leadtime = Convert.ToDecimal(query["leadtime"].ToString());
        if (query.ContainsKey("sdleadtime")) sdleadtime = Convert.ToDecimal(query["sdleadtime"].ToString());
        if (query.ContainsKey("servicelevel")) servicelevel = Convert.ToDecimal(query["servicelevel"].ToString());
        if (query.ContainsKey("avg")) avg = Convert.ToDecimal(query["avg"].ToString());
        if (query.ContainsKey("minqty")) minqty = Convert.ToDecimal(query["minqty"].ToString());
        if (query.ContainsKey("roq")) reorderqty = Convert.ToDecimal(query["roq"].ToString());
        if (query.ContainsKey("ismanualentry")) isManualEntry = Convert.ToBoolean(query["ismanualentry"].ToString());
        // Matches rows on both estimateid and itemid, and stores minqty and roq before the
        // truncation below, so 7.9 is kept here while 7 goes to the branch record.
        var resultPR = await _repository.ExecuteAsync(request, new Unibase.Data.Sql.Update("galmeliotransact_purchaseplanitems").Values(new Dictionary<string, object> { { "leadtime", leadtime }, { "sdleadtime", sdleadtime }, { "servicelevel", servicelevel }, { "avgqty", avg }, { "minqty", minqty }, { "reorderqty", reorderqty } })
				   .Where(Exp.Eq("estimateid", estimateId) & Exp.Eq("itemid", itemId))).ConfigureAwait(false);
        var itemResponse = await itemManager.GetItemAsync(sreq, itemId).ConfigureAwait(false);
        if (itemResponse.Result != null)
        {
            var item = itemResponse.Result;
            // The cast truncates toward zero, for example 7.9 becomes 7 and -2.5 becomes -2. It
            // runs only when the item exists; otherwise the raw decimals reach the branch record.
            minqty = (int)minqty;
            reorderqty = (int)reorderqty;
            itemName = item.ItemName;
            sku = item.SKU;
        }
        // If the estimate is not found, contactId stays 0 and the alias lookup and save below use
        // contact 0.
        var estimateResponse = await estimateManager.GetEstimateAsync(sreq, estimateId).ConfigureAwait(false);
        if (estimateResponse.Result != null)
        {
            contactId = estimateResponse.Result.OrganizationId;
        }
        // An alias is keyed by item and contact; finding one switches the save to an update of
        // that alias id.
        var aliasItemResponse = await itemManager.GetItemAliasAsync(sreq, itemId, contactId).ConfigureAwait(false);
        if (aliasItemResponse.Result != null)
        {
            itemaliasId = aliasItemResponse.Result.ItemAliasId;
            isNewEntity = false;
        }
        // The __Id and __IsNewEntity entries repeat the Id and IsNewEntity of the entity options
        // beside them.
        dynamic adddict = new Dictionary<string, object>();
        var itemaliasentity = new Unibase.Platform.Data.EntityOptions { IsIdentity = true, IsNewEntity = isNewEntity, TableName = "galmeliotransact_itemalias", PkColumn = "itemaliasid", IsExcludeFromAudit = false, Id = itemaliasId };
        adddict.Add("LeadTime", leadtime);
        adddict.Add("ServiceLevel", servicelevel);
        adddict.Add("SDLeadTime", sdleadtime);
        adddict.Add("ItemId", itemId);
        adddict.Add("ContactId", contactId);
        adddict.Add("AliasItemName", itemName);
        adddict.Add("AliasSKU", sku);
        adddict.Add("statusid", 0);
        adddict.Add("__Id", itemaliasId);
        adddict.Add("__IsNewEntity", isNewEntity);
        var aliasRes = await _repository.SaveAsync(request, itemaliasentity, adddict);
        if (aliasRes.Status == ResponseStatus.Error)
        {
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", aliasRes.Message);
        }
        // The lookup takes branch ids as a string, so the single branch id is converted to text.
        var portalResponse = await itemManager.GetItemPortalByBranchIdsAsync(sreq, itemId, branchId.ToString()).ConfigureAwait(false);
        if (portalResponse.Result != null)
        {
            itemBranchId = portalResponse.Result.ItemBranchId;
            isNewEntityItemBranch = false;
        }
        dynamic addItemBranchdict = new Dictionary<string, object>();
        var itemBranchentity = new Unibase.Platform.Data.EntityOptions { IsIdentity = true, IsNewEntity = isNewEntityItemBranch, TableName = "galmeliotransact_itembranches", PkColumn = "itembranchid", IsExcludeFromAudit = false, Id = itemBranchId };
        addItemBranchdict.Add("ItemId", itemId);
        addItemBranchdict.Add("BranchId", branchId);
        // Average is rounded to a whole number away from zero, so 12.5 becomes 13 and -12.5
        // becomes -13, while MinQty and RoQ carry the values truncated above.
        addItemBranchdict.Add("Avg", RoundHelper.AwayFromZero(avg, 0));
        addItemBranchdict.Add("MinQty", minqty);
        addItemBranchdict.Add("RoQ", reorderqty);
        // Each save writes LocationIds as an empty string for this branch record.
        addItemBranchdict.Add("LocationIds", "");
        addItemBranchdict.Add("IsManualEntry", isManualEntry);
        addItemBranchdict.Add("statusid", 0);
        addItemBranchdict.Add("__Id", itemBranchId);
        addItemBranchdict.Add("__IsNewEntity", isNewEntityItemBranch);
        var itemBranchRes = await _repository.SaveAsync(request, itemBranchentity, addItemBranchdict);
        if (itemBranchRes.Status == ResponseStatus.Error)
        {
            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", itemBranchRes.Message);
        }
        // Prediction needs the estimate's branches, companies and addresses, so it is skipped when
        // the estimate was not found, and the action still reports success.
        if (estimateResponse.Result != null)
        {
            var estimate = estimateResponse.Result;
            // The apply type for purchase planning is looked up by line of business and billing
            // address, and the result is cast to int for the order below.
            var inventoryApplyTypeResponse = await orderManager.GetInventoryApplyTypeAsync(sreq, estimate.LobId, Transact.Orders.Enums.OrderType.PurchasePlanning, estimate.BillingAddressId).ConfigureAwait(false);
            // Sort, paging and query fields are left at zero or empty, and the order is narrowed
            // to this estimate and item.
            Galmelio.Transact.Orders.Requests.Order order = new Galmelio.Transact.Orders.Requests.Order
            {
                BranchIds = estimate.BranchIds,
                ContactId = estimate.OrganizationId,
                LobId = estimate.LobId,
                CompanyIds = estimate.CompanyIds,
                SortBy = 0,
                Page = 0,
                Rows = 0,
                InventoryApplyType = (int)inventoryApplyTypeResponse.Result,
                Query = "",
                OfferOnly = false,
                IsComposite = false,
                BranchId = estimate.BillingAddressId,
                ShippingAddressId = estimate.ShipFromAddressId,
                WareHouseId = estimate.ShippingAddressId,
                EstimateId = estimateId,
                ItemId = itemId,
            };
            // Receives the raw request rather than the derived select request; an error here
            // returns after both saves have already been made.
            var orderItemResponse = await orderManager.PurchasePlanPredictAsync(request, order).ConfigureAwait(false);
            if (orderItemResponse.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", orderItemResponse.Message);
            }
        }
        // Success carries no object and only echoes the default primary key value from the
        // provider object.
        var obj = new FormActionResponse();

        obj.Obj = null;
        obj.PkValue = defaultPKValue;

        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Edit ROQ Successful", obj);
    }


    /// <summary>
    /// Builds a new empty list on every access.
    /// </summary>
    public List<UniqueKey> AppliedApps => new List<UniqueKey>();
}
