/*
 * Queries Item records for lists, lookups and autocomplete suggestions, narrowing each request by
 * business line (LobId), id, SKU, name, status or item type. Each method reads the caller's
 * SelectRequest filter, ANDs its own conditions onto it, writes the result back with
 * request.Filter(exp) and then runs GetListAsync or GetSingleAsync from BaseManager. The
 * autocomplete methods turn the fetched items into Option lists wrapped in a new SelectResponse
 * whose TotalRecords is the option count. AutoItemsAsync goes back through the resolved
 * IItemManager to the LobId overload of GetItemsAsync, so the request's filter is extended twice
 * before the query runs.
 */
using Unibase.Dependency;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        /// <summary>
        /// Adds an equality condition on LobId to whatever filter the request already carries, so
        /// lobid 4 returns only items whose LobId is 4 that also meet the caller's conditions.
        /// </summary>
        public async Task<SelectResponse<List<Item>>> GetItemsAsync(SelectRequest request, long LobId)
        {

            Exp exp = request.Filter();
            exp &= Exp.Eq(Item.Property.LobId.ToString(),LobId);

            request.Filter(exp);
            var result = await GetListAsync<Item>(request);
            return result;
        }

        public async Task<SelectResponse<List<Item>>> GetItemsAsync(SelectRequest request)
        {

            // A fresh request that copies only the transaction and identity, so the contact lookup
            // runs without the caller's filter or paging.
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var userId = request.Identity.UserId;
            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();
           var ContactInfo= await _contactManager.GetContactByUseridAsync(srequest, userId);

            Exp exp = request.Filter();

            // Only when the caller gave no filter are items limited to the user's business lines;
            // a caller-supplied filter is used unchanged.
            if (request.Filter() == null)
            {
                // Subquery listing the lobid values linked to the current user's contact in
                // vw_GalmelioCrm_UserLobInfo; items match when their LobId is in that set.
                Select select = new Select("vw_GalmelioCrm_UserLobInfo").Columns(new string[] { "lobid" }).Where("contactid", ContactInfo.Result.ContactId);
                exp = Exp.InQuery(Item.Property.LobId.ToString(), select);
            }

            request.Filter(exp);

            return await GetListAsync<Item>(request);
        }

        [SelectMethod(ModuleName = "items", MethodName = "autocomplete", AppName = "transact", PackageName = "unibase", UniqueName = "unibase_platform_items_autocomplete", ApiName = "Get Items", ParamName1 = "term", ParamName2 = "authtoken", Description = "Get Items")]
        public async Task<SelectResponse<List<Option>>> ItemsAutoCompleteAsync(SelectRequest request, string term, string authtoken)
        {
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = request.Filter();
            // The literal "undefined" is treated the same as an empty term, so no name condition
            // is added and the caller's filter is used as is.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                exp &= Exp.Like(Item.Property.ItemName.ToString(), term);
                request.Filter(exp);
            }
            SelectResponse<List<Item>> list = await GetListAsync<Item>(request);
            List<Option> options = new List<Option>();
            // With no matches the list holds a single "No item found" option whose value is "0",
            // so the response never comes back empty; the item id goes in as the third Option
            // argument and PackCount as the fourth.
            if (list.Result.Count() > 0)
                options = list.Result.Select(obj => new Option(obj.ItemName, obj.ItemName, obj.ItemId.ToString(),obj.PackCount.ToString())).ToList();
            else
            {
                options.Add(new Option("No item found", "", "0"));

            }
            var dt = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };

            var responseResult = dt;
            return responseResult;
        }

        [SelectMethod(ModuleName = "items", MethodName = "itemsautocompletewithuom", AppName = "transact", PackageName = "galmelio", UniqueName = "galmelio_transact_items_itemsautocompletewithuom", ApiName = "Get Items AutoComplete With UOM", ParamName1 = "term", ParamName2 = "authtoken", Description = "Get Items AutoComplete With UOM")]
        public async Task<SelectResponse<List<Option>>> ItemsAutoCompleteWithUOMAsync(SelectRequest request, string term, string authtoken)
        {
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = request.Filter();
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                exp &= Exp.Like(Item.Property.ItemName.ToString(), term);
                request.Filter(exp);
            }
            SelectResponse<List<Item>> list = await GetListAsync<Item>(request);
            List<Option> options = new List<Option>();
            // Unlike ItemsAutoCompleteAsync, no placeholder is added here, so no matches gives an
            // empty Result with TotalRecords 0; labels read as name plus unit, such as "Bolt
            // (Box)".
            if (list.Result.Count() > 0)
                options = list.Result.Select(obj => new Option(obj.ItemName+" ("+obj.UnitName+")", obj.ItemName + " (" + obj.UnitName + ")", obj.ItemId.ToString(), obj.PackCount.ToString())).ToList();

            var dt = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };

            var responseResult = dt;
            return responseResult;
        }

        [SelectMethod(ModuleName = "items", MethodName = "getitems", AppName = "transact", PackageName = "unibase", UniqueName = "unibase_platform_forms_Getitems", ApiName = "Get Items by Lob", ParamName1 = "itemids", ParamName2 = "lobid", ParamName3 = "term", ParamName4 = "authtoken", Description = "Get Items by Lob")]
        public async Task<SelectResponse<List<Option>>> AutoItemsAsync(SelectRequest request, string itemids, long lobid, string term, string authtoken)
        {
            try
            {
                IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
                Exp exp = request.Filter();
                if (!string.IsNullOrEmpty(term) && term != "undefined")
                {
                    // Spaces are stripped before matching, so "ab c" is searched as "abc" against
                    // item name, SKU and part number, and a hit on any one of the three is enough.
                    term = term.Replace(" ", "");
                    var name = Exp.Like(Item.Property.ItemName.ToString(), term);
                    var skus = Exp.Like(Item.Property.SKU.ToString(), term);
                    var partno = Exp.Like(Item.Property.PartNo.ToString(), term);
                    exp &= Exp.Or(Exp.Or(name, skus), partno);
                }
                List<int> itemTypeIds = new List<int>();
                itemTypeIds.Add(1);
                itemTypeIds.Add(2);
                // Only item type ids 1 and 2 with StatusId 1 are offered.
                exp &= Exp.In(Item.Property.ItemTypeId.ToString(), itemTypeIds);
                exp &= Exp.Eq("StatusId", 1);
                // A lone "," means nothing to exclude; otherwise empty pieces are dropped and the
                // rest parsed as longs, so "5,9," excludes items 5 and 9 through a NOT IN
                // condition, and a non-numeric piece makes long.Parse throw.
                if (itemids != ",")
                {
                    string[] _ItemIds = itemids.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                    long[] ItemIds = _ItemIds.Select(long.Parse).ToArray();
                    exp &= !Exp.In(Item.Property.ItemId.ToString(), ItemIds);
                }
                string typeProperty = Item.Property.CanSellable.ToString();

                exp &= (Exp.Eq(typeProperty, true));
                request.Filter(exp);
                // Paging is set to (0, 10) so the suggestion list is bounded by that page rather
                // than the whole match set.
                request.SetPaging(0, 10);
                // Goes through the LobId overload, which ANDs LobId = lobid onto the filter built
                // above before querying.
                var entities = await _itemManager.GetItemsAsync(request, lobid);
                List<Item> ItemList = new List<Item>();
                if (entities.Result.Count > 0)
                {
                    ItemList = entities.Result;
                }
                List<Option> options = new List<Option>();
                if (entities.Result.Count() > 0)
                {
                    // PartNo is rewritten on the fetched entities: empty or null becomes "",
                    // anything else gets a " - " prefix, so ItemName "Bolt", SKU "B1", PartNo "P7"
                    // gives the label "Bolt (B1)  - P7" and a blank part number leaves "Bolt (B1)
                    // ".
                    ItemList.FindAll(x => x.PartNo == "" || x.PartNo == null).ForEach(x => x.PartNo = "");
                    ItemList.FindAll(x => x.PartNo != "" && x.PartNo != null).ForEach(x => x.PartNo = " - " + x.PartNo);
                    options = ItemList.Select(obj => new Option(obj.ItemName + " (" + obj.SKU + ") " + obj.PartNo, obj.ItemName + " (" + obj.SKU + ") " + obj.PartNo, obj.ItemId.ToString())).ToList();
                }
                else
                {
                    // The fallback option has an empty value, unlike the "0" used by
                    // ItemsAutoCompleteAsync.
                    options.Add(new Option("No item found","No item found", ""));

                }
                var dt = new SelectResponse<List<Option>>
                {

                    Result = options,
                    TotalRecords = options.Count
                };

                var responseResult = dt;
                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [SelectMethod(ModuleName = "items", MethodName = "getitem", AppName = "transact", PackageName = "unibase", UniqueName = "unibase_transact_items_getitem", ApiName = "Get Items by Id", ParamName1 = "itemid", Description = "Get Items by id")]
        public async Task<SelectResponse<Item>> GetItemAsync(SelectRequest request, long itemid)
        {            
            Exp exp = Exp.Eq(Item.Property.ItemId.ToString(), itemid);

            // The id condition is ANDed onto an existing filter, or used alone when the request
            // has none, and GetSingleAsync returns one item.
            exp = request.Filter() == null ? exp : request.Filter() & exp;

            request.Filter(exp);

            return await GetSingleAsync<Item>(request);
        }

        public async Task<SelectResponse<List<Item>>> GetItemsAsync(SelectRequest request, string ItemIds)
        {
            SelectResponse<List<Item>> ItemsInfo = new SelectResponse<List<Item>>();
            // Empty pieces are dropped, so ",," yields no ids; in that case no query runs and a
            // new, unfilled response is returned.
            string[] ItemIds_array = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (ItemIds_array.Length > 0)
            {
                // Each piece must parse as a long, otherwise long.Parse throws before any query is
                // made.
                var Item_Ids = Array.ConvertAll(ItemIds_array, delegate (string s) { return long.Parse(s); });
                Exp exp = Exp.In(Item.Property.ItemId.ToString(), Item_Ids);
                exp = request.Filter() == null ? exp : request.Filter() & exp;
                request.Filter(exp);
                ItemsInfo = await GetListAsync<Item>(request);
            }
            return ItemsInfo;
        }

        public async Task<SelectResponse<List<Item>>> GetItemsbySKUsAsync(SelectRequest request, string SKUs)
        {
            SelectResponse<List<Item>> ItemsInfo = new SelectResponse<List<Item>>();
            // SKUs are matched as strings without parsing; as with ids, an input with no non-empty
            // pieces skips the query and returns an unfilled response.
            string[] SKUs_array = SKUs.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            if (SKUs_array.Length > 0 )
            {

                Exp exp = Exp.In(Item.Property.SKU.ToString(), SKUs_array);
                exp = request.Filter() == null ? exp : request.Filter() & exp;
                request.Filter(exp);
                ItemsInfo = await GetListAsync<Item>(request);
            }
            return ItemsInfo;
        }
        [SelectMethod(ModuleName = "items", MethodName = "itemautocompletebyinventorytype", AppName = "transact", PackageName = "galmelio", UniqueName = "unibase_transact_items_Autocompletebyinventory", ApiName = "Get Items by inventorytypeid", ParamName1 = "inventorytypeid", ParamName2 = "lobid", ParamName3 = "invoicetypeid", ParamName4 = "term", ParamName5 = "authtoken", Description = "Get Items by inventorytypeid")]
        public async Task<SelectResponse<List<Option>>> AutoItemsByInventoryTypeAsync(SelectRequest request, int inventorytypeid, long lobid, int invoicetypeid, string term, string authtoken)
        {
            try
            {
                Exp exp = request.Filter();
                exp &= Exp.Eq("statusid", 1);
                if (!string.IsNullOrEmpty(term) && term != "undefined")
                    exp = Exp.Like(Item.Property.PartNo.ToString(), term);

                exp &= Exp.Eq(Item.Property.ItemTypeId.ToString(), inventorytypeid);

                // Invoice type ids 1, 3 and 7 select items with origin 1 or 3 that are sellable;
                // every other invoice type selects origin 2 or 3 and buyable, so origin 3 items
                // can appear in both cases.
                if (invoicetypeid == 1 || invoicetypeid == 3 || invoicetypeid == 7)
                {
                    exp &= Exp.In(Item.Property.OriginId.ToString(), new long[] { 1, 3 });
                    exp &= Exp.Eq(Item.Property.CanSellable.ToString(), true);
                }
                else
                {
                    exp &= Exp.In(Item.Property.OriginId.ToString(), new long[] { 2, 3 });
                    exp &= Exp.Eq(Item.Property.CanBuyable.ToString(), true);
                }

                // A lobid of 0 leaves the business line unrestricted.
                if (lobid != 0)
                    exp &= Exp.Eq(Item.Property.LobId.ToString(), lobid);

                exp &= Exp.Eq(Item.Property.StatusId.ToString(), 1);
                request.Filter(exp);
                request.SetPaging(0, 10);
                SelectResponse<List<Item>> items = await GetListAsync<Item>(request);
                List<Option> options = new List<Option>();

                if (items.Result.Count() > 0)
                {
                    // The fourth Option argument joins DefaultPercent and DefaultValue with " : ",
                    // for example "5 : 100".
                    options = items.Result.Select(obj => new Option(obj.ItemName + " (" + obj.SKU + ") " + obj.PartNo, obj.ItemName + " (" + obj.SKU + ") " + obj.PartNo, obj.ItemId.ToString(),obj.DefaultPercent.ToString()+" : "+ obj.DefaultValue.ToString())).ToList();
                    // A "Create New" option with value "-1" is appended whether or not items
                    // matched, so the list always has at least one entry and its count is the
                    // match count plus one.
                    options.Add(new Option("Create New", "Create New", "-1"));
                }
                else
                {
                    options.Add(new Option("Create New", "Create New", "-1"));

                }

                var dt = new SelectResponse<List<Option>>
                {

                    Result = options,
                    TotalRecords = options.Count
                };

                var responseResult = dt;
                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
