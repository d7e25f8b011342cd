/*
 * Builds item data for order entry: autocomplete options, item lists filtered by group and tags,
 * bill-of-materials child rows, priced item rows with stock availability, unit-of-measure schema
 * rows and item-portal rows by branch. GetItemDefinitionByItemIdAsync loads the BoM children of an
 * item and fills their price and stock fields from GetVariantDetailsWithAvailabilityAsync. That
 * method resolves the price list and order managers, picks a unit price per item from special,
 * price-code and latest list prices, and attaches availability and alternate units. Each lookup
 * writes its condition into the filter of the SelectRequest it receives, so a request passed from
 * one method to the next carries the filter last set on it.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Infos;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using System.Linq;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.DataSources.Attributes;
using Newtonsoft.Json;
using Unibase.Platform.Common;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Orders.Managers;
using System.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Helpers;

namespace Galmelio.Transact.Inventory.Managers
{
    partial class ItemManager : BaseManager, IItemManager
    {

        #region Others
        //---------------------------------------------------------------------------
        //	Description		:	This procedure is used for get item list.
        //---------------------------------------------------------------------------

        [ActionMethod(ApiName = "Get Items Autocomplete for Order", AppName = "transact", Description = "Get Items Autocomplete for Order", UniqueName = "galmelio_transact_items_itemsautocompletefororder", MethodName = "itemsautocompletefororder", ModuleName = "items", PackageName = "galmelio")]
        public async Task<ActionResponse<List<Unibase.Core.Helpers.AutoComplete.Option>>> ItemsAutoCompleteForOrderAsync(ActionRequest arequest, OrderVariants obj)
        {
            var srequest = SelectRequest.FromRequest(arequest);
            // Items come from GetItemsForOrderAsync with the order variant criteria in obj, and
            // their PartNo values are rewritten in place below.
            var ItemsList = await GetItemsForOrderAsync(arequest, obj);

            List<Unibase.Core.Helpers.AutoComplete.Option> options = new List<Unibase.Core.Helpers.AutoComplete.Option>();
            if (ItemsList.Result.Count() > 0)
            {
                // Null or empty part numbers become empty and the rest get a " - " prefix, so an
                // item named Bolt with SKU B10 and part P7 is labelled "Bolt (B10)  - P7", and one
                // without a part number is labelled "Bolt (B10) ".
                ItemsList.Result.FindAll(x => x.PartNo == "" || x.PartNo == null).ForEach(x => x.PartNo = "");
                ItemsList.Result.FindAll(x => x.PartNo != "" && x.PartNo != null).ForEach(x => x.PartNo = " - " + x.PartNo);
                // The same label is used as both the option text and value, with the item id
                // string as the third argument.
                options = ItemsList.Result.Select(item => new Unibase.Core.Helpers.AutoComplete.Option(
                    item.ItemName + " (" + item.SKU + ") " + item.PartNo,
                    item.ItemName + " (" + item.SKU + ") " + item.PartNo,
                    item.ItemId.ToString())).ToList();
            }
            else
            {
                // With no items the list still holds one placeholder option with an empty id, so
                // TotalRecords is 1 rather than 0.
                options.Add(new Unibase.Core.Helpers.AutoComplete.Option("No Item Found", "No Item Found", ""));
            }
            var responseResult = new ActionResponse<List<Unibase.Core.Helpers.AutoComplete.Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };
            return responseResult;
        }

        //---------------------------------------------------------------------------
        //	Description		:	This procedure is used for get item list.
        //---------------------------------------------------------------------------
        public async Task<SelectResponse<List<Item>>> GetItemsAsync(SelectRequest request, long itemGroupId, string tagIds)
        {
            // Starts from the caller's existing filter and narrows it by item group and tag
            // groups; the combined filter is written back onto request before the list query, so
            // request keeps it afterwards.
            Exp filter = request.Filter();
            // tagIds is a colon-separated list of groups, each a comma list matched with IN, and
            // the groups are ANDed: "3,4:7" keeps items tagged 3 or 4 that are also tagged 7.
            var tagsSplit = tagIds.Split(':');
            // An itemGroupId of 0 leaves the group unrestricted.
            if (itemGroupId != 0)
                filter &= Exp.Eq(Item.Property.ITEMGROUPID.ToString(), itemGroupId);

            foreach (var orTags in tagsSplit)
            {
                // Empty groups, such as the middle one in "3::7", add no condition.
                if (string.IsNullOrEmpty(orTags))
                {
                    continue;
                }
                // Each id is trimmed and kept only if it parses as a long, and only those tokens
                // go into the SQL text; " 3, x ,4" becomes "3,4".
                var safeTagIds = string.Join(",", orTags.Split(',').Where(x => long.TryParse(x.Trim(), out _)).Select(x => x.Trim()));
                // A group with no numeric id is skipped instead of producing an empty IN list.
                if (string.IsNullOrEmpty(safeTagIds))
                {
                    continue;
                }
                // The subquery yields the Refid of every tag link for the group's tags, and ITEMID
                // must be among them.
                string sql = $@"select Refid from UnibaseCmn_TagItems where TagId in ({safeTagIds})";
                Select select_sql = new Select().FromQuery(sql).AllColumns();
                filter &= Exp.In(Item.Property.ITEMID.ToString(), select_sql);
            }
            request.Filter(filter);
            return await this.GetListAsync<Item>(request);

        }

        /// <summary>
        /// Lists the BoM rows whose ITEMID is the given item and fills each row's price, unit,
        /// part, stock and tax fields from the matching child in
        /// GetVariantDetailsWithAvailabilityAsync. The request's filter is set to the ITEMID
        /// condition, and that same request is passed on to the variant lookup.
        /// </summary>
        [SelectMethodAttribute(ApiName = "getitemdefinitionbyitemidasync", AppName = "transact", Description = "getitemdefinitionbyitemidasync", ParamName1 = "itemid", ParamName2 = "pricecodeid", ParamName3 = "contactid", ParamName4 = "ordertype", ParamName5 = "isexcise", ParamName6 = "warehouseid", UniqueName = "galmelio_transact_items_getitemdefinitionbyitemidasync", MethodName = "getitemdefinitionbyitemidasync", ModuleName = "items", PackageName = "galmelio")]
        public async Task<SelectResponse<List<ItemBoMDefinition>>> GetItemDefinitionByItemIdAsync(SelectRequest request, long ItemId, long PriceCodeId, long ContactId, OrderType OrderType, bool isExcise, long WareHouseId)
        {
            Exp filter = Exp.Eq(Infos.ItemBoMDefinition.Property.ITEMID.ToString(), ItemId);
            request.Filter(filter);
            var ItemBomDefinitionInfo = await this.GetListAsync<Infos.ItemBoMDefinition>(request);
            // Child ids are joined with commas, so children 11 and 12 give "11,12", the form the
            // variant lookup takes for ItemIds.
            var ItemIds = String.Join(",", ItemBomDefinitionInfo.Result.Select(x => x.ChildItemId.ToString()).ToArray());
            var ItemInfo = await GetVariantDetailsWithAvailabilityAsync(request, ItemIds, PriceCodeId, ContactId, OrderType, isExcise, WareHouseId);

            foreach (var item in ItemBomDefinitionInfo.Result)
            {
                // Matched by ChildItemId, taking the first row if several come back; a child
                // repeated in several BoM rows gets the same values in each. The match is used
                // without a null check, so each child is expected to come back from the variant
                // lookup.
                var Item = ItemInfo.Result.Where(x => x.ItemId == item.ChildItemId).FirstOrDefault();

                item.UnitPrice = Item.UnitPrice;
                item.HSNId = Item.HSNId;
                item.PriceListId = Item.PriceListId;
                item.UnitName = Item.UnitName;
                item.PartNo = Item.PartNo;
                item.AvailableQuantity = Item.AvailableQuantity;
                item.AvailablePacks = Item.AvailablePacks;
                item.AvailablePieces = Item.AvailablePieces;
                item.TaxGroupId = Item.TaxGroupId;
                item.TaxGroupName = Item.TaxGroupName;
            }
            return ItemBomDefinitionInfo;
        }

        /// <summary>
        /// Builds one Item per availability row for the comma-separated ItemIds, with stock figures
        /// and a unit price chosen from the contact's special prices, the price code's default
        /// prices and the latest list prices. Item facts come from the two-argument GetItemsAsync,
        /// and a null item result returns an empty list.
        /// </summary>
        [SelectMethodAttribute(ApiName = "getvariantsdetailswithavailability", AppName = "transact", Description = "getvariantsdetailswithavailability", ParamName1 = "itemids", ParamName2 = "pricecodeid", ParamName3 = "contactid", ParamName4 = "ordertype", ParamName5 = "isexcise", ParamName6 = "warehouseid", UniqueName = "galmelio_transact_items_getvariantsdetailswithavailability", MethodName = "getvariantsdetailswithavailability", ModuleName = "items", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Item>>> GetVariantDetailsWithAvailabilityAsync(SelectRequest srequest, string ItemIds, long PriceCodeId, long ContactId, OrderType OrderType, bool isExcise, long WareHouseId)
        {
            List<Item> ItemsList = new List<Item>();
            IPriceListManager pricelistManager = DependencyConfig.Resolve<IPriceListManager>();
            IOrderManager orderManager = DependencyConfig.Resolve<IOrderManager>();

            var ItemsInfo = await GetItemsAsync(srequest, ItemIds);
            long LobId = 0;
            if (ItemsInfo.Result == null)
            {
                return new SelectResponse<List<Item>> { Result = ItemsList };
            }
            // Only the first item's LobId is used, so all ItemIds get their list prices under that
            // one line of business.
            LobId = ItemsInfo.Result[0].LobId;
            decimal unitPrice = 0;
            long priceListId = 0;
            string priceListName = "";
            SelectResponse<List<DefaultPrice>> priceDetail = new SelectResponse<List<DefaultPrice>>();
            SelectResponse<List<DefaultPrice>> SpecialPriceDetail = new SelectResponse<List<DefaultPrice>>();
            bool isSpecialPrice = false;
            SelectResponse<List<PriceValue>> priceValue = new SelectResponse<List<PriceValue>>();
            SelectResponse<List<PriceValue>> LatestPriceValue = new SelectResponse<List<PriceValue>>();

            // unitPrice is still 0 here, so this runs whenever isExcise is set, loading latest
            // prices up front and, with a non-zero PriceCodeId, the price code's default prices.
            if (unitPrice == 0 && isExcise)
            {
                priceValue = await pricelistManager.GetLatestPricesAsync(srequest, ItemIds, LobId, 0, (int)(OrderType));
                if (priceValue != null)
                {
                    if (PriceCodeId != 0)
                    {
                        priceDetail = await pricelistManager.GetDefaultPriceDetailsAsync(srequest, ItemIds, 0, PriceCodeId, (int)(OrderType));
                    }
                }
            }
            // Contact-specific prices are looked up only for sales orders and sales invoices; for
            // other types SpecialPriceDetail keeps the response created above.
            if (OrderType == OrderType.SalesOrder || OrderType == OrderType.SalesInvoice)
            {
                SpecialPriceDetail = await orderManager.GetEstimatePriceContactAsync(srequest, ContactId, ItemIds, OrderType);
            }
            // With isExcise and a price code this lookup is made a second time, and this later
            // result is the one kept.
            if (PriceCodeId != 0 && unitPrice == 0)
            {
                priceDetail = await pricelistManager.GetDefaultPriceDetailsAsync(srequest, ItemIds, 0, PriceCodeId, (int)(OrderType));
            }

            // Latest list prices are always fetched; they become priceValue when the excise branch
            // left it without a result, and serve as the fallback when a special price is zero.
            LatestPriceValue = await pricelistManager.GetLatestPricesAsync(srequest, ItemIds, LobId, 0, (int)(OrderType));
            if (priceValue == null || priceValue.Result == null)
            {
                if (LatestPriceValue != null)
                {
                    priceValue = LatestPriceValue;
                }
            }

            var ItemAvail = new SelectResponse<List<ItemAvailability>>();
            // Stock moves check availability against the identity's branchid setting with the flag
            // true; every other order type uses WareHouseId with the flag false.
            if (OrderType == OrderType.StockOutward || OrderType == OrderType.StockInward)
            {
                var branchid = srequest.Identity.GetSetting<long>("branchid");
                var iteminfo = await GetItemsAvailabilityAsync(srequest, ItemIds, branchid.ToString(), true);
                ItemAvail = iteminfo;
            }
            else
            {
                var iteminfo = await GetItemsAvailabilityAsync(srequest, ItemIds, WareHouseId.ToString(), false);
                ItemAvail = iteminfo;
            }
            decimal availQty = 0;
            decimal availPack = 0;
            decimal availPieces = 0;
            // The loop runs over availability rows, not over ItemsInfo, so an item with no
            // availability row gets no output row.
            for (int i = 0; i < ItemAvail.Result.Count; i++)
            {
                if (ItemAvail.Result != null)
                {
                    availPack = ItemAvail.Result[i].Packs;
                    availPieces = ItemAvail.Result[i].Pieces;
                    // Quantity is rounded away from zero through RoundHelper with srequest; packs
                    // and pieces are copied unchanged.
                    availQty = RoundHelper.AwayFromZero(srequest, ItemAvail.Result[i].Quantity);
                }
                var info = ItemsInfo.Result.Find(a => a.ItemId == ItemAvail.Result[i].ItemId);
                // An item with no latest-price entry keeps a fresh PriceValue; the steps below
                // treat PriceListId 0 as having no list price.
                PriceValue priceValueInfo = new PriceValue();
                if (priceValue != null && priceValue.Result != null && priceValue.Result.Count != 0)
                {
                    var PVInfo = priceValue.Result.Find(a => a.ItemId == ItemAvail.Result[i].ItemId);
                    if (PVInfo != null)
                    {
                        priceValueInfo = PVInfo;
                    }
                }
                decimal price = 0;
                // unitPrice, isSpecialPrice and priceDetailInfo are reset for each row so one
                // item's price choice does not carry into the next.
                unitPrice = 0;
                isSpecialPrice = false;
                DefaultPrice priceDetailInfo = new DefaultPrice();
                if (SpecialPriceDetail != null && SpecialPriceDetail.Result != null && SpecialPriceDetail.Result.Count != 0)
                {
                    var SPDetailInfo = SpecialPriceDetail.Result.Find(a => a.ItemId == ItemAvail.Result[i].ItemId);
                    if (SPDetailInfo != null)
                    {
                        // A matching special-price entry sets the list name to "SP" even when its
                        // price is zero; a zero price leaves the item to the later fallbacks, with
                        // priceValue set back to the latest prices.
                        unitPrice = Convert.ToDecimal(SPDetailInfo.UnitPrice);
                        priceListId = Convert.ToInt64(SPDetailInfo.PriceListId);
                        priceListName = "SP";
                        if (unitPrice != 0)
                        {
                            isSpecialPrice = true;
                            // This item takes its DefaultPrice from the special-price entry
                            // instead of the price-code list. Later items are not affected.
                            priceDetailInfo = SPDetailInfo;
                        }
                        else
                        {
                            priceValue = LatestPriceValue;
                        }
                    }
                }
                // Without a non-zero special price, the price-code default for this item is used;
                // Find leaves it null when the price code has no entry for it.
                if (!isSpecialPrice && priceDetail != null && priceDetail.Result != null && priceDetail.Result.Count != 0)
                {
                    priceDetailInfo = priceDetail.Result.Find(a => a.ItemId == ItemAvail.Result[i].ItemId);
                }
                // This list-price block runs only when SpecialPriceDetail.Result is null, that is
                // when no contact price list was returned. The price starts as the list price and
                // is replaced by the price-code price when one exists.
                if (priceValue != null && priceValue.Result != null && SpecialPriceDetail.Result == null)
                {
                    if (priceValueInfo.PriceListId != 0)
                    {
                        price = priceValueInfo.ListPrice;
                    }
                    if (PriceCodeId != 0 && priceDetailInfo != null)
                    {
                        price = Convert.ToDecimal(priceDetailInfo.UnitPrice);
                    }

                    // With a list price present, tax is taken out: a fixed Excise amount is
                    // subtracted, so 110 with Excise 10 gives 100, but a non-zero ExcisePercent
                    // instead divides price by one plus that percentage over 100, rounded away
                    // from zero.
                    if (priceValueInfo.PriceListId != 0)
                    {
                        var excise = priceValueInfo.Excise;
                        unitPrice = price - excise;
                        if (priceValueInfo.ExcisePercent != 0)
                            unitPrice = RoundHelper.AwayFromZero(srequest, price / (1 + priceValueInfo.ExcisePercent / 100));

                        // The list's id and name are reported even when the price itself came from
                        // the price code.
                        priceListId = priceValueInfo.PriceListId;
                        priceListName = priceValueInfo.PriceListName;
                    }
                }
                // Fallback: a still-zero price takes the price-code default together with its list
                // id and name.
                if (PriceCodeId != 0 && unitPrice == 0)
                {
                    if (priceDetailInfo != null)
                    {
                        unitPrice = Convert.ToDecimal(priceDetailInfo.UnitPrice);
                        priceListId = Convert.ToInt64(priceDetailInfo.PriceListId);
                        priceListName = priceDetailInfo.PriceListName;
                    }
                }
                // Last fallback: the latest list price, taken as is without excise adjustment.
                if (unitPrice == 0 && priceValue.Result != null)
                {
                    if (priceValueInfo.PriceListId != 0)
                    {
                        unitPrice = priceValueInfo.ListPrice;
                        priceListId = priceValueInfo.PriceListId;
                        priceListName = priceValueInfo.PriceListName;
                    }
                }
                var MultipleUOMs = new SelectResponse<List<UOMSchemaDetails>>();
                // Alternate units are loaded only for multi-unit items, keyed by the item's UnitId
                // as the default unit; the call sets srequest's filter to that condition, and
                // otherwise MultipleUOMs keeps the response created above.
                if (info.IsMultipleUOMs)
                {
                    MultipleUOMs = await GetUOMSchemaDetailsByDefaultUnitIdAsync(srequest, info.UnitId);
                }
                // info supplies the item's catalogue fields, while the loop supplies the stock and
                // price values.
                var model = new Item
                {
                    ItemId = info.ItemId,
                    ItemName = info.ItemName,
                    SKU = info.SKU,
                    PackCount = info.PackCount,
                    PackSize = info.PackSize,
                    MinQty = info.MinQty,
                    MaxQty = info.MaxQty,
                    UnitName = info.UnitName,
                    IsMultipleUOMs = info.IsMultipleUOMs,
                    IsManualUOM = info.IsManualUOM,
                    UOMSchemaId = info.UOMSchemaId,
                    AvailablePacks = availPack,
                    AvailablePieces = availPieces,
                    AvailableQuantity = availQty,
                    UnitPrice = unitPrice,
                    PriceListId = priceListId,
                    PriceListName = priceListName,
                    IsSpecialPrice = isSpecialPrice,
                    MultipleUOMs = MultipleUOMs.Result
                };
                ItemsList.Add(model);
            }
            return new SelectResponse<List<Item>> { Result = ItemsList };
        }

        /// <summary>
        /// Returns every schema row whose DEFAULTUNITID equals DefaultUnitId; the request's filter
        /// is set to this one condition, without merging the caller's filter.
        /// </summary>
        public async Task<SelectResponse<List<UOMSchemaDetails>>> GetUOMSchemaDetailsByDefaultUnitIdAsync(SelectRequest request, long DefaultUnitId)
        {
            Exp filter = Exp.Eq(UOMSchemaDetails.Property.DEFAULTUNITID.ToString(), DefaultUnitId);
            request.Filter(filter);
            return await this.GetListAsync<UOMSchemaDetails>(request);
        }

        /// <summary>
        /// Returns the single schema row for an alternate unit id, setting the request filter to
        /// that condition only.
        /// </summary>
        [SelectMethodAttribute(ApiName = "Get UOMSchemaDetailByAltUnitId", AppName = "transact", Description = "Get UOM Schema Detail By AltUnitId", UniqueName = "unibase_transact_items_getuomschemadetailbyaltunitid", MethodName = "GetUOMSchemaDetailByAltUnitId", ModuleName = "items", PackageName = "galmelio", ParamName1 = "alternateunitid")]
        public async Task<SelectResponse<UOMSchemaDetails>> GetUOMSchemaDetailByAltUnitIdAsync(SelectRequest request, long AlternateUnitId)
        {
            Exp filter = Exp.Eq(UOMSchemaDetails.Property.ALTERNATEUNITID.ToString(), AlternateUnitId);
            request.Filter(filter);
            return await this.GetSingleAsync<UOMSchemaDetails>(request);
        }

        /// <summary>
        /// Returns the single schema row with the given SchemaDetailId, setting the filter the same
        /// way.
        /// </summary>
        public async Task<SelectResponse<UOMSchemaDetails>> GetUOMSchemaDetailByIdAsync(SelectRequest request, long SchemaDetailId)
        {
            Exp filter = Exp.Eq(UOMSchemaDetails.Property.SCHEMADETAILID.ToString(), SchemaDetailId);
            request.Filter(filter);
            return await this.GetSingleAsync<UOMSchemaDetails>(request);
        }

        /// <summary>
        /// Returns one item-portal row for ItemId, restricted to BranchIds when that string is
        /// non-empty. Empty entries are dropped before parsing, so "2,,5" gives branches 2 and 5; a
        /// non-numeric entry makes long.Parse throw a FormatException.
        /// </summary>
        public async Task<SelectResponse<ItemPortal>> GetItemPortalByBranchIdsAsync(SelectRequest request, long ItemId, string BranchIds)
        {
            var Branches = BranchIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            Exp filter = Exp.Eq(ItemPortal.Property.ITEMID.ToString(), ItemId);
            if (!string.IsNullOrEmpty(BranchIds))
            {
                long[] Branch_Ids = Array.ConvertAll(Branches, s => long.Parse(s));
                filter &= Exp.In(ItemPortal.Property.BRANCHID.ToString(), Branch_Ids);
            }
            // Unlike the UOM lookups, this ANDs the new condition onto any filter already on the
            // request.
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            request.Filter(filter);
            return await this.GetSingleAsync<ItemPortal>(request);
        }

        /// <summary>
        /// Lists item-portal rows for the comma-separated ItemIds and BranchIds, each applied only
        /// when its string is non-empty and ANDed onto the request's existing filter; ids are
        /// parsed as in GetItemPortalByBranchIdsAsync.
        /// </summary>
        public async Task<SelectResponse<List<ItemPortal>>> GetItemsPortalsByBranchIdsAsync(SelectRequest request, string ItemIds, string BranchIds)
        {
            var exp = request.Filter();
            var Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            var Branches = BranchIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (!string.IsNullOrEmpty(ItemIds))
            {
                long[] Item_Ids = Array.ConvertAll(Items, s => long.Parse(s));
                exp &= Exp.In(ItemPortal.Property.ITEMID.ToString(), Item_Ids);
            }
            if (!string.IsNullOrEmpty(BranchIds))
            {
                long[] Branch_Ids = Array.ConvertAll(Branches, s => long.Parse(s));
                exp &= Exp.In(ItemPortal.Property.BRANCHID.ToString(), Branch_Ids);
            }
            request.Filter(exp);
            return await this.GetListAsync<ItemPortal>(request);
        }
        #endregion
    }
}
