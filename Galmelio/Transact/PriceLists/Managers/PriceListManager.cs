/*
 * Reads items, price lists, price values and custom prices through the base manager's filtered
 * select helpers, builds a paged grid of price values for one price list, and saves a price list
 * with its values and custom prices. The grid method loads the price list, adds an optional search
 * filter, gets rows from GetPriceValuesAsync's SQL join, and then looks up each row's item name
 * and a packed custom-price string. Most lookups AND their conditions onto the filter already on
 * the request passed in and write it back, so reusing a request carries earlier conditions
 * forward. Saving copies the incoming model into request objects and passes them to
 * SavePriceListAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Providers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Galmelio.Transact.PriceLists;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Core.Helpers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Data.Sorting;
using System.Web;

namespace Galmelio.Transact.PriceLists.Managers
{
    partial class PriceListManager : BaseManager, IPriceListManager
    {
        public async Task<SelectResponse<Item>> GetItembyidAsync(SelectRequest request, long ItemId)
        {
            // A fresh request shares only the transaction and identity, so none of the caller's
            // filters narrow this single-item lookup.
            var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            Exp exp = rrequest.Filter();
            exp &= Exp.Eq(Item.Property.ItemId.ToString(), ItemId);
            rrequest.Filter(exp);
            return await GetSingleAsync<Item>(rrequest);
        }

        /// <summary>
        /// Packs one entry per price code, in the order of priceCodes, into a comma-joined string:
        /// "cpid&lt;CustomPriceId&gt;:&lt;PriceValue&gt;" when a custom price exists for that code,
        /// else "cpid:0". For example, codes A and B, where only A has custom price 12 with value
        /// 40.5, give "cpid12:40.5,cpid:0".
        /// </summary>
        private async Task<string> GetCustomPricesAsync(SelectRequest req, long itemId, long priceListId, List<PriceCode> priceCodes, long PriceValueId)
        {
            var SelectRequest = new SelectRequest(null) { Identity = req.Identity };
            string prices = string.Empty;
            var TotalRecords = 0;
            // Passing 0 as the price code fetches every custom price of this price value in one
            // query; matching to codes happens in memory below.
            var customprices = await GetCustomPricesAsync(SelectRequest, itemId, 0, priceListId, PriceValueId);
            foreach (PriceCode priceCode in priceCodes)
            {
                var pricecodeid = priceCode.PriceCodeId;
                // When the lookup returns no list, nothing is appended for any code and the method
                // returns an empty string.
                if (customprices.Result != null)
                {
                    // If several custom prices share a code, only the first one returned is used.
                    var customPrice = customprices.Result.Where(cp => cp.PriceCodeId == pricecodeid).FirstOrDefault();

                    if (customPrice != null)
                        prices += "cpid" + customPrice.CustomPriceId + ":" + customPrice.PriceValue + ",";
                    else
                    {
                        prices += "cpid:0,";
                    }
                }
            }
            // Removes the trailing comma left by the loop.
            return prices.TrimEnd(',').Trim();
        }

        public async Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest request, long ItemId, long PriceCodeId, long PriceListId, long PriceValueId)
        {
            // A zero price value id returns an empty response without querying.
            if (PriceValueId == 0)
                return new SelectResponse<List<CustomPrice>>();
            Exp exp = request.Filter();
            // A price code of 0 means the filter matches any code.
            if (PriceCodeId != 0) exp &= Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);        
            exp &= Exp.Eq(CustomPrice.Property.PriceValueId.ToString(), PriceValueId);
            request.Filter(exp);    
            return await GetListAsync<CustomPrice>(request);
        }

        public async Task<SelectResponse<CustomPrice>> GetCustomPriceAsync(SelectRequest srequest, long CustomPriceId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(CustomPrice.Property.CustomPriceId.ToString(), CustomPriceId);
            srequest.Filter(exp);
            var res = await GetSingleAsync<CustomPrice>(srequest);
            return res;
        }


        /// <summary>
        /// Zero ItemId or PriceCodeId leaves that column unfiltered; a zero PriceValueId returns an
        /// empty response without querying. GetSingleAsync returns one match even when the
        /// remaining conditions match several rows.
        /// </summary>
        public async Task<SelectResponse<CustomPrice>> GetCustomPriceAsync(SelectRequest request, long ItemId, long PriceCodeId, long PriceListId, long PriceValueId)
        {
            if (PriceValueId == 0) 
                return new SelectResponse<CustomPrice>();
            Exp exp = request.Filter();
            if (ItemId != 0) exp &= Exp.Eq(CustomPrice.Property.ItemId.ToString(), ItemId);
            if (PriceCodeId != 0) exp &= Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);
            exp &= Exp.Eq(CustomPrice.Property.PriceValueId.ToString(), PriceValueId);
            request.Filter(exp);
          
            var res = await GetSingleAsync<CustomPrice>(request);
            return res;
            
        }
        public async Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest srequest, string CustomPriceIds)
        {
            // Empty segments are dropped, so "3,,7," yields ids 3 and 7; a segment that is not a
            // number makes long.Parse throw FormatException.
            string[] Items = CustomPriceIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            Int64[] CustomPrice_Ids = Array.ConvertAll<string, Int64>(Items, long.Parse);
            Exp exp = srequest.Filter();
            exp &= Exp.In(CustomPrice.Property.CustomPriceId.ToString(), CustomPrice_Ids);
            srequest.Filter(exp);
            return await GetListAsync<CustomPrice>(srequest);
        }


        /// <summary>
        /// Applies the same price value and optional price code filter as the long-id overload and
        /// returns every match.
        /// </summary>
        public async Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest request, string ItemIds, long PriceCodeId, long PriceListId, long PriceValueId)
        {
            if (PriceValueId == 0) return new SelectResponse<List<CustomPrice>>();
            Exp exp = request.Filter();
            if (PriceCodeId != 0) exp &= Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);
            exp &= Exp.Eq(CustomPrice.Property.PriceValueId.ToString(), PriceValueId);
            request.Filter(exp);
            return await GetListAsync<CustomPrice>(request);
        }
        public async Task<SelectResponse<List<PriceList>>> GetPriceListsAsync(SelectRequest request)
        {
            return await GetListAsync<PriceList>(request);
        }


        /// <summary>
        /// Exposed as a select endpoint taking id, page, rows and query. Each grid row's Cells
        /// array has a fixed order: price value id, item name, item id, list price, MRP, excise,
        /// packed custom prices, SKU, excise percent, MRP id, price list name, purchase price.
        /// Changing that order shifts what each column shows to anything that reads cells by
        /// position.
        /// </summary>
        [SelectMethod(
      ModuleName = "pricelists",
      MethodName = "pricelistitems",
      UniqueName = "galmelio_transact_pricelists_getpricelists",
      AppName = "transact",
      PackageName = "galmelio",
      ApiName = "get pricevalues",
      Description = "get values by pricelistid",
      ParamName1 = "id",
      ParamName2 = "page",
      ParamName3 = "rows",
      ParamName4 = "query"
      )]
        public async Task<SelectResponse<PriceList.PagedList>> GetValuesForGridAsync(SelectRequest srequest, long Id, int page, int rows , string query)
        {
            var filter = srequest.Filter();
            SelectResponse<PriceList.PagedList>selectres = new SelectResponse<PriceList.PagedList>();
            PriceList.PagedList pagedlist = new PriceList.PagedList();
            SelectResponse<PriceList.PagedList> selectresponrse = new SelectResponse<PriceList.PagedList>();
            var pricelist = await GetPriceListAsync(srequest, Id);
            // An unknown price list returns null, not an empty response.
            if (pricelist.Result == null) return null;
            Exp exp = srequest.Filter();
            // The literal text "null" from the client is treated as no search.
            if (query == "null")
            {
                query = "";
            }
            if (!(String.IsNullOrEmpty(query)))
            {
                // "!25" becomes "%" and is then URL-decoded, so it can reach the Like filter as a
                // wildcard. When two hex digits follow it, however, UrlDecode reads the pair as an
                // escape instead.
                query = query.Replace("!25", "%");
                query = HttpUtility.UrlDecode(query);

                // The three Like tests are ORed together, and that group is ANDed onto the
                // existing filter, so a row matches on name, SKU or internal name.
                exp &= Exp.Like(Item.Property.ItemName.ToString(), query) | Exp.Like(Item.Property.SKU.ToString(), query) | Exp.Like(Item.Property.InternalName.ToString(), query);
                // Writing the filter back also changes srequest, so the price-code lookup below
                // runs with the search filter attached.
                srequest.Filter(exp);
            }
            // Paging goes on a separate request so that page and size apply only to the price
            // value query. exp carries over, with the search terms when a query was given.
            var Request = new SelectRequest() { Identity = srequest.Identity };
            Request.GetSettings().PageIndex = page;
            Request.GetSettings().PageSize = rows;
            Request.Filter(exp);
            var lobid = pricelist.Result.LobId;
            Request.SetPaging(page, rows);
            var list = await GetPriceValuesAsync(Request, Id);
            // Price codes are chosen by the price list's line of business, so every row gets one
            // packed entry per code of that LobId.
            var s = await GetPriceCodesAsync(srequest, lobid);
            var pricecodes = s;
            // Each row blocks on .Result for two further lookups, its item name and its custom
            // prices, so one page costs two extra queries per row. The item name is also written
            // back onto the entity.
            var resultrows = list.Result.Select(entity => new PriceList.PagedRow()
            {
                Id = entity.PriceValueId,
                Cells = new[]
                          {
                             entity.PriceValueId.ToString(),
                             entity.ItemName =  GetItemAsync(Request,entity.ItemId).Result,
                             entity.ItemId.ToString(),
                             entity.ListPrice.ToString(),
                             entity.Mrp.ToString(),
                             entity.Excise .ToString(),
                             GetCustomPricesAsync(Request, entity.ItemId, Id, pricecodes.Result, entity.PriceValueId).Result,  // custompricevalue
                             entity.SKU,
                             entity.ExcisePercent.ToString(),
                             entity.MrpId.ToString(),
                             entity.PriceListName,
                             entity.PurchasePrice.ToString()

                }
            }).ToList();
            pagedlist._rows = resultrows;
            // The total comes from the price value query's count, so the grid pages over all
            // matches rather than just this page.
            pagedlist._totalRecords = Convert.ToInt32(list.TotalRecords);

             selectres.Result = pagedlist;
        return selectres;
        }

        /// <summary>
        /// Lists the active items of the price list's line of business, excluding inventory types
        /// 5, 6 and 7, left-joined to this list's price values together with their MRP and the
        /// list's average price. COALESCE turns missing price data into zeros, so an item with no
        /// price value still appears, with zero ids and prices.
        /// </summary>
        public async Task<SelectResponse<List<PriceValue>>> GetPriceValuesAsync(SelectRequest srequest, long PriceListId)
        {
            // The copy is used only to load the price list; sorting, counting and the JSON query
            // below run on srequest itself.
            var request = SelectRequest.FromRequest(srequest);
            request.Filter(request.Filter());
            var pricelist = await GetPriceListAsync(request, PriceListId);
            int[] InventoryTypes = new int[] { 5,6,7};
            Select sqlstring = new Select("GalmelioTransact_Items").InnerJoin("galmeliotransact_products", Exp.EqColumns("galmeliotransact_products.productid", "GalmelioTransact_Items.productid")).LeftOuterJoin(
            "(select GalmelioTransact_PriceValues.*,galmeliotransact_mrps.mrp as mr,galmeliotransact_pricelists.averageprice from GalmelioTransact_PriceValues "
            + " inner join galmeliotransact_pricelists "
            + " on galmeliotransact_pricelists.pricelistid = GalmelioTransact_PriceValues.pricelistid "
            + " left join galmeliotransact_mrps on galmeliotransact_mrps.mrpid = GalmelioTransact_PriceValues.mrpid "
            + " where GalmelioTransact_PriceValues.pricelistid = " + PriceListId + ")t", Exp.EqColumns("galmeliotransact_items.itemid", "t.itemid"))
            .Where("galmeliotransact_products.lobid", pricelist.Result.LobId).Where("GalmelioTransact_Items.statusid",1)
            .Where(!Exp.In("inventorytypeid",InventoryTypes))
           .Columns("GalmelioTransact_Items.statusid as stat,COALESCE(t.pricevalueid,0) as pricevalueid,COALESCE(t.pricelistid,0) as pricelistid,COALESCE(t.listprice, 0) as listprice, COALESCE(t.purchaseprice, 0) as purchaseprice, COALESCE(GalmelioTransact_Items.itemid, 0) as itemid,COALESCE(t.pricestatusid, 0) as pricestatusid, COALESCE(t.excise, 0) as excise, GalmelioTransact_Items.itemname, GalmelioTransact_Items.sku, COALESCE(t.excisepercent, 0) as excisepercent, COALESCE(t.averageprice, 0) as averageprice, GalmelioTransact_Items.tenantid,COALESCE(t.mr, 0) as mrp, COALESCE(t.mrpid, 0) as mrpid, GalmelioTransact_Items.versionguid, GalmelioTransact_Items.createdby, GalmelioTransact_Items.lastupdatedby, GalmelioTransact_Items.createddate, GalmelioTransact_Items.lastupdateddate, GalmelioTransact_Items.ownerid, GalmelioTransact_Items.latid, GalmelioTransact_Items.lngid, GalmelioTransact_Items.statusid, GalmelioTransact_Items.sourceid, GalmelioTransact_Items.internalname");

            List<PriceValue> returnlist = new List<PriceValue>();
            // Sorting by item id and then MRP id keeps each item's rows adjacent, one row per MRP.
            srequest.SortBy(new SortList() { new Sort("itemid,mrpid", SortOrder.Ascending) });
            srequest.EnableCount(true);
            var options = new SelectOptions()
            {
                Parameters = sqlstring.GetParameters(SqlDialect.Default()),
                Query = sqlstring.ToString() + "   and galmeliotransact_items.statusid=1",
                __TableName = "",
                DefaultSort = "itemid,mrpid"
            };
            var result = new List<PriceValue>();
            var data = await GetJsonAsync(srequest, "", options);
            // Empty data leaves the result as an empty list, so the response carries no rows.
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = JsonHelper.DeserializeJson<List<PriceValue>>(data.Result.Data);

            // Every group has at least one row, so item[0] always exists and gives the item-level
            // fields.
            var groupedCustomerList = (from u in result
                        group u by u.ItemId into grp
                        select grp.ToList()).ToList();
            foreach(var item in groupedCustomerList)
            {
                long itemid = item[0].ItemId;
                string sku = item[0].SKU;
                // A row with a zero list id or value id is the left join's placeholder for an item
                // without a price. An item priced at two MRPs yields two entries; an unpriced item
                // falls to the else branch.
                var values = item.Where(x => x.ItemId == itemid && x.PriceListId != 0 && x.PriceValueId != 0).ToList();
                if(values.Count > 0)
                {
                    foreach (var value in values)
                    {
                        PriceValue valInfo = new PriceValue();
                        valInfo.ItemId = itemid;
                        valInfo.PriceListId = PriceListId;
                        valInfo.SKU = sku;
                        valInfo.ItemName = item[0].ItemName;
                        if (value == null)
                        {
                            valInfo.PriceValueId = 0; valInfo.ListPrice = 0; valInfo.Mrp = 0; valInfo.Excise = 0; valInfo.ExcisePercent = 0;
                        }
                        else
                        {
                            var selectedValue = value;
                            valInfo.ListPrice = selectedValue.ListPrice;
                            valInfo.PurchasePrice = selectedValue.PurchasePrice;
                            valInfo.Mrp = selectedValue.Mrp;
                            valInfo.PriceValueId = selectedValue.PriceValueId;
                            valInfo.Excise = selectedValue.Excise;
                            valInfo.ExcisePercent = selectedValue.ExcisePercent;
                            valInfo.MrpId = selectedValue.MrpId;
                        }
                        returnlist.Add(valInfo);
                    }
                }
                else
                {
                    // The placeholder keeps default prices and a zero PriceValueId; the
                    // custom-price lookup returns an empty response for that zero id.
                    PriceValue valInfo = new PriceValue();
                    valInfo.ItemId = itemid;
                    valInfo.PriceListId = PriceListId;
                    valInfo.SKU = sku;
                    valInfo.ItemName = item[0].ItemName;
                    returnlist.Add(valInfo);
                }
            }           
            var returndata = new SelectResponse<List<PriceValue>>();
            returndata.Result = returnlist;
            // Taken from the count enabled on srequest, not from returnlist.
            returndata.TotalRecords = Convert.ToInt64(data.TotalRecords);
            return returndata;
        }
        public async Task<SelectResponse<List<Item>>> GetItemsByLobAsync(SelectRequest request, long LobId)
        {
            Exp exp = request.Filter();
            // The caller's existing filter stays, narrowed to the given line of business.
            exp &= Exp.Eq(Item.Property.LobId.ToString(), LobId);
            request.Filter(exp);
            var objlist = await GetListAsync<Item>(request);
            return objlist;
        }

        /// <summary>
        /// Exposed as the save-price-list action. It maps the posted model into request objects and
        /// delegates the write to SavePriceListAsync within the caller's transaction.
        /// </summary>
        [ActionMethod(
        ModuleName = "pricelists",
        MethodName = "savepricelist",
        UniqueName = "galmelio_transact_pricevalues_save",
        AppName = "transact",
        PackageName = "galmelio",
        ApiName = "Save pricelist data",
        Description = "save pricelist data")]
        public async Task<ActionResponse> SavePriceListDataAsync(ActionRequest request, Requests.PriceList model)
        {
            // The lookup shares the action's transaction, so it reads within the same unit of work
            // as the save.
            var SelectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var pricelistdata = await GetPriceListAsync(SelectRequest, model.PriceListId);
            // The stored date is kept, so a date sent by the client is ignored on save; a new list
            // (none stored yet) takes the date sent.
            model.PriceListDate = pricelistdata.Result?.PriceListDate ?? model.PriceListDate;
            Requests.PriceList Info = new Requests.PriceList() { PriceListId = model.PriceListId, PriceListName = model.PriceListName, IsDefault = model.IsDefault, PriceListDate = model.PriceListDate, LobId = model.LobId, AveragePrice = model.AveragePrice };


            List<Requests.PriceValue> valuelist = null;
            // When no price values are posted, valuelist stays null rather than empty, and that
            // null is what reaches the save.
            if (model.PriceValues != null)
            {
                valuelist = new List<Requests.PriceValue>();
                foreach (Infos.PriceValue value in model.PriceValues)
                {
                    Requests.PriceValue valInfo = new Requests.PriceValue() { PriceValueId = value.PriceValueId, ItemId = value.ItemId, ListPrice = value.ListPrice, Mrp = value.Mrp, Excise = value.Excise, ExcisePercent = value.ExcisePercent, MrpId = value.MrpId, PurchasePrice = value.PurchasePrice };
                    valuelist.Add(valInfo);
                }
            }

            Info.valuelist = valuelist;
            List<Requests.CustomPrice> customPriceslist = null;
            if (model.CustomPrices != null)
            {
                customPriceslist = new List<Requests.CustomPrice>();
                foreach (Infos.CustomPrice customPrice in model.CustomPrices)
                {
                    // Each posted custom price must carry PriceCode and PriceList objects; a null
                    // one throws NullReferenceException here before anything is saved.
                    Requests.CustomPrice customPriceInfo = new Requests.CustomPrice() { CustomPriceId = customPrice.CustomPriceId, ItemId = customPrice.ItemId, PriceCodeId = customPrice.PriceCode.PriceCodeId, PriceListId = customPrice.PriceList.PriceListId, PriceValue = customPrice.PriceValue, PriceValueId = customPrice.PriceValueId ,MrpId = customPrice.MrpId};
                    customPriceslist.Add(customPriceInfo);
                }
            }


            Info.custpricelist = customPriceslist;
            ActionResponse<PriceList> result = await SavePriceListAsync(request, Info);
            // Both outcomes return the save response, so the caller receives its status.
            if (result.Status == ResponseStatus.Exists)
            {
                return result;
            }
            return result;

        }
        
    }
}
