/*
 * Adds three item lookups to ItemManager. Two of them build autocomplete Option lists of active,
 * sellable items of inventory types 1 and 2, capped at ten rows. The first excludes ids the caller
 * already holds, and the second returns only the ids it is given. The third pages through price
 * values on active points price lists, limited either to given item ids or to the line of
 * business's active items of types 1 and 6. It then enriches each row with stock figures from
 * GetItemsAvailabilityAsync and stamps the overall match count on it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Inventory.Infos;
using Item = Galmelio.Transact.Inventory.Infos.Item;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        #region get methods

        [ActionMethod(ApiName = "getitemsfordcandinvoice", AppName = "transact", Description = "getitemsfordcandinvoice", UniqueName = "galmelio_transact_items_getitemsfordcandinvoice", MethodName = "getitemsdcitemsandinvoiceitems", ModuleName = "items", PackageName = "galmelio")]
        public async Task<ActionResponse<List<Option>>> GetItemsDcItemsAndInvoiceItemsAsync(ActionRequest? arequest, Requests.Item obj)
        {
            // Conditions added below are ANDed onto whatever filter the incoming request already
            // carries.
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            Exp exp = srequest.Filter();

            // A null or empty term, or the literal text "undefined", adds no search condition.
            if (!string.IsNullOrEmpty(obj.term) && obj.term != "undefined")
            {
                // Spaces are stripped before matching, so a term of "ab c" is searched as "abc".
                obj.term = obj.term?.Replace(" ", "");

                Exp itemname = Exp.Like(Item.Property.ItemName.ToString(), obj.term);
                Exp sku = Exp.Like(Item.Property.SKU.ToString(), obj.term);
                Exp partno = Exp.Like(Item.Property.PartNo.ToString(), obj.term);
                Exp names = itemname | sku | partno;
                // This is ORed, so a row may match the InternalName pattern or any one of
                // ItemName, SKU or PartNo.
                exp &= names | Exp.Like(Item.Property.InternalName.ToString(), obj.term);

            }
            List<int> InventoryTypes = new List<int>();
            InventoryTypes.Add(1);
            InventoryTypes.Add(2);
            exp &= Exp.In(Item.Property.InventoryTypeId.ToString(), InventoryTypes);
            exp &= Exp.Eq("StatusId", 1);
            string typeProperty = Item.Property.IsSellItem.ToString();
            exp &= Exp.Eq(typeProperty, true);
            // ItemIds must be non-null. Ids listed here are left out of the suggestions.
            if (obj.ItemIds.Length > 0)
            {
                exp &= !Exp.In(Item.Property.ItemId.ToString(), obj.ItemIds);
            }
            srequest.Filter(exp);
            // Only the first page of ten matches is fetched.
            srequest.SetPaging(0, 10);
            SelectResponse<List<Item>> ItemsList = await GetItemsAsync(srequest, obj.LobId);
            List<Option> options = new List<Option>();

            // Null PartNo becomes "", and a non-empty one gets a " - " prefix. These edits change
            // the fetched Item objects in place.
            if (ItemsList.Result.Count() > 0)
            {
                //replace null or empty MPN with empty
                ItemsList.Result.FindAll(x => x.PartNo == "" || x.PartNo == null).ForEach(x => x.PartNo = "");

                // if MPN has value addids "-" symbol
                ItemsList.Result.FindAll(x => x.PartNo != "" && x.PartNo != null).ForEach(x => x.PartNo = " - " + x.PartNo);
                
                // The same label is passed twice, with the item id as a string. For ItemName
                // "Bolt", SKU "B1" and PartNo "P9" the label is "Bolt (B1)  - P9". Without a
                // PartNo it is "Bolt (B1) ".
                options = ItemsList.Result.Select(item => new Option(item.ItemName + " (" + item.SKU + ") " + item.PartNo, item.ItemName + " (" + item.SKU + ") " + item.PartNo, item.ItemId.ToString())).ToList();
            }
            else
            {
                // An empty result still returns one placeholder option with an empty id, so
                // TotalRecords is 1 rather than 0.
                options.Add(new Option("No Item Found", "No Item Found", ""));
            }

            ActionResponse<List<Option>> responseResult = new ActionResponse<List<Option>>()
            {
                Result = options,
                TotalRecords = options.Count
            };

            return responseResult;
        }

        [ActionMethod(ApiName = "getebitemsforinvoice", AppName = "transact", Description = "getebitemsforinvoice", UniqueName = "galmelio_transact_items_getebitemsforinvoice", MethodName = "getebitemsforinvoice", ModuleName = "items", PackageName = "galmelio")]
        public async Task<ActionResponse<List<Option>>> GetEbItemsForInvoiceAsync(ActionRequest? arequest, Requests.Item obj)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            Exp exp = srequest.Filter();

            if (!string.IsNullOrEmpty(obj.term) && obj.term != "undefined")
            {
                obj.term = obj.term?.Replace(" ", "");
                Exp itemname = Exp.Like(Item.Property.ItemName.ToString(), obj.term);
                Exp sku = Exp.Like(Item.Property.SKU.ToString(), obj.term);

                Exp names = Exp.Or(itemname, sku);
                // As in the other lookup, InternalName is an alternative to ItemName or SKU;
                // PartNo is not searched here.
                exp &= names | Exp.Like(Item.Property.InternalName.ToString(), obj.term);
            }
            List<int> InventoryTypes = new List<int>();
            InventoryTypes.Add(1);
            InventoryTypes.Add(2);
            exp &= Exp.In(Item.Property.InventoryTypeId.ToString(), InventoryTypes);
            exp &= Exp.Eq("StatusId", 1);
            string typeProperty = Item.Property.IsSellItem.ToString();
            exp &= Exp.Eq(typeProperty, true);

            List<Option> options = new List<Option>();
            // Here the ids restrict the results instead of excluding them. When none are given, no
            // query runs and only the placeholder is returned.
            if (obj.ItemIds.Length > 0)
            {
                exp &= Exp.In(Item.Property.ItemId.ToString(), obj.ItemIds);
                srequest.Filter(exp);
                srequest.SetPaging(0, 10);

                SelectResponse<List<Item>> ItemsList = await GetItemsAsync(srequest, obj.LobId);
                

                if (ItemsList.Result.Count() > 0)
                {
                    //replace null or empty MPN with empty
                    ItemsList.Result.FindAll(x => x.PartNo == "" || x.PartNo == null).ForEach(x => x.PartNo = "");

                    // if MPN has value addids "-" symbol
                    ItemsList.Result.FindAll(x => x.PartNo != "" && x.PartNo != null).ForEach(x => x.PartNo = " - " + x.PartNo);

                    options = ItemsList.Result.Select(item => new Option(item.ItemName + " (" + item.SKU + ") " + item.PartNo, item.ItemName + " (" + item.SKU + ") " + item.PartNo, item.ItemId.ToString())).ToList();
                }
                else
                {
                    options.Add(new Option("No Item Found", "No Item Found", ""));
                }
            }
            else
                options.Add(new Option("No Item Found", "No Item Found", ""));

            ActionResponse<List<Option>> responseResult = new ActionResponse<List<Option>>()
            {
                Result = options,
                TotalRecords = options.Count
            };

            return responseResult;
        }

        /// <summary>
        /// Returns one page of points-priced items, each carrying stock figures, the item id list
        /// and the total count. Page and Rows replace any paging on srequest.
        /// </summary>
        public async Task<ActionResponse<List<Item>>> GetIsPointsItemsAsync(SelectRequest srequest, long LobId, decimal Points, long BranchId, bool IsEligibleItemsOnly, int Page, int Rows, string SearchTerm, string ItemIds, long ContactId)
        {
            var infoList = new ActionResponse<List<Item>>()
            {
                Result = new List<Item>()
            };

            // listprice is selected twice, once under the alias unitprice, so both fields are
            // filled on each deserialized Item.
            String[] cols = new string[] { "i.itemname", "i.sku", "pv.pricelistid", "pv.pricevalueid", "pv.itemid", "pv.listprice", "pv.listprice as unitprice", "i.imageurl", "i.photourl", "i.partno", "uom.unitname" };

            // Subquery yielding the ids of active price lists flagged as points lists.
            Select select_pricelists = new Select()
            .From("galmeliotransact_pricelists")
            .Columns("pricelistid")
            .Where("ispoints", true)
            .Where("statusid", 1);

            Exp exp = srequest.Filter();

            exp &= Exp.In("pricelistid", select_pricelists);

            // ItemIds is a comma-separated list, and empty entries are dropped, so "5,,7," gives
            // [5, 7]. long.Parse throws on any non-numeric entry.
            if(!string.IsNullOrEmpty(ItemIds))
            {
                string[] Items = ItemIds.Split(",").Where(x => !string.IsNullOrEmpty(x)).ToArray();

                if(Items.Count() > 0)
                {
                    long[] Item_Ids = Array.ConvertAll(Items, s => long.Parse(s));

                    exp &= Exp.In("pv.itemid", Item_Ids);
                }
            }
            else
            {
                // With no ids given, rows are limited to active items of types 1 and 6 whose
                // product belongs to LobId. The search term is applied only in this branch.
                List<int> InventoryTypes = new List<int>();
                InventoryTypes.Add(1);
                InventoryTypes.Add(6);

                Select select_items = new Select()
                .From("galmeliotransact_items i")
                .InnerJoin("galmeliotransact_products p", Exp.EqColumns("i.productid", "p.productid"))
                .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.lobid", "p.lobid"))
                .Columns("itemid")
                .Where("p.lobid", LobId)
                .Where("i.statusid", 1)
                .Where(Exp.In("inventorytypeid", InventoryTypes));

                exp &= Exp.In("pv.itemid", select_items);

                // The literal text "null" counts as no search term.
                if (!string.IsNullOrEmpty(SearchTerm) && SearchTerm != "null")
                {
                    // "!25" is turned into "%" before URL decoding, and spaces are removed
                    // afterwards.
                    SearchTerm = SearchTerm.Replace("!25", "%");
                    SearchTerm = System.Web.HttpUtility.UrlDecode(SearchTerm);

                    SearchTerm = SearchTerm.Replace(" ", "");

                    exp &= Exp.Like("i.itemname", SearchTerm) | Exp.Like("i.sku", SearchTerm) | Exp.Like("i.internalname", SearchTerm);
                }
            }

            exp &= Exp.Eq("isloyaltyapplicable", true);

            // Points acts as an upper bound on list price. With Points 500, an item priced 500 is
            // kept and one priced 501 is dropped.
            if (IsEligibleItemsOnly)
            {
                exp &= Exp.Le("pv.listprice", Points);
            }

            // Price values of zero or less are always excluded.
            exp &= Exp.Gt("listprice", 0);

            Select select = new Select().From("galmeliotransact_pricevalues pv")
                .InnerJoin("galmeliotransact_items i", Exp.EqColumns("pv.itemid", "i.itemid"))
                .InnerJoin("galmeliotransact_products p", Exp.EqColumns("i.productid", "p.productid"))
                .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "p.unitid"))
                .Columns(cols)
                .Where(exp);

            // The built SQL and its parameters go to GetJsonAsync through SelectOptions, while
            // paging and the itemid ascending sort come from srequest.
            String Sql = @select.ToString();

            srequest.SetPaging(Page, Rows);
            srequest.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort("itemid", Unibase.Data.Enums.SortOrder.Asc) });
            SelectOptions options = new SelectOptions() { DefaultSort = "itemid", Parameters = select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()), Query = Sql.ToString(), __TableName = "" };
            var ItemsList_Json = await GetJsonAsync(srequest, "", options);

            // An empty Data string means no rows. Otherwise the JSON is deserialized into Items
            // and appended.
            if (ItemsList_Json.Result.Data != "")
            {
                var infoList1 = JsonHelper.DeserializeJson<List<Item>>(ItemsList_Json.Result.Data);
                infoList.Result.AddRange(infoList1);
            }

            // Counts matching price values across all pages with the same filter, so TotalRecords
            // is not limited by Rows. Only the items join is repeated here.
            Select select_count = new Select().From("galmeliotransact_pricevalues pv").InnerJoin("galmeliotransact_items i", Exp.EqColumns("pv.itemid", "i.itemid")).SelectCount("pricevalueid").Where(exp);
            int TotalRecords = await _dbContext.ExecuteScalarAsync<int>(this.GetConnectionAsync(srequest), @select_count.ToString(), Unibase.Data.Enums.InstructionType.Sql, select_count.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));

            // When no ids were passed in, the ids on the current page are joined with a trailing
            // comma, so items 5 and 7 give "5,7,". All is used only to visit every item, since its
            // predicate returns true.
            if (string.IsNullOrEmpty(ItemIds) && infoList.Result != null)
            {
                infoList.Result.All(x =>
                {
                    ItemIds = ItemIds + x.ItemId.ToString() + ",";
                    return true;
                });
            }

            //to get item stocks details
            if (!string.IsNullOrEmpty(ItemIds))
            {
                // Stock for the branch is looked up in one call, and each item takes the record
                // with the matching ItemId.
                var ItemsAvail = await GetItemsAvailabilityAsync(srequest, ItemIds, BranchId.ToString(), false);
                    infoList.Result.All(p =>
                    {
                        ItemAvailability ItemStocks = ItemsAvail.Result.Find(x => x.ItemId == p.ItemId);

                        p.AvailablePacks = ItemStocks.Packs;
                        p.AvailablePieces = ItemStocks.Pieces;
                        p.TotalAvailablePieces = ItemStocks.TotalPieces;
                        p.AvailableQuantity = ItemStocks.Quantity;
                        // Pack, price, tax and offer fields are reset to zero or false, so points
                        // items carry no regular pricing.
                        p.PackCount = 0;
                        p.PackSize = 0;
                        p.Mrp = 0;
                        p.IsOfferAvailable = false;
                        p.IsFocAvailable = false;
                        p.IsBoMAvailable = false;
                        p.IsSpecialPrice = false;
                        p.PurchasePrice = 0;
                        p.TaxRateAmount = 0;
                        p.TaxRate = 0;
                        p.TaxPercentage = 0;
                        // Each item carries the full id string and the total count. Callers read
                        // these from the rows, because the response does not set TotalRecords.
                        p.ItemIds = ItemIds;
                        p.TotalRecords = Convert.ToInt64(TotalRecords);

                        return true;
                    });                
            }

            var responseResult = new ActionResponse<List<Item>>()
            {
                Result = infoList.Result
            };
            return responseResult;
        }

        #endregion get methods
    }
}
