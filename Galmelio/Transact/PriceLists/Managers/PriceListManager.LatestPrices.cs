/*
 * Saves price values and contact defaults inside request transactions, and looks up the most
 * recent price list, MRP and price values for items. Each save opens a transaction, loads or
 * creates an entity, copies the request fields onto it and saves. It commits or rolls back only
 * when that transaction was started locally, then rereads the saved row through a getter. Each
 * lookup sets a filter and sort on the caller's SelectRequest and takes one row with
 * GetSingleAsync. Several lookups chain on the same request object: first the latest price list,
 * then the value inside it. GetLatestPricesAsync instead runs a hand-built join query and
 * deserializes the JSON rows.
 */
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.Transact.PriceLists.Infos;

using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Data.Expressions;
using Unibase.Security.Principal;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Galmelio.Transact.PriceLists;
namespace Galmelio.Transact.PriceLists.Managers
{
    internal partial class PriceListManager : BaseManager, IPriceListManager
    {
		/// <summary>
		/// Save PriceValue
		/// </summary>
		public async Task<ActionResponse<PriceValue>> SavePriceValueAsync(ActionRequest request, Galmelio.Transact.PriceLists.Requests.PriceValue obj)
        {
            // Shares the caller's transaction and identity, so the reread after saving goes
            // through the same connection context.
            SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // Filled only when the saved row comes back with a nonzero id.
            SelectResponse<Galmelio.Transact.PriceLists.Infos.PriceValue> priceinfo = null;
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                PriceValueEntity pricevalentity = null;

                // A PriceValueId of zero means insert a new row; any other value loads the
                // existing row so it can be updated.
                if (obj.PriceValueId == 0)
                {
                    pricevalentity = new PriceValueEntity();
                    pricevalentity.__IsNewEntity = true;
                }
                else
                    pricevalentity = await BaseManager._repository.GetAsync<PriceValueEntity>(rrequest, obj.PriceValueId);

                pricevalentity.PriceListId = obj.PriceListId;
                pricevalentity.ListPrice = obj.ListPrice;
                pricevalentity.PurchasePrice = obj.PurchasePrice;
                pricevalentity.ItemId = obj.ItemId;
                pricevalentity.MrpId = obj.MrpId;
                pricevalentity.Mrp = obj.Mrp;
                pricevalentity.PriceStatusId = obj.PriceStatusId;
                pricevalentity.Excise = obj.Excise;
                pricevalentity.ExcisePercent = obj.ExcisePercent;
                pricevalentity.PackPrice = obj.PackPrice;
                pricevalentity.PiecePrice = obj.PiecePrice;
                var pricevalentityResponse = await BaseManager._repository.SaveAsync(request, pricevalentity);
                if (pricevalentityResponse.Status != ResponseStatus.Success)
                {
                    // Only the scope that opened the transaction rolls it back or commits it. A
                    // transaction begun by an outer caller is left for that caller to finish.
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    // Returns error code 417 carrying the repository's own message.
                    return ActionResponse<PriceValue>.CreateErrorResponse("417", pricevalentityResponse.Message);
                }

                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                // Rereads the row by price list, item and MRP rather than by id, so the response
                // has the info shape with any fields that lookup adds.
                if (pricevalentityResponse.Result.__Id != 0)
                {
                    priceinfo = await GetPriceValueAsync(rrequest, pricevalentityResponse.Result.PriceListId, pricevalentityResponse.Result.ItemId, pricevalentityResponse.Result.MrpId);
                }
            }
            var sresult = priceinfo.Result;
            // The success message is the same whether the row was inserted or updated.
            ActionResponse<PriceValue> SResult = ActionResponse<PriceValue>.CreateSuccessResponse("Mrp Allocate Succusfully", sresult);
            return SResult;

        }
        /// <summary>
        /// Get Latest Mrp
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "pricelists", MethodName = "getlatestmrp", UniqueName = "galmelio_transact_pricevalues_getlatestmrp", ApiName = "Get Latest Mrp", ParamName1 = "itemid", Description = "Get Latest Mrp")]
        public async Task<SelectResponse<PriceValue>> GetLatestMrpAsync(SelectRequest srequest, long itemid)
        {
            SelectResponse<PriceValue> mrpinfo = new SelectResponse<PriceValue>();       
            // Two steps: find the newest price list holding the item, then the newest value row
            // for the item. If no list is found, the empty response with a null Result is
            // returned.
            SelectResponse<PriceList> PriceListInfo = await GetLatestPriceListAsync(srequest, itemid);
            if (PriceListInfo.Result!=null)
                mrpinfo = await GetLatestMrpAsync(srequest, itemid, PriceListInfo.Result.PriceListId);          
            return mrpinfo;
        }

        public async Task<SelectResponse<PriceList>> GetLatestPriceListAsync(SelectRequest srequest, long ItemId)
        {
            // An MrpId of 0 means the MRP is not restricted.
            return await GetLatestPriceListAsync(srequest, ItemId, 0);
        }

        public async Task<SelectResponse<PriceList>> GetLatestPriceListAsync(SelectRequest srequest, long ItemId, long MrpId)
        {
            // The subquery keeps only price lists whose statusid equals 1 and that have a value
            // row for the item. Ordering by PriceListDate descending and taking Top(1) leaves at
            // most one pricelistid, the newest.
            var exp = Exp.Eq("pl.statusid", 1);
            exp &= Exp.Eq("itemid", ItemId);
            Select query = new Select("Galmeliotransact_pricevalues pv").InnerJoin("GalmelioTransact_Pricelists pl", Exp.EqColumns("pv.pricelistid", "pl.pricelistid")).Columns(new[] { "pl.pricelistid" }).Where(exp).OrderBy("pl.PriceListDate", false).Top(1);
            // With an MRP given, the MRP condition is added to the subquery, so the newest list
            // must also hold that item at that MRP.
            if (MrpId != 0)
            {
                query = query.Where("mrpid", MrpId);
            }
            // The outer filter matches the price list whose id the subquery returned, and also
            // requires LobId equal to 1. If that list has another LobId, nothing is returned.
            exp = Exp.In(PriceList.Property.PriceListId.ToString(), query);
            exp &= Exp.Eq(PriceList.Property.LobId.ToString(), 1);
            srequest.Filter(exp);

            srequest.SortBy(new SortList() { new Sort("PriceListDate", SortOrder.Descending) });
            return await GetSingleAsync<PriceList>(srequest);
        }
        public async Task<SelectResponse<PriceList>> GetLatestPriceListAsync(SelectRequest srequest, string ItemIds)
        {
            // Empty entries are dropped, so "5,7," becomes [5, 7]. A non-numeric entry makes
            // long.Parse throw a FormatException.
            string[] Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            long[] Item_Ids = Array.ConvertAll(Items, long.Parse);
            var exp = Exp.In("ItemId", Item_Ids);

            // This subquery returns every price list holding any of the items. Unlike the
            // single-item overload, it applies no status or MRP condition.
            var query = new Select("Galmeliotransact_pricevalues").Columns(new[] { "pricelistid" }).Where(exp);
               
            exp = Exp.In(PriceList.Property.PriceListId.ToString(), query);
            // Points lists are excluded, and of the remaining lists the one with the latest
            // PriceListDate is taken.
            exp &= Exp.Eq(PriceList.Property.IsPoints.ToString(), false);
            srequest.Filter(exp);

            srequest.SortBy(new SortList() { new Sort("PriceListDate", SortOrder.Descending) });
            return await GetSingleAsync<PriceList>(srequest);
        }

        public async Task<SelectResponse<PriceValue>> GetLatestMrpAsync(SelectRequest srequest, long ItemId, long PriceListId)
        {
            Exp exp = Exp.Eq("ItemId", ItemId);
            // The subquery finds the pricelistid of the item's value row with the highest
            // pricevalueid, meaning the list that received the item's most recently inserted
            // value.
            Select query = new Select("Galmeliotransact_pricevalues").Columns(new[] { "pricelistid" }).Where(exp).OrderBy("pricevalueid", false).SetMaxResults(1);
            exp = Exp.InQuery(PriceList.Property.PriceListId.ToString(), query);
            srequest.Filter(exp);

            // The result is sorted by PriceValueId descending and then narrowed to the item. This
            // gives the item's newest value row within the list found by the subquery.
            srequest.SortBy(new SortList() { new Sort("PriceValueId", SortOrder.Descending) });
            exp &= Exp.Eq(PriceValue.Property.ItemId.ToString(), ItemId);
            // Sets the filter again with the combined expression, so the ItemId condition applies
            // on top of the subquery match.
            srequest.Filter(exp);
            return await GetSingleAsync<PriceValue>(srequest);
        }

        public async Task<SelectResponse<ContactDefault>> GetContactDefaultAsync(SelectRequest request, long ContactDefaultId)
        {
            // Keeps any filter already on the request and ANDs the id match onto it.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Galmelio.Transact.PriceLists.Infos.ContactDefault.Property.ContactDefaultId.ToString(), ContactDefaultId);
            request.Filter(exp);
            return await GetSingleAsync<ContactDefault>(request);
        }

        /// <summary>
        /// Save ContactDefault
        /// </summary>
        public async Task<ActionResponse<ContactDefault>> SaveContactDefaultAsync(ActionRequest request, Galmelio.Transact.PriceLists.Requests.ContactDefault obj)
        {
            using (RequestTransaction requestContactDefault = await request.BeginTransactionAsync())
            {
                AppIdentity identity = request.Identity;
                var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

                ContactDefaultEntity contactdefaultEntity = null;

                // A zero id skips the lookup. A nonzero id that finds no row also falls through to
                // the insert branch below.
                if (obj.ContactDefaultId != 0)
                    contactdefaultEntity = await BaseManager._repository.GetAsync<ContactDefaultEntity>(srequest, obj.ContactDefaultId);

                if (contactdefaultEntity == null)
                {
                    contactdefaultEntity = new ContactDefaultEntity();
                    contactdefaultEntity.__IsNewEntity = true;
                }
                else
                {
                    contactdefaultEntity.__IsNewEntity = false;
                    // Sets the id explicitly on an existing entity so the repository updates that
                    // row.
                    contactdefaultEntity.__Id = obj.ContactDefaultId;
                }

                contactdefaultEntity.ContactId = obj.ContactId;
                contactdefaultEntity.LobId = obj.LobId;
                contactdefaultEntity.PaymentTermId = obj.PaymentTermId;
                contactdefaultEntity.PriceCodeId = obj.PriceCodeId;
                contactdefaultEntity.OrderApprovalId = obj.OrderApprovalId;
                contactdefaultEntity.PaymentTermPortalId = obj.PaymentTermPortalId;
                contactdefaultEntity.PriceCodePortalId = obj.PriceCodePortalId;
                contactdefaultEntity.PaymentTermRuleId = obj.PaymentTermRuleId;
                contactdefaultEntity.PriceCodeRuleId = obj.PriceCodeRuleId;
                contactdefaultEntity.OrderApprovalRuleId = obj.OrderApprovalRuleId;
                contactdefaultEntity.ManualPaymentTerm = obj.ManualPaymentTerm;
                contactdefaultEntity.ManualPriceCode = obj.ManualPriceCode;
                contactdefaultEntity.ManualOrderApproval = obj.ManualOrderApproval;
                contactdefaultEntity.IsOrderApprovalAutomated = obj.IsOrderApprovalAutomated;
                contactdefaultEntity.IsOrderApprovalExcluded = obj.IsOrderApprovalExcluded;
                contactdefaultEntity.IsPaymentTermAutomated = obj.IsPaymentTermAutomated;
                contactdefaultEntity.IsPaymentTermExcluded = obj.IsPaymentTermExcluded;
                contactdefaultEntity.IsPriceCodeAutomated = obj.IsPriceCodeAutomated;
                contactdefaultEntity.IsPriceCodeExcluded = obj.IsPriceCodeExcluded;

                ActionResponse<ContactDefaultEntity> _result = await BaseManager._repository.SaveAsync<ContactDefaultEntity>(request, contactdefaultEntity);
                if (_result.Status == ResponseStatus.Success)
                {
                    contactdefaultEntity = _result.Result;
                    // The reread happens before the commit, through a request bound to the same
                    // transaction, so it sees the uncommitted row.
                    var contactdefaultInfo = await GetContactDefaultAsync(srequest, contactdefaultEntity.__Id);

                    if (requestContactDefault.StartedLocal)
                        await request.CommitTransactionAsync();
                    return ActionResponse<ContactDefault>.CreateSuccessResponse("ContactDefault Saved Successfuly", contactdefaultInfo.Result);
                }
                else
                {
                    // On failure the repository message is dropped and a fixed text is returned
                    // with code 417.
                    if (requestContactDefault.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<ContactDefault>.CreateErrorResponse("417", "ContactDefault Save failed");
                }
            }
        }

        /// <summary>
        /// Get Latest PriceValue
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "pricelist", MethodName = "getlatestpricevalue", UniqueName = "galmelio_transact_Pricelist_getLatestPricevalue", ApiName = "get Latest Prices", ParamName1 = "itemid", ParamName2 = "mrpid",ParamName3="lobid", Description = "get Latest Prices")]
        public async Task<SelectResponse<PriceValue>> GetLatestPriceValueAsync(SelectRequest srequest, long ItemId, long MrpId,long LobId)
        {
            // Keeps rows whose IsPoints is not false, which is the opposite of the list lookups above
            // that exclude points lists. LobId is accepted but not used in the filter.
            Exp exp = !Exp.Eq(PriceValue.Property.IsPoints.ToString(), false);
            // Restricts to the item. Combined with the negated IsPoints check, a row passes when
            // IsPoints is anything other than false.
            exp &= Exp.Eq(PriceValue.Property.ItemId.ToString(), ItemId);
            // An MrpId of 0 matches value rows at any MRP.
            if (MrpId != 0)
                exp &= Exp.Eq(PriceValue.Property.MrpId.ToString(), MrpId);

            // Newest price list date first, so GetSingleAsync works on the latest-dated row.
            srequest.SortBy(new SortList() { new Sort(PriceValue.Property.PriceListDate.ToString(), SortOrder.Descending) });
            srequest.Filter(exp);
            return await GetSingleAsync<PriceValue>(srequest);
        }
        public async Task<SelectResponse<PriceValue>> GetLatestPriceValueAsync(SelectRequest srequest, long ItemId, long MrpId)
        {
            SelectResponse<PriceValue> valueInfo = new SelectResponse<PriceValue>();
            // Uses the single-item list lookup, which carries the statusid and LobId conditions
            // and the optional MRP condition. The value is then read from that list only.
            SelectResponse<PriceList> lastestPricelist = await GetLatestPriceListAsync(srequest, ItemId, MrpId);
            if (lastestPricelist.Result == null)
            {
                // Returns an empty response whose Result is left at its default.
                return valueInfo;
            }

            valueInfo = await GetPriceValueAsync(srequest, lastestPricelist.Result.PriceListId, ItemId, MrpId);
            return valueInfo;

        }
       
        public async Task<SelectResponse<List<PriceValue>>> GetLatestPriceValuesAsync(SelectRequest srequest, string ItemIds, long MrpId)
        {
            SelectResponse<List<PriceValue>> valueInfo = new SelectResponse<List<PriceValue>>();
            // The multi-item list lookup ignores MrpId. The MRP only narrows the values read from
            // the chosen list.
            SelectResponse<PriceList> lastestPricelist = await GetLatestPriceListAsync(srequest, ItemIds);
            long PriceListId = 0;
            if (lastestPricelist.Result == null)
            {
                return valueInfo;
            }
            PriceListId = lastestPricelist.Result.PriceListId;
            valueInfo = await GetPriceValuesAsync(srequest, PriceListId, ItemIds, MrpId);
            return valueInfo;

        }

        /// <summary>
        /// GetLatestPricesAsync
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "pricelists", MethodName = "getlatestprices", UniqueName = "unibase_transact__Pricelist_getLatestPrices", ApiName = "get Latest Prices", ParamName1 = "itemids", ParamName2 = "lobid", ParamName3 = "productid", Description = "get Latest Prices")]
        public async Task<SelectResponse<List<PriceValue>>> GetLatestPricesAsync(SelectRequest srequest, string ItemIds, long LobId, long ProductId)
        {
            // Type 0 falls outside the purchase-price set, so this overload returns list prices.
            return await GetLatestPricesAsync(srequest, ItemIds, LobId, ProductId, 0);
        }
        /// <summary>
        /// GetLatestPricesAsync
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "pricelist", MethodName = "getlatestpricevalues", UniqueName = "galmelio_transact_Pricelist_getLatestPricevalues", ApiName = "get Latest Prices", ParamName1 = "itemids", ParamName2 = "lobid", ParamName3 = "productid", ParamName4 = "type", Description = "get Latest Prices")]
        public async Task<SelectResponse<List<PriceValue>>> GetLatestPricesAsync(SelectRequest srequest, string ItemIds, long LobId, long ProductId, int Type)
        {
            SelectResponse<List<PriceValue>> PriceValuesInfo = new SelectResponse<List<PriceValue>>();
            PriceValuesInfo.Result = new List<PriceValue>();

            // The request's existing filter is read here, but both branches below assign a new
            // expression, so it does not enter the query.
            Exp exp = srequest.Filter();
            // A ProductId of 0 filters by the comma-separated item ids. Otherwise every item of
            // the product is matched and ItemIds is not read.
            if (ProductId == 0)
            {
                string[] Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                long[] Item_Ids = Array.ConvertAll(Items, long.Parse);
                exp = Exp.In("pv.itemid", Item_Ids);
            }
            else
            {
                exp = Exp.Eq("i.productid", ProductId);
            }
            if (LobId != 0)
            {
                exp &= Exp.Eq("pl.lobid", LobId);
            }
            // Keeps non-points lists with statusid 1 and a pricelistdate not later than the
            // current UTC time. Lists dated in the future are skipped.
            exp &= Exp.Eq("ispoints", false);
            exp &= Exp.Eq("pl.statusid", 1);
            exp &= Exp.Le("pl.pricelistdate", DateTime.UtcNow);
            string[] Cols = { "pl.pricelistid", "pv.listprice", "pv.itemid", "pl.pricelistdate", "pl.pricelistname", "pv.pricevalueid" };
            // For types 2, 4, 6, 8, 13 and 14, the purchase price is selected under the alias
            // listprice, so each returned PriceValue carries the purchase price in ListPrice. For
            // example, Type 4 drops rows whose purchase price is 0. Any other type drops rows
            // whose list price is 0.
            if (Type == 2 || Type == 4 || Type == 6 || Type == 8 || Type == 13 || Type==14)
            {
                exp &= !Exp.Eq("pv.purchaseprice", 0);
                Cols = new[] { "pl.pricelistid", "pv.purchaseprice as listprice", "pv.itemid", "pl.pricelistdate", "pl.pricelistname", "pv.pricevalueid" };
            }
            else
            {
                exp &= !Exp.Eq("pv.listprice", 0);
            }
            // The Lobs join keeps only lists whose lobid exists in that table. The Items join
            // supplies i.productid for the product filter.
            var select_Qry = new Select().From("GalmelioTransact_Pricelists pl")
                .InnerJoin("Galmeliocmn_Lobs l", Exp.EqColumns("pl.lobid", "l.lobid"))
                .InnerJoin("GalmelioTransact_PriceValues pv", Exp.EqColumns("pv.pricelistid", "pl.pricelistid"))
                .InnerJoin("GalmelioTransact_Items i", Exp.EqColumns("i.itemid", "pv.itemid"))
                .Columns(Cols)
                .Where(exp);
            // The SQL text and its parameters both come from the same Select, so the placeholders
            // in the query match the values passed.
            string Sql = select_Qry.ToString();
            // Newest list first, and within a list the higher pricevalueid first. Rows are not
            // grouped, so an item found in several lists appears once per matching row.
            srequest.SortBy(new SortList() {
                new Sort("pricelistdate", SortOrder.Descending),
                new Sort("pricevalueid", SortOrder.Descending)
            });
            SelectOptions options = new SelectOptions
            {
                __TableName = "",
                DefaultSort = "pricelistdate",
                Parameters = select_Qry.GetParameters(SqlDialect.Default()),
                Query = Sql.ToString()
            };

            // Runs the raw query with an empty table name, so the query text in the options
            // defines the rows returned.
            SelectResponse<Json> ItemsList_Json = await GetJsonAsync(srequest, "", options);
            // Result was set to an empty list at the start, so when no rows come back the caller
            // receives an empty list rather than null.
            if (ItemsList_Json.Result.Data != "")
            {
                List<PriceValue> infoList1 = JsonHelper.DeserializeJson<List<PriceValue>>(ItemsList_Json.Result.Data);
                PriceValuesInfo.Result.AddRange(infoList1);
            }
            return PriceValuesInfo;
        }
    }
}
