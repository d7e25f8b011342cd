/*
 * Part of the item manager that handles bill-of-materials pricing and several item look-ups.
 * RefreshCustomPriceAsync starts from a changed child item, finds each parent that uses it, and
 * calls UpdateBoMCustomPriceAsync for every parent that has a price value in the given price list.
 * That method then recomputes the parent's custom price from its children and writes it back. The
 * other methods set an item reconciliation flag, return BoM parent items for autocomplete, and
 * return filtered lists of operations, items and products. GetItemsUnitPriceByProductIdAsync also
 * fills in unit price, tax rate and offer flags on each item it returns. Most list methods store
 * their filter on the passed SelectRequest before calling GetListAsync, so the caller's request
 * object is changed.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Operations.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Requests;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Offers.Managers;
using Newtonsoft.Json.Linq;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        /// <summary>
        /// Recomputes the custom price of every BoM parent of ChildItemId in one price list.
        /// Parents with no price value in that list are skipped. The PriceValueId passed on to each
        /// update is the parent's own, found by lookup. A success message is returned whether or
        /// not any parent was found.
        /// </summary>
        public async Task<ActionResponse> RefreshCustomPriceAsync(
            ActionRequest request,
            long ChildItemId,
            long PriceListId,
            long PriceCodeId,
            long PriceValueId)
        {
            // The reads below get the caller's transaction and identity through this request.
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var _priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            var ChildBom = await this.GetItemBoMByChildItemIdAsync(srequest, ChildItemId);
            if (ChildBom.Result.Count > 0)
            {
                // One child can appear in several BoM rows, so parent ids are de-duplicated and
                // each parent is recomputed once. For example, rows with parents 7, 7 and 9 give
                // the list [7, 9].
                var ParentBoM = ChildBom.Result.Select(o => o.ParentItemId).Distinct().ToList();
                foreach (long ParentItemId in ParentBoM)
                {
                    // Looks up the parent's price value by price list and parent item. A null
                    // result means the parent is not priced in this list.
                    var pricevalueparentdata = await _priceListManager.GetPriceValueByIdAsync(srequest, PriceListId, ParentItemId);
                    if (pricevalueparentdata.Result != null)
                        await UpdateBoMCustomPriceAsync(request, ParentItemId, PriceListId, PriceCodeId, pricevalueparentdata.Result.PriceValueId);
                }
            }
            return ActionResponse.CreateSuccessResponse("Custom Price Refreshed Successfully", (object)null);
        }
        /// <summary>
        /// Sets the parent's custom price to the sum of each child's custom price times its BoM
        /// quantity, all in the same price list and price code. An existing custom price row is
        /// updated in place, otherwise a new one is saved through the price list manager.
        /// </summary>
        public async Task<ActionResponse> UpdateBoMCustomPriceAsync(
            ActionRequest request,
            long ParentItemId,
            long PriceListId,
            long PriceCodeId,
            long PriceValueId)
        {

            var _priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            var ParentItems = await this.GetItemBoMByParentItemIdAsync(srequest, ParentItemId);
            // Child ids are de-duplicated only to build the lookup list, e.g. children 4, 4, 5
            // become "4,5". The sum below still walks every BoM row.
            var ChildItems = ParentItems.Result.Select(o => o.ChildItemId).Distinct().ToList();
            string ItemIds = String.Join(",", ChildItems);
            decimal CustomPrice;
            CustomPrice = 0.0M;
            var CustomPrices = await _priceListManager.GetCustomPricesbyPriceListAsync(srequest, ItemIds, PriceListId, PriceCodeId);
            // A child listed in two BoM rows adds both quantities. With a child price of 10 and
            // rows of quantity 2 and 3, the parent gets 20 + 30 = 50. Children with no custom
            // price add nothing.
            foreach (Infos.ItemBoM item in ParentItems.Result)
            {
                // If several custom prices come back for the same child, only the first one in
                // returned order is used.
                var childcustomprice = CustomPrices.Result.Where(x => x.ItemId == item.ChildItemId).Select(x => x.PriceValue).ToList();
                if (childcustomprice.Count > 0)
                    CustomPrice += (childcustomprice[0] * item.Quantity);
            }
            // Checks whether the parent already has a custom price for this exact item, price
            // code, price list and price value.
            var ParentCustomPrice = await _priceListManager.GetCustomPriceAsync(srequest, ParentItemId, PriceCodeId, PriceListId, PriceValueId);
            if (ParentCustomPrice.Result != null)
            {
                // Only the pricevalue column is changed. The existing row keeps its other fields.
                dynamic CustomPriceParameterss = new Dictionary<string, object>();
                ((dynamic)CustomPriceParameterss).Add("pricevalue", CustomPrice);
                // This writes straight to the custom prices table by its id, not through the price
                // list manager used for the insert branch. The execute response is not checked.
                Update update1 = new Update("galmeliotransact_customprices");
                update1.Values(CustomPriceParameterss).Where(Exp.Eq("custompriceid", ParentCustomPrice.Result.CustomPriceId));
                ActionResponse response1 = await _repository.ExecuteAsync(request, (IDmlQuery)update1);
            }
            else
            {
                // The new row uses the same price code, price list and price value id as the
                // lookup above, so a later refresh takes the update branch.
                Galmelio.Transact.PriceLists.Requests.CustomPrice CPrice = new Galmelio.Transact.PriceLists.Requests.CustomPrice()
                {
                    ItemId = ParentItemId,
                    PriceCodeId = PriceCodeId,
                    PriceListId = PriceListId,
                    PriceValue = CustomPrice,
                    PriceValueId = PriceValueId
                };
                ActionResponse<Galmelio.Transact.PriceLists.Infos.CustomPrice> res = await _priceListManager.SaveCustomPriceAsync(request, CPrice);
            }
            // Returns success on every path that does not throw, including when the parent had no
            // BoM rows and the sum stayed 0.
            return ActionResponse.CreateSuccessResponse("Custom Price Refreshed Successfully", (object)null);

        }

        /// <summary>
        /// Marks one item reconciliation detail row as reconciled and stamps who changed it and
        /// when (UTC). The response carries no data, and the result of the update is not inspected.
        /// </summary>
        [ActionMethod(ApiName = "updateisreconcil", AppName = "transact", Description = "updateisreconcil", MethodName = "updateisreconcil", ModuleName = "itemrecon", PackageName = "galmelio", UniqueName = "galmelio_transact_ItemRecon_updateisreconcil")]
        public async Task<ActionResponse<ItemReconcilationDetails>> UpdateIsReconcilAsync(
          ActionRequest request,
          long ItemRecDetailId)
        {
            var _values = new Dictionary<string, object>()
            {
                {"lastupdatedby", request.Identity.UserId },
                { "lastupdateddate", DateTime.UtcNow},
                {"isreconcil", true }
            };
            var result = new Update("galmeliotransact_itemsrecsdetails").Values(_values).Where(Exp.Eq("itemrecdetailid", (object)ItemRecDetailId));
            ActionResponse result1 = await _repository.ExecuteAsync(request, (IDmlQuery)result);
            return ActionResponse<ItemReconcilationDetails>.CreateSuccessResponse("Reconciled", (ItemReconcilationDetails)null);
        }

        /// <summary>
        /// Returns the distinct BoM parent items, joined to their item, product and unit of
        /// measure, as autocomplete options. They are sorted by name and can be narrowed by a
        /// search term.
        /// </summary>
        [SelectMethod(ApiName = "Get BOM Items Autocomplete", AppName = "transact", Description = "Get BOM Items Autocomplete", MethodName = "bomitemsautocomplete", ModuleName = "items", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken", UniqueName = "galmelio_transact_items_bomitemsautocomplete")]
        public async Task<SelectResponse<List<Option>>> BOMItemsAutoCompleteAsync(
            SelectRequest srequest,
            string term,
            string authtoken)
        {
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            // Starts from any filter already on the request, so the term condition is added to it
            // rather than replacing it.
            Exp exp = srequest.Filter();
            var BOMItemsList = new List<ItemBoM>();
            Select select = new Select().From(new string[1]
              {
        "GalmelioTransact_ItemBoM ib"
              }).InnerJoin("GalmelioTransact_Items i", Exp.EqColumns("ib.parentitemid", "i.itemid")).InnerJoin("GalmelioTransact_Products p", Exp.EqColumns("p.productid", "i.productid")).InnerJoin("GalmelioTransact_UnitOfMeasurement uom", Exp.EqColumns("p.unitid", "uom.unitid")).Columns(new string[1]
              {
        "parentitemid, i.itemname as ParentItemName, i.sku as ParentSKU, uom.unitname as ParentUnitName"
              }).Distinct();
            // The literal text "undefined" is treated the same as no term, so a client that sends
            // that string gets the unfiltered list.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                // Matches the term against either the parent name or the SKU. These are the column
                // aliases in the select list, not table columns.
                exp &= Exp.Like(ItemBoM.Property.ParentItemName.ToString(), term) | Exp.Like(ItemBoM.Property.ParentSKU.ToString(), term);
                srequest.Filter(exp);
            }
            SelectRequest selectRequest = srequest;
            SortList sortList = new SortList();
            sortList.Add(new Sort("ParentItemName", SortOrder.Asc));
            SortList sorts = sortList;
            selectRequest.SortBy(sorts);
            // The query text is passed as a raw query string, with ParentItemName as the default
            // sort to match the explicit sort above.
            SelectOptions opts = new SelectOptions()
            {
                DefaultSort = "ParentItemName",
                Parameters = (List<Parameter>)null,
                Query = select.ToString(),
                __TableName = ""
            };
            SelectResponse<Json> BOMItemsList_Json = await GetJsonAsync(srequest, "", opts);
            // An empty data string is treated as no rows, so BOMItemsList stays empty and no
            // deserialisation runs.
            if (BOMItemsList_Json.Result.Data != "")
            {
                BOMItemsList = JsonHelper.DeserializeJson<List<ItemBoM>>(BOMItemsList_Json.Result.Data);
            }
            List<Option> options = new List<Option>();
            if (BOMItemsList.Count<ItemBoM>() > 0)
                options = BOMItemsList.Select<ItemBoM, Option>((Func<ItemBoM, Option>)(bomItem => new Option(bomItem.ParentItemName + " (" + bomItem.ParentSKU + ") - " + bomItem.ParentUnitName, bomItem.ParentItemName + " (" + bomItem.ParentSKU + ") - " + bomItem.ParentUnitName, bomItem.ParentItemId.ToString()))).ToList<Option>();
            SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>()
            {
                Result = options,
                TotalRecords = (long)options.Count
            };
            return responseResult;
        }
        /// <summary>
        /// Returns operations for one BoM item. The filter is built from the BoM id alone and is
        /// not combined with any filter already on the request.
        /// </summary>
        [SelectMethod(ApiName = "Get Operations by BoM", AppName = "transact", Description = "Get Operations by BoM", MethodName = "getoperationsbybom", ModuleName = "items", PackageName = "galmelio", ParamName1 = "bomitemid", UniqueName = "galmelio_transact_items_getoperationsbybom")]
        public async Task<SelectResponse<List<Operation>>> GetOperationsbyBoMAsync(
            SelectRequest request,
            long BomItemId)
        {
            Exp exp = Exp.Eq(Operation.Property.BoMItemId.ToString(), (object)BomItemId);
            request.Filter(exp);
            return await this.GetListAsync<Operation>(request);
        }

        [SelectMethod(ApiName = "Get Operations by BoM and Production Template", AppName = "transact", Description = "Get Operations by BoM and Production Template", MethodName = "getoperationsbybomandproductiontemplate", ModuleName = "items", PackageName = "galmelio", ParamName1 = "bomitemid", ParamName2 = "productiontemplateid", UniqueName = "galmelio_transact_items_getoperationsbybomandproductiontemplate")]
        public async Task<SelectResponse<List<Operation>>> GetOperationsbyBoMAndProductionTemplateAsync(
            SelectRequest request,
            long BomItemId,
            long ProductionTemplateId)
        {
            Exp exp = Exp.Eq(Operation.Property.BoMItemId.ToString(), (object)BomItemId);
            // The production template id is matched against the operation's BomTemplateId
            // property.
            exp &= Exp.Eq(Operation.Property.BomTemplateId.ToString(), (object)ProductionTemplateId);
            request.Filter(exp);
            return await this.GetListAsync<Operation>(request);
        }

        [SelectMethod(ApiName = "getitemsbyproductId", AppName = "transact", Description = "Get Items by productId", MethodName = "getitemsbyproductId", ModuleName = "items", PackageName = "galmelio", ParamName1 = "productid", UniqueName = "unibase_transact_items_getitembyproductId")]
        public async Task<SelectResponse<List<Galmelio.Transact.Inventory.Infos.Item>>> GetItemsByProductIdAsync(
            SelectRequest request,
            long ProductId)
        {
            // Keeps the request's existing filter and adds the product condition with AND.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Galmelio.Transact.Inventory.Infos.Item.Property.ProductId.ToString(), ProductId);
            request.Filter(exp);
            return await GetListAsync<Galmelio.Transact.Inventory.Infos.Item>(request);
        }
        /// <summary>
        /// Has no API attribute. GetItemsUnitPriceByProductIdAsync uses it when the term is the
        /// text "null". Like the BoM look-ups, it ignores any earlier filter on the request.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Transact.Inventory.Infos.Item>>> GetItemsByItemGroupIdIdAsync(
            SelectRequest request,
            long ItemGroupId)
        {
            Exp exp = Exp.Eq(Galmelio.Transact.Inventory.Infos.Item.Property.ItemGroupId.ToString(), ItemGroupId);
            request.Filter(exp);
            return await GetListAsync<Galmelio.Transact.Inventory.Infos.Item>(request);
        }

        [SelectMethod(ApiName = "getproductsbylobid", AppName = "transact", Description = "getproducts", MethodName = "getproductsbylobid", ModuleName = "items", PackageName = "galmelio", UniqueName = "unibase_transact_items_getproductslobid", ParamName1 = "lobid")]
        public async Task<SelectResponse<List<Galmelio.Transact.Inventory.Infos.Product>>> GetProductsByLobAsync(
            SelectRequest request,
            long LobId)
        {
            Exp exp = Exp.Eq(Galmelio.Transact.Inventory.Infos.Product.Property.LobId.ToString(), LobId);
            request.Filter(exp);
            return await GetListAsync<Galmelio.Transact.Inventory.Infos.Product>(request);
        }
        /// <summary>
        /// Picks the item list by the shape of the arguments, then adds pricing, tax and offer data
        /// to each item. A term of "null" selects the whole item group. A ProductId of 0 with a
        /// non-empty term searches within the group. Any other combination loads no items, so the
        /// loop is skipped and the empty response is returned.
        /// </summary>
        [SelectMethod(ApiName = "getitemsunitpricebyproductid", AppName = "transact", Description = "Get Items Unit Price by productId", MethodName = "getitemsunitpricebyproductid", ModuleName = "items", PackageName = "galmelio", ParamName1 = "productid", ParamName2 = "contactid", ParamName3 = "term", ParamName4 = "itemgroupid", UniqueName = "unibase_transact_items_getitemsunitpricebyproductid")]
        public async Task<SelectResponse<List<Galmelio.Transact.Inventory.Infos.Item>>> GetItemsUnitPriceByProductIdAsync(
            SelectRequest request,
            long ProductId,
            long ContactId,
            string term,
            long ItemGroupId)
        {
            SelectResponse<List<Galmelio.Transact.Inventory.Infos.Item>> result = new SelectResponse<List<Galmelio.Transact.Inventory.Infos.Item>>();
            var _priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            var taxManager = DependencyConfig.Resolve<ITaxManager>();
            if (term == "null")
            {
                var i = await this.GetItemsByItemGroupIdIdAsync(request, ItemGroupId);
                result = i;
            }
            else if (ProductId == 0 && !string.IsNullOrEmpty(term))
            {
                // The item group condition is added to the request before GetItemsByTermAsync
                // runs, so the term search is limited to that group.
                Exp exp = request.Filter();
                exp &= Exp.Eq(Galmelio.Transact.Inventory.Infos.Item.Property.ItemGroupId.ToString(), ItemGroupId);
                request.Filter(exp);
                var o = await GetItemsByTermAsync(request, term);
                result = o;
            }
            // The branch comes from the caller's settings and is passed as both branch arguments
            // of the tax lookup.
            long BranchId = request.Identity.GetSetting<long>("branchid");
            IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();
            if (result.Result != null)
            {
                for (int i = 0; i < result.Result.Count; i++)
                {
                    // Unit prices are looked up only when a group is given. An item keeps its
                    // stored UnitPrice when ItemGroupId is 0 or the contact has no matching price.
                    if (ItemGroupId != 0)
                    {
                        SelectResponse<List<Galmelio.Transact.PriceLists.Infos.PriceValue>> unitPrice = await _priceListManager.GetLatestPricesByItemGroupIdAsync(request, "", result.Result[i].LobId, 0, ItemGroupId);
                        // From the latest group prices for the item's line of business, only the
                        // entry for this contact is used, and its ListPrice becomes the item's
                        // unit price.
                        var _unitPrice = unitPrice.Result.Where(p => p.ContactId == ContactId).FirstOrDefault();
                        if (_unitPrice != null)
                        {
                            result.Result[i].UnitPrice = _unitPrice.ListPrice;
                        }
                    }
                    // The tax group is resolved as for a sales invoice. Items with no tax group
                    // keep their current TaxRate.
                    SelectResponse<Galmelio.Transact.Taxes.Infos.TaxGroup> taxgroupinfo = await taxManager.GetTaxGroupAsync(request, InvoiceApplyType.SalesInvoice, result.Result[i].ItemId, BranchId, BranchId, false);

                    var offerId = await _offerManager.GetActiveOfferIdsForOrganizationAsync(request, ContactId);
                    // Offer availability is checked for this item and contact at the current UTC
                    // time, against the contact's active offers.
                    var offers = await _offerManager.GetIsOffersAvailableAsync(request, result.Result[i].ItemId, ContactId, offerId, InvoiceApplyType.SalesInvoice, DateTime.UtcNow);
                    var offerAvailable = false;
                    var focAvailable = false;
                    if (taxgroupinfo.Result != null)
                    {
                        result.Result[i].TaxRate = taxgroupinfo.Result.Rate;
                    }
                    if (offers != null)
                    {
                        // Each flag is read by its key and turned into text before parsing, so the
                        // stored value must read as "True" or "False" in any case. Any other text
                        // makes Convert.ToBoolean throw a FormatException.
                        offerAvailable = Convert.ToBoolean(Convert.ChangeType(offers["Offer Available"], typeof(object)).ToString());
                        focAvailable = Convert.ToBoolean(Convert.ChangeType(offers["FoC Available"], typeof(object)).ToString());
                        result.Result[i].IsOfferAvailable = offerAvailable;
                        result.Result[i].IsFocAvailable = focAvailable;
                    }
                }
            }
            // If neither branch ran, this is the fresh response created at the start, with no
            // items.
            return result;
        }
    }
}
