/*
 * Provides lookup endpoints for the orders module. They return autocomplete option lists for
 * purchase indent items, production templates and operations, a purchase indent looked up by
 * version guid, and bill-of-materials rows and item details filled in with stock and latest
 * purchase price. Some methods add Exp conditions to the caller's request filter and use the base
 * list or single fetch. Others build a raw Select and run it through GetJsonAsync, then
 * deserialize the JSON rows. The BOM and item-detail methods both pass a comma-separated id string
 * to GetLatestPurchaseInvoicePriceAsync and to the item manager's availability call, then copy the
 * matching rows into their own results by item id.
 */
using Galmelio.Paybacks.Infos;
using Galmelio.Paybacks.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Operations.Infos;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Orders.Managers
{ 
	internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Returns indent items of one purchase indent as options, optionally narrowed by a search
        /// term on name or SKU.
        /// </summary>
        [SelectMethod(ApiName = "getpurchaseindentitems", AppName = "transact", Description = "getpurchaseindentitems", ParamName1 = "purchaseindentid", ParamName2 = "term", ParamName3 = "authtoken", UniqueName = "galmelio_transact_purchaseindentitems_autocomplete", MethodName = "purchaseindentitemsautocomplete", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> GetPurchaseIndentItemsAutoCompleteAsync(SelectRequest request, long PurchaseIndentId, string term, string authtoken)
        {
            // Starts from the filter already on the request, so the caller's own conditions still
            // apply alongside the indent restriction.
            Exp exp = request.Filter();
            exp &= Exp.Eq(PurchaseIndentItem.Property.PurchaseIndentId.ToString(), PurchaseIndentId);
            // The term is matched against item name or SKU; an empty term or the literal text
            // "undefined" adds no search condition.
            if (!String.IsNullOrEmpty(term) && term != "undefined") exp &= Exp.Or(Exp.Like(PurchaseIndentItem.Property.ItemName.ToString(), term), Exp.Like(PurchaseIndentItem.Property.SKU.ToString(), term));

            // The combined filter is written back into the request object, so the caller's request
            // carries it after this call.
            request.Filter(exp);
            var list = await base.GetListAsync<PurchaseIndentItem>(request);
            var options = new List<Option>();
            // With no rows the list stays empty and TotalRecords is 0. Example: item "Bolt" with
            // SKU "B-10" and id 7 gives "Bolt (B-10)" as the first two arguments and "7" as the
            // third.
            if (list.Result.Count() > 0)
                options = list.Result.Select(obj => new Option(obj.ItemName + " (" + obj.SKU + ")", obj.ItemName + " (" + obj.SKU + ")", obj.PurchaseIndentItemId.ToString())).ToList();
            // TotalRecords is the number of options returned, not a count of all matches in
            // storage.
            var responseResult = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };
            return responseResult;
        }

        /// <summary>
        /// Fetches one purchase indent whose VersionGuid equals the given value, still subject to
        /// any filter already on the request.
        /// </summary>
        public async Task<SelectResponse<PurchaseIndent>> GetPurchaseIndentAsync(SelectRequest request, string VersionGuid)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(PurchaseIndent.Property.VersionGuid.ToString(), VersionGuid);

            request.Filter(exp);
            return await base.GetSingleAsync<PurchaseIndent>(request);
        }


        /// <summary>
        /// Loads the BOM rows of a parent item with names, SKUs and child unit, then adds each
        /// child's stock at a branch and its latest purchase price and price list.
        /// </summary>
        [SelectMethod(ApiName = "GetItemBoMByParentItemId", AppName = "transact", Description = "Get BOM Items Details", UniqueName = "unibase_transact_orders_GetBOMItemsDetails", MethodName = "getitembomsdetails", ModuleName = "orders", PackageName = "galmelio", ParamName1 = "parentitemid", ParamName2 = "branchid")]
        public async Task<SelectResponse<List<ItemBoM>>> GetBOMItemsDetailsByParentItemIdAsync(SelectRequest srequest, long ParentItemId, long BranchId)
        {
            var _itemManager = DependencyConfig.Resolve<IItemManager>();

            SelectResponse<List<ItemBoM>> ItemBOMsInfo = new SelectResponse<List<ItemBoM>>();
            ItemBOMsInfo.Result = new List<ItemBoM>();

            // Child and parent columns get separate aliases because both come from the same items
            // table; a null definitionid is returned as 0.
            string[] columns = new string[]{
            "ci.itemname as childitemname", "ci.sku as childsku",
            "pi.itemname as parentitemname", "cuom.unitname as childunitname","ib.itembomid", "ib.parentitemid",
            "ib.childitemid", "ib.quantity", "ib.isflexibleqty", "ib.installedappid", "ib.createdby", "ib.lastupdatedby", "ib.itemtype", "pi.sku as parentsku", "pp.lobid as parentlobid", "coalesce(ib.definitionid, 0) as definitionid" };

            // Inner joins drop BOM rows whose child or parent item is missing; the left joins keep
            // rows without a product, so parent lob id and child unit name can be null.
            var select = new Select("galmeliotransact_itembom ib").Columns(columns)
                .InnerJoin("galmeliotransact_items ci", Exp.EqColumns("ib.childitemid", "ci.itemid"))
                .InnerJoin("galmeliotransact_items pi", Exp.EqColumns("ib.parentitemid", "pi.itemid"))

            .LeftOuterJoin("galmeliotransact_products pp", Exp.EqColumns("pp.productid", "pi.productid"))
            .LeftOuterJoin("galmeliotransact_products cp", Exp.EqColumns("cp.productid", "ci.productid"))
            .LeftOuterJoin("galmeliotransact_unitofmeasurement cuom", Exp.EqColumns("cuom.unitid", "cp.unitid"))
                .Where("ib.parentitemid", ParentItemId);

            var Sql = "";
            Sql = select.ToString();
            // Replaces any sort on the request with child item id ascending.
            srequest.SortBy(new SortList { new Sort("childitemid", Unibase.Data.Enums.SortOrder.Ascending) });
            var options = new SelectOptions
            {
                DefaultSort = "childitemid",
                Parameters = select.GetParameters(SqlDialect.Default()),
                Query = Sql.ToString(),
                __TableName = ""
            };

            // An empty Data string means no rows, and the result list then stays empty.
            var ItemsList_Json = await base.GetJsonAsync(srequest, "", options);
            if (ItemsList_Json.Result.Data != "")
            {
                List<ItemBoM> _Items = JsonHelper.DeserializeJson<List<ItemBoM>>(ItemsList_Json.Result.Data);
                ItemBOMsInfo.Result.AddRange(_Items);
            }
            string ChildBOMItemIds = "";

            // A BranchId of 0 means the branch is taken from the caller identity's "branchid"
            // setting.
            if (BranchId == 0)
            {
                BranchId = srequest.Identity.GetSetting<long>("branchid");
            }

            // Builds the id list with a trailing comma, e.g. children 5 and 9 give "5,9,"; the
            // price method drops the empty piece after splitting.
            ItemBOMsInfo.Result.ForEach(x =>
            {
                ChildBOMItemIds = ChildBOMItemIds + x.ChildItemId.ToString() + ",";
            });
            // Stock and price are merged only when the parent item is found; otherwise the BOM
            // rows are returned without them.
            var ParentItemInfo = await _itemManager.GetItemAsync(srequest, Convert.ToInt64(ParentItemId));
            if (ParentItemInfo.Result != null)
            {
                var AvailInfo = await _itemManager.GetItemsAvailabilityAsync(srequest, ChildBOMItemIds, BranchId.ToString(),false);
                var ItemInfo = await GetLatestPurchaseInvoicePriceAsync(srequest, ChildBOMItemIds);
                // All is used only to visit each row, since the lambda always returns true. A
                // child with no availability or price row gets a new default object, so its fields
                // take default values. Find takes the first match, so the order of the price rows
                // decides which price is used when an item has several.
                ItemBOMsInfo.Result.All(p => { var i = AvailInfo.Result.Find(x => x.ItemId == p.ChildItemId); var j = ItemInfo.Result.Find(x => x.ItemId == p.ChildItemId); if (i == null) { i = new ItemAvailability(); } if (j == null) { j = new Item(); } p.AvailablePacks = i.Packs; p.AvailablePieces = i.Pieces; p.TotalAvailablePieces = i.TotalPieces; p.AvailableQuantity = i.Quantity; p.PurchasePrice = j.PurchasePrice; p.PriceListId = j.PriceListId;  return true; });
            }
            return ItemBOMsInfo;
        }
        /// <summary>
        /// Returns distinct purchase unit prices per item and price list, each with its latest
        /// journal date, for a comma-separated list of item ids.
        /// </summary>
        [SelectMethod(ApiName = "get latest purchase price", AppName = "transact"
       , Description = "get latest purchase price"
       , UniqueName = "galmelio_transact_orders_getlatestpurchaseprice"
       , MethodName = "getlatestpurchaseprice"
       , ModuleName = "orders"
       , PackageName = "galmelio")]
        public async Task<SelectResponse<List<Item>>> GetLatestPurchaseInvoicePriceAsync(SelectRequest srequest, string ItemIds)
        {
            List<Item> ItemsInfo = new List<Item>();

            // Empty pieces are removed, so "5,9," becomes 5 and 9; long.Parse throws if a piece is
            // not a number.
            var Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            var Item_Ids = Array.ConvertAll(Items, long.Parse);

            // Only rows with InvoiceTypeId 2 and a nonzero unit price are considered.
            Exp exp = Exp.Eq("InvoiceTypeId", 2);
            exp &= !Exp.Eq("ji.UnitPrice", 0);

            // With no ids the query is not restricted by item.
            if (Item_Ids.Length > 0)
            {
                exp &= Exp.In("ji.ItemId", Item_Ids);
            }

            // Invoice items are joined to journal items by the same id, then to entries, invoices
            // and journals; the order item is left-joined so a missing price list shows as 0.
            // Grouping by price, item and price list gives one row per distinct price, e.g. item 5
            // bought at 10 and later at 12 yields two rows, each with its own latest date.
            var select_Qry = new Select()
            .From("GalmelioTransact_InvoiceItems" + " ii")
            .InnerJoin("GalmelioTransact_JournalItems" + " ji",
            Exp.EqColumns("ji.JournalItemId", "ii.InvoiceItemId"))
            .InnerJoin("GalmelioTransact_JournalEntries" + " je",
            Exp.EqColumns("ji.JournalEntryId", "je.JournalEntryId"))
            .InnerJoin("GalmelioTransact_Invoices" + " i",
            Exp.EqColumns("i.InvoiceId", "je.JournalId"))
            .InnerJoin("GalmelioTransact_Journals" + " j",
            Exp.EqColumns("i.InvoiceId", "j.JournalId"))
            .LeftOuterJoin("GalmelioTransact_OrderItems" + " oi",
            Exp.EqColumns("oi.OrderItemId", "ii.OrderItemId"))
            .Where(exp)
            .GroupBy(new string[] { "ji.UnitPrice,ji.itemid, coalesce(oi.Pricelistid, 0)" })
            .OrderBy("journaldate", false)
            .Columns(new string[] { "ji.UnitPrice as PurchasePrice, max(journaldate) as journaldate, ji.itemid, coalesce(oi.Pricelistid, 0) as Pricelistid" });

            var Sql = "";
            Sql = select_Qry.ToString();
            // Request sort is item ascending and newest journal date first.
            srequest.SortBy(new SortList { new Sort("itemid", Unibase.Data.Enums.SortOrder.Ascending), new Sort("journaldate", Unibase.Data.Enums.SortOrder.Descending) });
            var options = new SelectOptions
            {
                DefaultSort = "itemid",
                Parameters = select_Qry.GetParameters(SqlDialect.Default()),
                Query = Sql.ToString(),
                __TableName = ""
            };

            var ItemsList_Json = await base.GetJsonAsync(srequest, "", options);
            if (ItemsList_Json.Result.Data != "")
            {
                ItemsInfo = JsonHelper.DeserializeJson<List<Item>>(ItemsList_Json.Result.Data);
            }

            // TotalRecords is not set here; only the list is returned.
            return new SelectResponse<List<Item>> { Result = ItemsInfo };
        }

        [SelectMethod(ApiName = "get item details", AppName = "transact"
        , Description = "get item details"
        , ParamName1 = "itemids"
        , UniqueName = "galmelio_transact_orders_getitemdetails"
        , MethodName = "getitemdetails"
        , ModuleName = "orders"
        , PackageName = "galmelio")]
        public async Task<SelectResponse<List<Item>>> GetItemDetailsAsync(SelectRequest srequest, string ItemIds)
        {
            var _itemManager = DependencyConfig.Resolve<IItemManager>();

            // The branch always comes from the identity setting here; no branch argument is taken.
            var BranchId = srequest.Identity.GetSetting<long>("branchid");

            var ItemsInfo = await _itemManager.GetItemsAsync(srequest, ItemIds);
            // Enrichment is skipped when the item lookup returns no result.
            if(ItemsInfo.Result != null)
            {
                var AvailInfo = await _itemManager.GetItemsAvailabilityAsync(srequest, ItemIds, BranchId.ToString(),false);
                var ItemInfo = await GetLatestPurchaseInvoicePriceAsync(srequest, ItemIds);
                // Same merge as the BOM method, keyed on each item's own ItemId instead of a child
                // id.
                ItemsInfo.Result.All(p => { var i = AvailInfo.Result.Find(x => x.ItemId == p.ItemId); var j = ItemInfo.Result.Find(x => x.ItemId == p.ItemId); if (i == null) { i = new ItemAvailability(); } if (j == null) { j = new Item(); } p.AvailablePacks = i.Packs; p.AvailablePieces = i.Pieces; p.TotalAvailablePieces = i.TotalPieces; p.AvailableQuantity = i.Quantity; p.PurchasePrice = j.PurchasePrice; p.PriceListId = j.PriceListId;  return true; });
            }
           
            return ItemsInfo;
        }


        [SelectMethod(ApiName = "Get Production Templates AutoComplete", AppName = "transact"
      , Description = "Get Production Templates AutoComplete"
      , ParamName1 = "bomitemid"
      , ParamName2 = "term"
      , ParamName3 = "authtoken"
      , UniqueName = "galmelio_transact_orders_getproductiontemplatesautocomplete"
      , MethodName = "getproductiontemplatesautocomplete"
      , ModuleName = "orders"
      , PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> GetProductionTemplatesAutoCompleteAsync(SelectRequest request, long BomItemId, string term, string authtoken)
        {
            var _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = request.Filter();

            // An empty term or "undefined" skips the Like filter; the BOM item restriction is
            // always added.
            if (!String.IsNullOrEmpty(term) && term != "undefined") exp &= Exp.Like(ProductionTemplate.Property.Template.ToString(), term);
            exp &= Exp.Eq(ProductionTemplate.Property.BomItemId.ToString(), BomItemId);
            
            request.Filter(exp);
            var ProductionTemplatesList = await base.GetListAsync<ProductionTemplate>(request);

            var options = new List<Option>();
            // When nothing matches, a single "No Item Found" option with an empty value and key
            // "0" is returned, so TotalRecords is then 1.
            if (ProductionTemplatesList.Result.Count() > 0)
                options = ProductionTemplatesList.Result.Select(obj => new Option(obj.Template, obj.Template, obj.BomTemplateId.ToString())).ToList();

            else
            {
                options.Add(new Option("No Item Found", "", "0"));
            }

            var responseResult = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };
            return responseResult;
        }

        [SelectMethod(ApiName = "Get Operations AutoComplete", AppName = "transact"
      , Description = "Get Operations AutoComplete"
      , ParamName1 = "bomtemplateid"
      , ParamName2 = "term"
      , ParamName3 = "authtoken"
      , UniqueName = "galmelio_transact_orders_getoperationsautocomplete"
      , MethodName = "getoperationsautocomplete"
      , ModuleName = "orders"
      , PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> GetOperationsAutoCompleteAsync(SelectRequest request, long BOMTemplateId, string term, string authtoken)
        {
            var _itemManager = DependencyConfig.Resolve<IItemManager>();
            Exp exp = request.Filter();

            // The term filter is written to the request only when a term is given; otherwise the
            // request's filter is left as it was.
            if (!String.IsNullOrEmpty(term) && term != "undefined")
            {
                exp &= Exp.Like(Operation.Property.OperationName.ToString(), term);
                request.Filter(exp);
            }
            List<Operation> OperationsList = new List<Operation>();
            // The label joins operation name and item name with " - ", e.g. "Cutting - Frame", and
            // rows are limited to the given template id.
            var select = new Select().From("galmeliotransact_operations op")
            .InnerJoin("galmeliotransact_operationmasters om", Exp.EqColumns("op.operationmasterid", "om.operationmasterid"))
            .InnerJoin("galmeliotransact_productiontemplate pt", Exp.EqColumns("pt.bomtemplateid", "op.bomtemplateid"))
            .InnerJoin("galmeliotransact_items i", Exp.EqColumns("pt.bomitemid", "i.itemid"))
            .Columns(new string[] { "operationname || ' - ' || itemname as operationname, operationid" })
            .Where("op.bomtemplateid", BOMTemplateId);

            // Options are sorted by that combined label.
            request.SortBy(new SortList { new Sort("operationname", Unibase.Data.Enums.SortOrder.Ascending) });
            var opts = new SelectOptions
            {
                DefaultSort = "operationname",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };

            var OperationsList_Json = await base.GetJsonAsync(request, "", opts);
            if (OperationsList_Json.Result.Data != "")
            {
                OperationsList = JsonHelper.DeserializeJson<List<Operation>>(OperationsList_Json.Result.Data);
            }

            var options = new List<Option>();
            // An empty result gives the same single "No Item Found" placeholder as the template
            // lookup.
            if (OperationsList.Count() > 0)
                options = OperationsList.Select(obj => new Option(obj.OperationName, obj.OperationName, obj.OperationId.ToString())).ToList();

            else
            {
                options.Add(new Option("No Item Found", "", "0"));
            }

            var responseResult = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };
            return responseResult;
        }
    }
}
