/*
 * Looks up item prices, starting from the latest list prices in price lists and then adjusting
 * them by a price code. A non-itemwise code applies a percentage plus a fixed amount to the list
 * price, and an itemwise code takes per-item custom price rows instead. The default-price methods
 * first fetch the latest list price or prices, then fetch the price code only when its id is
 * non-zero, and pick one of three outcomes from that. Comma-separated item id strings are parsed
 * into long arrays and used in IN filters. Filters and sorts go through the caller's SelectRequest
 * before it is handed to the base manager, so a request reused across calls carries them along.
 */
using Unibase.Platform.DataSources.Attributes;
using System;
using System.Web;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using System.Threading.Tasks;
using Unibase.Dependency;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Automation.Infos;

namespace Galmelio.Transact.PriceLists.Managers
{
    partial class PriceListManager:BaseManager, IPriceListManager
    {
		/// <summary>
		/// Exposes the method as a select API; the four ParamName entries map, in order, to
		/// ItemIds, LobId, ProductId and ItemGroupId.
		/// </summary>
		[SelectMethod(ApiName ="get Latest Prices By ItemGroupId", AppName = "transact", Description = "get Latest Prices By ItemGroupId", UniqueName = "unibase_transact__Pricelist_getLatestPricesByItemGroupId", MethodName = "getlatestpricesbyitemgroupid", ModuleName = "pricelists", PackageName = "galmelio", ParamName1 = "itemids", ParamName2 = "lobid", ParamName3 = "productid", ParamName4 = "itemgroupid")]
        public async Task<SelectResponse<List<PriceValue>>> GetLatestPricesByItemGroupIdAsync(SelectRequest srequest, string ItemIds, long LobId, long ProductId, long ItemGroupId)
        {
            // Result starts as an empty list, so an empty query result gives callers an empty list
            // rather than null.
            SelectResponse<List<PriceValue>> PriceValuesInfo = new SelectResponse<List<PriceValue>>();
            PriceValuesInfo.Result = new List<PriceValue>();

            Exp exp = srequest.Filter();
            // An ItemGroupId of 0 selects by the explicit item ids; any other value selects by the
            // product's item group and ignores ItemIds.
            if (ItemGroupId == 0)
            {
                // Empty entries are dropped, so "3,,7," becomes [3, 7]; a non-numeric entry makes
                // Convert.ToInt64 throw FormatException.
                string[] Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                long[] Item_Ids = Array.ConvertAll(Items, Convert.ToInt64);

                exp = Exp.In("pv.itemid", Item_Ids);
            }
            else
            {
                exp = Exp.Eq("p.itemgroupid", ItemGroupId);
            }

            // A LobId of 0 adds no condition on pl.lobid.
            if (LobId != 0)
            {
                exp = exp & Exp.Eq("pl.lobid", LobId);
            }

            // Rows kept are non-points prices in price lists with status 1, dated no later than
            // the current UTC time, with a non-zero list price. Several price lists can match, so
            // one item can appear in more than one row.
            exp = exp & Exp.Eq("ispoints", false);
            exp = exp & Exp.Eq("pl.statusid", 1);
            exp = exp & Exp.Le("pl.pricelistdate", DateTime.UtcNow);
            exp = exp & !Exp.Eq("pv.listprice", 0);

            string[] Cols = new string[] { "pl.pricelistid", "pv.listprice", "pv.itemid", "pl.pricelistdate", "pl.pricelistname" };

            // Inner joins drop any price value whose price list, lob, item or product row has no
            // match.
            Select select_Qry = new Select()
                                .From("GalmelioTransact_Pricelists pl")
                                .InnerJoin("Galmeliocmn_Lobs l", Exp.EqColumns("pl.lobid", "l.lobid"))
                                .InnerJoin("GalmelioTransact_PriceValues pv", Exp.EqColumns("pv.pricelistid", "pl.pricelistid"))
                                .InnerJoin("GalmelioTransact_Items i", Exp.EqColumns("i.itemid", "pv.itemid"))
                                .InnerJoin("GalmelioTransact_products p", Exp.EqColumns("p.productid", "i.productid"))
                                .Columns(Cols)
                                .Where(exp);



            string Sql = select_Qry.ToString();
            // Newest price lists come first; the sort is placed on the request that GetJsonAsync
            // receives.
            srequest.SortBy(new SortList() { new Sort("pricelistdate", SortOrder.Descending) });
            // The builder's SQL text and its bound parameters are passed as a raw query, so no
            // table name is given.
            var options = new SelectOptions()
            {
                DefaultSort = "pricelistdate",
                Parameters = select_Qry.GetParameters(SqlDialect.Default()),
                Query = Sql.ToString(),
                __TableName = ""
            };
            var ItemsList_Json = await base.GetJsonAsync(srequest, "", options);
            // An empty data string skips deserialization and leaves the empty list in place.
            if (ItemsList_Json.Result.Data != "")
            {
                List<PriceValue> infoList = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<PriceValue>>(ItemsList_Json.Result.Data);
                PriceValuesInfo.Result.AddRange(infoList);
            }
            return PriceValuesInfo;

        }
        /// <summary>
        /// Returns "price,pricelistid" as one string; "0,0" means no latest price value was found,
        /// or an itemwise code had no custom price.
        /// </summary>
        public async Task<string> GetDefaultPriceDetailAsync(SelectRequest srequest, long ItemId, long MrpId, long PriceCodeId)
        {
            var valueInfo = await GetLatestPriceValueAsync(srequest, ItemId, MrpId);
            if (valueInfo.Result == null)
                return "0,0";
            SelectResponse<PriceCode> pricecode = new SelectResponse<PriceCode>();
            if (PriceCodeId != 0)
                pricecode = await GetPriceCodeAsync(srequest, PriceCodeId);
            // Result is null either when PriceCodeId is 0, because the response was only
            // constructed, or when the lookup found no code; the list price is then returned
            // unchanged.
            if (pricecode.Result == null)
            {
                return (valueInfo.Result.ListPrice + "," + (valueInfo.Result.PriceListId)).ToString();
            }
            else if (!pricecode.Result.IsItemwise)
            {
                // Percentage 10, list price 200 and fixed value 5 give 10*200/100 + 200 + 5 = 225,
                // returned as "225,<pricelistid>".
                return (((pricecode.Result.Percentage * valueInfo.Result.ListPrice) / 100 + valueInfo.Result.ListPrice + pricecode.Result.FixedValue) + "," + (valueInfo.Result.PriceListId)).ToString();
            }
            else
            {
                // For an itemwise code the list price is not used; the custom price row supplies
                // both the value and the price list id.
                var cpInfo = await GetCustomPriceAsync(srequest, ItemId, MrpId, PriceCodeId);
                if (cpInfo.Result == null)
                    return "0,0";
                return cpInfo.Result != null ? cpInfo.Result.PriceValue.ToString() + "," + (cpInfo.Result.PriceListId).ToString() : "0,0";
            }
        }
        public async Task<SelectResponse<List<DefaultPrice>>> GetDefaultPriceDetailsAsync(SelectRequest srequest, string ItemIds, long MrpId, long PriceCodeId)
        {
            // Forwards with Type 0.
            return await GetDefaultPriceDetailsAsync(srequest, ItemIds, MrpId, PriceCodeId, 0);
        }
        public async Task<SelectResponse<List<DefaultPrice>>> GetDefaultPriceDetailsAsync(SelectRequest srequest, string ItemIds, long MrpId, long PriceCodeId, int Type)
        {
            // The fourth argument is passed as 0 and Type is passed through unchanged.
            var valueInfo = await GetLatestPricesAsync(srequest, ItemIds, MrpId, 0, Type);
            if (valueInfo.Result == null)
                return new SelectResponse<List<DefaultPrice>>();
            SelectResponse<PriceCode> pricecode = new SelectResponse<PriceCode>();
            if (PriceCodeId != 0)
                pricecode = await GetPriceCodeAsync(srequest, PriceCodeId);
            List<DefaultPrice> List = new List<DefaultPrice>();
            // Follows the same three cases as the single-item version, applied to each latest
            // price row.
            if (pricecode.Result == null)
            {

                for (int i = 0; i < valueInfo.Result.Count; i++)
                {
                    DefaultPrice model = new DefaultPrice
                    {
                        ItemId = valueInfo.Result[i].ItemId,
                        UnitPrice = valueInfo.Result[i].ListPrice,
                        PriceListId = valueInfo.Result[i].PriceListId,
                        PriceListName = valueInfo.Result[i].PriceListName
                    };
                    List.Add(model);
                }
                return new SelectResponse<List<DefaultPrice>> { Result = List };
            }
            else if (!pricecode.Result.IsItemwise)
            {
                // Entries built in this branch do not set PriceListName, so it keeps its default
                // value.
                for (int i = 0; i < valueInfo.Result.Count; i++)
                {
                    decimal value = ((pricecode.Result.Percentage * valueInfo.Result[i].ListPrice) / 100 + valueInfo.Result[i].ListPrice + pricecode.Result.FixedValue);
                    DefaultPrice model = new DefaultPrice
                    {
                        ItemId = valueInfo.Result[i].ItemId,
                        UnitPrice = value,
                        PriceListId = valueInfo.Result[i].PriceListId
                    };
                    List.Add(model);
                }
                return new SelectResponse<List<DefaultPrice>> { Result = List };
            }
            else
            {
                // Output follows the custom price rows, not the list-price rows, so an item
                // without a custom price in the chosen list does not appear.
                var cpInfo = await GetCustomPricesAsync(srequest, ItemIds, MrpId, PriceCodeId);
                if (cpInfo.Result == null)
                    return new SelectResponse<List<DefaultPrice>>();
                for (int i = 0; i < cpInfo.Result.Count; i++)
                {
                    DefaultPrice model = new DefaultPrice
                    {
                        ItemId = cpInfo.Result[i].ItemId,
                        UnitPrice = cpInfo.Result[i].PriceValue,
                        PriceListId = cpInfo.Result[i].PriceListId,
                        PriceListName = cpInfo.Result[i].PriceListName
                    };
                    List.Add(model);
                }
                return new SelectResponse<List<DefaultPrice>> { Result = List };

            }
        }
        public async Task<SelectResponse<PriceCode>> GetPriceCodeAsync(SelectRequest srequest, long PriceCodeId)
        {
            // Sets the request's filter to this one condition before fetching a single row.
            Exp exp = Exp.Eq(PriceCode.Property.PriceCodeId.ToString(), PriceCodeId);
            srequest.Filter(exp);
            return await base.GetSingleAsync<PriceCode>(srequest);
        }
        public async Task<SelectResponse<CustomPrice>> GetCustomPriceAsync(SelectRequest srequest, long ItemId, long MrpId, long PriceCodeId)
        {
            // The custom price must match both the code and the item.
            Exp exp = Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);
            exp = exp & Exp.Eq(CustomPrice.Property.ItemId.ToString(), ItemId);
            // The subquery limits the match to the most recent price list, by pricelistdate, that
            // holds a custom price row for this item; "limit 1" keeps it to at most one id.
            string sql = "select pricelistid from Galmeliotransact_pricelists where pricelistid in";
            if (MrpId == 0)
            {
                sql += " (select pricelistid from Galmeliotransact_customprices where itemid=" + ItemId.ToString() + ") ";
            }
            else
            {
                sql += " (select pricelistid from Galmeliotransact_customprices where itemid=" + ItemId.ToString() + ") ";
            }
            sql += " order by pricelistdate desc limit 1";
            Select select_sql = new Select().FromQuery(sql).AllColumns();
            // The price list id must be one returned by the subquery.
            exp = exp & Exp.In(CustomPrice.Property.PriceListId.ToString(), select_sql);
            srequest.Filter(exp);
            return await base.GetSingleAsync<CustomPrice>(srequest);
        }
        public async Task<SelectResponse<CustomPrice>> GetCustomPricesByItemIdandPriceValueId(SelectRequest srequest, long ItemId, long PriceCodeId, long PriceValueId)
        {
            // First looks for the exact row tied to PriceValueId.
            Exp exp = Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);
            exp = exp & Exp.Eq(CustomPrice.Property.ItemId.ToString(), ItemId);
            exp = exp & Exp.Eq(CustomPrice.Property.PriceValueId.ToString(), PriceValueId);
            srequest.Filter(exp);
            var custompriceinfo = await base.GetSingleAsync<CustomPrice>(srequest);
            // If there is no exact row, falls back to the row marked IsDefault for this item and
            // code, with the newest PriceListDate taken first.
            if (custompriceinfo.Result == null)
            {
                Exp exp1 = Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);
                exp1 = exp1 & Exp.Eq(CustomPrice.Property.ItemId.ToString(), ItemId);
                exp1 = exp1 & Exp.Eq(CustomPrice.Property.IsDefault.ToString(), 1);
                srequest.Filter(exp1);
                srequest.SortBy(new SortList() { new Sort("PriceListDate", SortOrder.Descending) });
                custompriceinfo = await base.GetSingleAsync<CustomPrice>(srequest);
            }
            return custompriceinfo;
        }
        public async Task<SelectResponse<List<CustomPrice>>> GetCustomPricesbyPriceListAsync(SelectRequest request, string ItemIds, long PriceListId, long PriceCodeId)
        {
            // Parsed the same way as elsewhere: empty entries are dropped and non-numeric ones
            // throw.
            string[] Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            long[] Item_Ids = Array.ConvertAll(Items, Convert.ToInt64);
            // Returns every custom price for the code and listed items within one given price
            // list.
            Exp exp = Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);
            exp = exp & Exp.In(CustomPrice.Property.ItemId.ToString(), Item_Ids);
            exp = exp & Exp.Eq(CustomPrice.Property.PriceListId.ToString(), PriceListId);
            request.Filter(exp);
            return await base.GetListAsync<CustomPrice>(request);
        }
        public async Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest srequest, string ItemIds, long MrpId, long PriceCodeId)
        {
            string[] Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            long[] Item_Ids = Array.ConvertAll(Items, Convert.ToInt64);
            Exp exp = Exp.Eq(CustomPrice.Property.PriceCodeId.ToString(), PriceCodeId);
            exp = exp & Exp.In(CustomPrice.Property.ItemId.ToString(), Item_Ids);
            // Selects one price list: the newest active one holding a non-zero custom price for
            // any listed item. All rows for the code and items in that list are returned, so with
            // items 3 and 7, if that list prices only item 3, item 7 is missing.
            string sql = "select pricelistid from Galmeliotransact_pricelists where pricelistid in";
            if (MrpId == 0)
            {
                sql += " (select pricelistid from Galmeliotransact_customprices where itemid in (" + string.Join(",", Item_Ids) + ") and pricevalue != 0) ";
            }
            else
            {
                sql += " (select pricelistid from Galmeliotransact_customprices where itemid in (" + string.Join(",", Item_Ids) + ") and pricevalue != 0)";
            }
            // "statusid = 1" and the ordering apply to the outer price list query.
            sql += " and statusid = 1 order by pricelistdate desc limit 1";
            Select select_sql = new Select().FromQuery(sql).AllColumns();
            exp = exp & Exp.In(CustomPrice.Property.PriceListId.ToString(), select_sql);

            srequest.Filter(exp);
            return await base.GetListAsync<CustomPrice>(srequest);
        }

        public async Task<DataTable> GetItemPriceValuesAsync(SelectRequest srequest, long ItemId, long LobId)
        {
            // Resolves the data context from the container and runs raw parameterized SQL,
            // returning the rows as a DataTable.
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // Joins custom prices, price lists, price codes and items for one item with price
            // status 1, restricted to the single newest price list of the LobId. If that list has
            // no row for the item, the table is empty even when older lists do.
            string sql = "select GalmelioTransact_Items.ItemId,GalmelioTransact_Items.ItemName,GalmelioTransact_PriceLists.PriceListId,GalmelioTransact_PriceLists.PriceListName, GalmelioTransact_PriceLists.PriceListDate,GalmelioTransact_PriceCodes.PriceCodeName,GalmelioTransact_CustomPrices.PriceValue from GalmelioTransact_CustomPrices,GalmelioTransact_PriceLists,GalmelioTransact_PriceCodes,GalmelioTransact_Items where GalmelioTransact_CustomPrices.PriceListId = GalmelioTransact_PriceLists.PriceListId and GalmelioTransact_CustomPrices.PriceCodeId = GalmelioTransact_PriceCodes.PriceCodeId and GalmelioTransact_CustomPrices.ItemId = GalmelioTransact_Items.ItemId and GalmelioTransact_Items.ItemId = @ItemId and GalmelioTransact_CustomPrices.PriceStatusId =@PriceStatusId and GalmelioTransact_PriceLists.PriceListId in (select PriceListId from GalmelioTransact_PriceLists where LobId=@LobId  order by GalmelioTransact_PriceLists.PriceListDate desc limit 1)";
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@ItemId", ItemId));
            parameters.Add(new Parameter("@PriceStatusId", 1));
            parameters.Add(new Parameter("@LobId", LobId));
            var dt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), sql, InstructionType.Text, parameters);
            return dt;
        }
        /// <summary>
        /// Exposes the method as a select API with contactid and lobid as its two parameters.
        /// </summary>
        [SelectMethod(ApiName = "getpricecodebycontact", ParamName1 = "contactid", ParamName2 = "lobid", AppName = "transact", Description = "getpricecodebycontact", UniqueName = "galmelio_transact_pricelist_getpricecodebycontact", MethodName = "getpricecodebycontact", ModuleName = "pricelist", PackageName = "galmelio")]
        public async Task<SelectResponse<PriceCode>> GetPriceCodeByContactAsync(SelectRequest srequest, long ContactId, long LobId)
        {
            PriceCode model = new PriceCode();
            // Adds the non-prospect condition to any filter already on the request and sorts by
            // newest LastUpdatedDate; both lookups below receive these settings through the shared
            // request.
            var exp = srequest.Filter();
            exp = exp & !Exp.Eq(ContactDefault.Property.IsProspect.ToString(), true);
            srequest.Filter(exp);
            srequest.SortBy(new SortList() { new Sort(ContactDefault.Property.LastUpdatedDate.ToString(), SortOrder.Descending) });
            var priceCodeInfo = await GetDefaultPriceCodeAsync(srequest, ContactId, LobId);
            // Both the default code and its rule are required; if either is missing, the result is
            // an empty response whose Result is null.
            if (priceCodeInfo == null || priceCodeInfo.Result == null)
            {
                return new SelectResponse<PriceCode>();
            }
            var priceCodeRule = await GetDefaultPriceCodeRuleAsync(srequest, ContactId, LobId);
            if (priceCodeRule == null || priceCodeRule.Result == null)
                return new SelectResponse<PriceCode>();
            // Id, name and tax inclusivity come from the code, and AdvancePriceCodeId comes from
            // the rule.
            model = new PriceCode
            {
                PriceCodeId = priceCodeInfo.Result.PriceCodeId,
                PriceCodeName = priceCodeInfo.Result.PriceCodeName,
                TaxInclusive = priceCodeInfo.Result.TaxInclusive,
                AdvancePriceCodeId = priceCodeRule.Result.AdvancePriceCodeId
            };
            // TotalRecords is taken from the rule lookup, not the code lookup.
            var data = new SelectResponse<PriceCode> { Result = model, TotalRecords = priceCodeRule.TotalRecords };
            return data;
        }
    }
}
