/*
 * Item-related lookups and maintenance jobs for the inventory item manager. Most lookup methods
 * AND one more condition onto the caller's SelectRequest filter and write it back, so the request
 * passed in is changed by the call. GetRelatedOfferWithPriceAsync builds point-of-sale offer rows,
 * either from POS pack offers or, when there are none, from the details of a Tax record. It then
 * adds pack SKUs, item attributes and aggregate specifications to those rows. The two refresh
 * methods each open a transaction, run a local saveitems routine that stops at the first failed
 * save, and then commit or roll back. SaveWarrantyAsync chains stock, item and item-warranty
 * lookups before it writes a warranty row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Documents.Managers;
using Galmelio.Transact.Inventory.Documents.Enums;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Items.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Offers.Requests;
using Galmelio.Transact.PriceLists.Enums;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Newtonsoft.Json;
using Galmelio.Transact.Inventory.Managers;

using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Galmelio.Dcms.Documents.Entities;
using Unibase.Core;
using Unibase.Dependency;
using Galmelio.CRM.Services.Managers;
using Item = Galmelio.Transact.Inventory.Infos.Item;
using Warranty = Galmelio.Transact.Inventory.Infos.Warranty;
using Stock = Galmelio.Transact.Inventory.Infos.Stock;

using ItemAvailability = Galmelio.Transact.Inventory.Infos.ItemAvailability;
using ItemWarranty = Galmelio.Transact.Inventory.Infos.ItemWarranty;
namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        #region Items

        /// <summary>
        /// Searches items by name text and adds a unit price to each item found. Both queries run
        /// with the same request, so the name filter applies to the item list and to the PriceValue
        /// list.
        /// </summary>
        public async Task<SelectResponse<List<Item>>> GetItemsByTermAsync(SelectRequest request, string searchtext)
        {          
            var response = new SelectResponse<List<Item>>();
            Exp filter = request.Filter();
            var priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            // An empty search text and the literal text "undefined" both leave the incoming filter
            // unchanged, so every item the request already selects is returned.
            if (!string.IsNullOrEmpty(searchtext) && searchtext != "undefined")
            {
                filter &= Exp.Like(Item.Property.ItemName.ToString(), searchtext);
                // The widened filter must be stored back on the request, because GetListAsync
                // reads the filter from the request and not from the local variable.
                request.Filter(filter);
            }
            response = await base.GetListAsync<Item>(request);

            var unitprice = await base.GetListAsync<PriceValue>(request);
            if(response.Result.Count != 0)
            {
                for (int i = 0; i < response.Result.Count; i++)
                {
                    // Only the first PriceValue whose ItemId equals the item's __Id is used. Items
                    // with no matching price keep whatever UnitPrice the item query returned.
                    var _unitPrice = unitprice.Result.Where(x => x.ItemId == response.Result[i].__Id).FirstOrDefault();                   
                    if (_unitPrice is not null)
                    {
                        response.Result[i].UnitPrice = _unitPrice.ListPrice;
                    }
                }
            }
            return response;
        }
        #endregion
        /// <summary>
        /// Builds a list of Pos rows, one per product and pack pairing, each carrying pack details,
        /// pack SKU and serialized specifications. The data comes from POS pack offers when any
        /// exist, and otherwise from the Details of the Tax record whose ContentTypeId equals
        /// model.BacklogTid.
        /// </summary>
        [ActionMethod(AppName = "transact", ModuleName = "items", PackageName = "galmelio", MethodName = "getrelatedofferwithprice", ApiName = "getrelatedofferwithprice", Description = "Get Items offers with price", UniqueName = "galmelio_transact_items_getrelatedofferwithprice")]
        public async Task<ActionResponse<List<Pos>>> GetRelatedOfferWithPriceAsync(ActionRequest request, RelatedPlans model)
        {
            var data = new ActionResponse<List<Pos>>();
            var context = Context(request);
        

            // Each returned pack row links a parent ItemId to a PackItemId and has a MinQty and
            // its own price lookup.
            var pospacks = await _IPosManager.GetPosOfferWithPack(request, model.ProductIds);
            if (pospacks.Result is not null && pospacks.Result.Count > 0)
            {
                foreach (var pack in pospacks.Result)
                {
                    // The local functions capture the current pack, so each call queries for this
                    // iteration's ItemId and PackItemId only.
                    async Task<SelectResponse<Galmelio.Transact.Inventory.Infos.Item>> ParentItem()
                    {
                        var resp = await base.GetSingleAsync<Item>(new SelectRequest(request.Headers, EntityState.Both, request.AccessInfo), Exp.Eq(Item.Property.ItemId.ToString(), pack.ItemId));
                        return resp;
                    }

                    async Task<SelectResponse<List<Item>>> ChildItem()
                    {
                        var resp = await base.GetListAsync<Item>(new SelectRequest(request.Headers, EntityState.Both, request.AccessInfo), Exp.Eq(Item.Property.ItemId.ToString(), pack.PackItemId));
                        return resp;
                    }

                    async Task<SelectResponse<List<PriceEntry>>> PriceEntry()
                    {
                        var price = await _IPosManager.GetPackItemPrice(request, pack);
                        return price;
                    }

                    // Gathers every pack row that shares this ItemId and PackItemId pair and
                    // serializes them to JSON. If two offer rows both pair item 5 with pack item
                    // 9, each of their Pos rows gets a JSON array holding both rows.
                    string Packs(long itemid, long PackItemId)
                    {
                        var res = pospacks.Result.Where(x => x.ItemId == itemid && x.PackItemId == PackItemId).ToList();
                        return JsonConvert.SerializeObject(res);
                    }

                    // The three lookups run one after another. The parent item must exist, since
                    // its ItemName, UOMName and SKU are read without a null check.
                    var pitem = await ParentItem();
                    var citem = await ChildItem();
                    var price = await PriceEntry();
                    // PackCount is MinQty cast to int, which drops any fraction. AmountPerPack is
                    // the UnitPrice of the first price entry, or 0 when there are no entries.
                    var poffer = new Pos
                    {
                        ItemId = pack.ItemId,
                        ItemName = pitem.Result.ItemName,
                        UOMName = pitem.Result.UOMName,
                        Packs = Packs(pack.ItemId, pack.PackItemId),
                        ProductGroupName = "",
                        SKU = pitem.Result.SKU,
                        Pack = new Pack
                        {
                            ItemId = pack.PackItemId,
                            PackName = citem.Result?.FirstOrDefault()?.ItemName,
                            PackCount =(int) pack.MinQty,
                            AmountPerPack = price.Result?.FirstOrDefault()?.UnitPrice ?? 0,
                            PriceEntry = price.Result
                        }
                    };

                    data.Result.Add(poffer);

                }
            }
            else
            {
                // Fallback path: only the first matching Tax row is used. Its Details become
                // packs, with GS2Id as the pack ItemId, GS2Name as both names and FetchID cast to
                // int as PackCount.
                var resp = await base.GetListAsync<Tax>(new SelectRequest(), Exp.Eq(Tax.Property.ContentTypeId.ToString(), model.BacklogTid));
                if (resp.Status == ResponseStatus.Success && resp.Result.Count > 0)
                {
                    var entry = resp.Result[0].Details;
                    var query = entry.Select(ke => new Pack()
                    {
                        ItemId = ke.GS2Id,
                        ItemName = ke.GS2Name,
                        PackName = ke.GS2Name,
                        PackCount = (int)ke.FetchID
                    }).AsQueryable();
                    // Every requested product is paired with every pack, so 2 products and 3
                    // detail rows give 6 Pos rows.
                    var r1 = await _itemManager.GetItemByIdsAsync(new SelectRequest(), model.ProductIds);
                    foreach(var item in r1.Result)
                    {
                        var poffer = new Pos
                        {
                            ItemId = item.__Id,
                            ItemName = item.ItemName,
                            UOMName = item.UOMName,
                            ProductGroupName = "",
                            SKU = item.SKU,
                        };
                        foreach (var i in query)
                        {
                            // Each pairing gets the result of Clone().ShallowClone() on the
                            // product's Pos and on the pack, and the pack is attached to that
                            // result before it is added.
                            var c = poffer.Clone().ShallowClone();
                            var pack = i.Clone().ShallowClone();
                            c.Pack = pack;
                            data.Result.Add(c);
                        }
                    }
                }
            }
            // Pack must be set on every row here, because x.Pack.ItemId is read directly. Both
            // branches above assign a Pack to each row they add.
            var ids = data.Result.Select(x => x.Pack.ItemId).ToList();
            var items = await _itemManager.GetItemByIdsAsync(new SelectRequest(), ids);
            foreach (var i in data.Result)
            {
                // The pack SKU is matched by pack item id. It stays null when the item lookup has
                // no result or no matching item.
                i.Pack.Sku = items.Result?.Where(x => x.__Id == i.Pack.ItemId).FirstOrDefault()?.SKU;
            }
            Exp filter = Exp.True;
            // The ItemId IN filter over pack item ids is reused twice: alone for the attribute
            // request, and ANDed with the Aggregate criterion for the specification request.
            Exp IdExp = Exp.In(Item.Property.ItemId.ToString(), ids);
            filter = IdExp;
            var selectRequest = new SelectRequest();
            selectRequest.Filter(filter);
            selectRequest.Sortings.Clear();
            selectRequest.OrderBy(Item.Property.ItemName.ToString());
            // The request is filtered on pack item ids and sorted by item name, while the id list
            // passed alongside it holds the parent ItemIds of the Pos rows.
            var itemAttributesList = await _IPosManager.GetPosAttributes(selectRequest, data.Result.Select(x => x.ItemId).ToList());
            var itemAttributes = _IPosManager.Clone().ShallowClone(itemAttributesList);
            var spreq = new SelectRequest();
            Exp spFilter = Exp.Eq(Specifications.Property.Criteria.ToString(), SpecificationCriteriaEnum.Aggregate);
            spFilter = IdExp & spFilter;
            spreq.Filter(spFilter);
            spreq.Sortings.Clear();
            spreq.OrderBy(Specifications.Property.Name.ToString());
            var ss = await base.GetListAsync<Specifications>(spreq);
            var spres = ss;
            // A failed specification query copies its status and message into the response, with
            // an empty report, but the rows are still processed and returned.
            if (ss.Status != ResponseStatus.Success)
            {
                var report = "";
                data.SetResponse(ss.Status, ss.Message, report);
            }
            foreach (var d in data.Result)
            {
                // A row without a pack borrows the first pack found on a row for a different
                // ItemId. If there is no such row, Pack stays null.
                if (d.Pack == null)
                {
                    d.Pack = data.Result.Where(x => x.ItemId != d.ItemId).Select(i => i.Pack).FirstOrDefault();
                }
                if (itemAttributes.Result != null && itemAttributes.Result.Specifications != null)
                {
                    // Each attribute specification whose SpecificationId matches a loaded
                    // Specifications __Id takes that record's Name and SequenceNo. Unmatched
                    // entries keep their values.
                    itemAttributes.Result.Specifications.ForEach(c =>
                    {
                        var sp = spres.Result?.Where(x => x.__Id == c.SpecificationId).FirstOrDefault();
                        if (sp != null)
                        {
                            c.SpecificationName = sp.Name;
                            c.SequenceNo = sp.SequenceNo;
                        }
                        // Specifications is written only while it is empty, so a row keeps the
                        // first serialization assigned to it, and every row receives the same
                        // shared attribute list.
                        if (string.IsNullOrEmpty(d.Specifications))
                        {
                            d.Specifications = JsonConvert.SerializeObject(itemAttributes.Result.Specifications, Formatting.Indented);
                        }
                    });
                }
            }
            return data;
        }

        /// <summary>
        /// Creates an inventory item for each room-type service master that has no item yet. All
        /// items created in one run carry the same refresh id, taken from the refresh history
        /// prefix plus serial number, and the same UTC timestamp.
        /// </summary>
        public async Task<ActionResponse<Item>> RefreshServiceItemsAsync(ActionRequest request)
        {
            var datetime = DateTime.UtcNow;
            // Holds the RoomTypeId of every existing item flagged IsRoomType. A service master
            // whose __Id is already in this list is skipped.
            var exists = new List<long>();
            var refreshid = "";

            var response = new ActionResponse<Item>();
            // The transaction is opened before any reads, so the item saves and the refresh
            // history entry are committed or rolled back together.
            var tran = await this.BeginTransactionAsync(request);
            var docResponse = await _documentManager.GetRefreshHistoryAsync(request, new Galmelio.Transact.Documents.Requests.DocsRequest());
            refreshid = docResponse.Result.Prefix + docResponse.Result.SNo;
            if (docResponse.Result != null)
            {
                async Task<ActionResponse<Item>> saveitems()
                {
                    var r1 = await _itemManager.GetItemsAsync(new SelectRequest());
                    r1.Result.ForEach(r => { if (r.IsRoomType == true) exists.Add(r.RoomTypeId); });
                    var r = await _serviceManager.GetAllServiceMastersAsync(new SelectRequest());
                    if (r.Status == ResponseStatus.Success)
                    {
                        foreach (var s in r.Result)
                        {
                            if (s.IsRoomType == true && !exists.Contains(s.__Id))
                            {
                                // Item group 1 and the first unit of measure in the list are used
                                // for every new item, and both are fetched again for each master.
                                var pg = await GetItemGroupAsync(new SelectRequest(), 1);
                                var uom = await GetUOMsAsync(new SelectRequest());
                                // The new item takes its SKU and name from the master's room type
                                // code and name. It is priced per day at the master's Tariff,
                                // placed in warehouse 1, and active.
                                var item_request = new Galmelio.Transact.Inventory.Requests.Item
                                {
                                    SKU = s.RoomTypeCode,
                                    UPC = "",
                                    EANx = "",
                                    ItemName = s.RoomTypeName,
                                    ItemDescription = "-",
                                    ItemGroupId = (int)pg.Result.__Id,
                                    UOMId = uom.Result.FirstOrDefault().__Id,
                                    UOMName = uom.Result.FirstOrDefault().UOMName,
                                    PackSize = 0,
                                    PackCount = 0,
                                    Category = 0,
                                    ReferenceId = 0,
                                    Reference = "",
                                    IsActive = true,
                                    WarehouseId = 1,
                                    StockId = 0,
                                    ProductId = 0,
                                    BrandId = 0,
                                    HasSerial = false,
                                    ExpDateExists = false,
                                    PartNumber = "-",
                                    Tags = "-",
                                    Manufacturer = "-",
                                    DateOfManufacture = DateTime.UtcNow,
                                    PurchasesUOM = "",
                                    ExtraField1 = "",
                                    ExtraField2 = "",
                                    ExtraField3 = "",
                                    ExtraField4 = "",
                                    ExtraField5 = "",
                                    ExtraField6 = "",
                                    RoomTypeId = s.__Id,
                                    IsRoomType = s.IsRoomType,
                                    ServiceId = (int)s.ServiceID,
                                    ServiceModeId = s.ServiceModeId,
                                    ServiceModeCode = s.ServiceModeCode,
                                    ServiceModeName = s.ServiceModeName,
                                    ServiceId1 = s.ServiceId1,
                                    ServiceName = s.ServiceName,
                                    ServiceType = s.ServiceType,
                                    RoomTypeCode = s.RoomTypeCode,
                                    RoomTypeName = s.RoomTypeName,
                                    PricingTypeId = (long)PricingType.Days,
                                    PricePerUnit = s.Tariff,
                                };
                                item_request.RefreshId = refreshid;
                                item_request.RefreshDate = datetime;
                                // The first failed save ends saveitems with an error, and the
                                // caller then rolls back every item saved earlier in this run.
                                var result = await _itemManager.SaveItemAsync(request, item_request);
                                if (result.Status != ResponseStatus.Success)
                                {
                                    return ActionResponse<Item>.CreateErrorResponse(result.Status.ToString(), result.Message);
                                }
                            }
                        }
                    }
                    return ActionResponse<Item>.CreateSuccessResponse("Saved Successfully");
                }
                var resp = await saveitems();
                if (resp.Status == ResponseStatus.Success)
                {
                    // The refresh history is recorded only after all items are saved, and inside
                    // the same transaction that is then committed.
                    await _documentManager.SaveRefreshHistoryAsync(request, new Galmelio.Transact.Documents.Requests.DocsRequest() { });
                    await this.CommitTransactionAsync(tran);
                    return ActionResponse<Item>.CreateSuccessResponse("Saved Successfully");
                }
                else
                {
                    await this.RollbackTransactionAsync(tran);
                    return ActionResponse<Item>.CreateErrorResponse(resp.Status.ToString(), resp.Message);
                }
            }
            return response;
        }

        /// <summary>
        /// Fills in HsnId and GSTRate for goods items that lack either value, by looking up the HSN
        /// master through the item's HSN code. The whole pass runs in one transaction.
        /// </summary>
        public async Task<ActionResponse<Item>> RefreshHSNsAsync(ActionRequest request)
        {
            var response = new ActionResponse<Item>();
            var tran = await this.BeginTransactionAsync(request);

            async Task<ActionResponse<Item>> saveitems()
            {
                Exp filter = Exp.Eq(Item.Property.SkuTypeId.ToString(), SkuType.GOODS);
                // Selects items where SkuTypeId is GOODS and where HsnId is 0 or Gstrate is 0. An
                // item that has an HsnId but a rate of 0 is therefore picked up again.
                filter = filter & (Exp.Eq(Item.Property.HsnId.ToString(), 0) | Exp.Eq(Item.Property.Gstrate.ToString(), 0));
                var r1 = await _itemManager.GetItemListAsync(new SelectRequest(filter: filter));
                foreach (var r in r1.Result)
                {
                    // Items whose HSN code has no master record are skipped without an error.
                    var info = await this.GetHsnAsync(new SelectRequest(), r.Hsn);
                    if (info.Status == ResponseStatus.Success && info.Result is not null)
                    {
                        // The save request carries only the item id, its HSN code, the HSN master
                        // id and the rate taken from the master's GST category.
                        var item_request = new Galmelio.Transact.Inventory.Requests.Item
                        {
                            __Id = r.__Id,
                            HSN = r.HSN,
                            HsnId = info.Result.__Id,
                            GSTRate = info.Result.GSTCategory.Rate
                        };
                        filter = Exp.True;
                        if (r.Hsn == item_request.HSN)
                        {
                            // The first failed save returns an error, and the outer code rolls
                            // back every update made earlier in this run.
                            var result = await _itemManager.SaveItemAsync(request, item_request);
                            if (result.Status != ResponseStatus.Success)
                            {
                                return ActionResponse<Item>.CreateErrorResponse(result.Status.ToString(), result.Message);
                            }
                        }
                    }
                }
                return ActionResponse<Item>.CreateSuccessResponse("Saved Successfully");
            }
            var resp = await saveitems();
            // On success the transaction is committed and the empty response created at the start
            // is returned.
            if (resp.Status == ResponseStatus.Success)
            {
                await this.CommitTransactionAsync(tran);
            }
            else
            {
                await this.RollbackTransactionAsync(tran);
                return ActionResponse<Item>.CreateErrorResponse(resp.Status.ToString(), resp.Message);
            }
            return response;
        }

        #region Hsn
        /// <summary>
        /// Returns the single HSN master whose HsnCode equals the given code, within whatever
        /// filter the request already holds.
        /// </summary>
        public async Task<SelectResponse<Hsn>> GetHsnAsync(SelectRequest request, string HsnCode)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(Hsn.Property.HsnCode.ToString(), HsnCode);
            request.Filter(filter);
            return await base.GetSingleAsync<Hsn>(request);
        }
        #endregion

        #region ItemGroups
        /// <summary>
        /// Finds one item group by exact name, added to the request's existing filter.
        /// </summary>
        public async Task<SelectResponse<ItemGroups>> GetItemGroupsAsync(SelectRequest request, string ItemGroupName)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(ItemGroups.Property.ItemGroupName.ToString(), ItemGroupName);
            request.Filter(filter);
            return await base.GetSingleAsync<ItemGroups>(request);
        }

        [SelectMethod(AppName = "transact", ModuleName = "items", PackageName = "galmelio", MethodName = "getitemgroup", ApiName = "getitemgroup", Description = "getitemgroup", UniqueName = "unibase_transact_items_getitemgroup", ParamName1 = "itemgroupid")]
        public async Task<SelectResponse<ItemGroups>> GetItemGroupAsync(SelectRequest request, long ItemGroupId)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(ItemGroups.Property.ItemGroupId.ToString(), ItemGroupId);
            request.Filter(filter);
            return await base.GetSingleAsync<ItemGroups>(request);
        }

        [SelectMethod(AppName = "transact", ModuleName = "items", PackageName = "galmelio", MethodName = "getitemgrouplist", ApiName = "getitemgrouplist", Description = "getitemgrouplist", UniqueName = "unibase_transact_items_getitemgrouplist")]
        public async Task<SelectResponse<List<ItemGroups>>> GetItemGroupListAsync(SelectRequest request)
        {
            return await base.GetListAsync<ItemGroups>(request);
        }

        /// <summary>
        /// Lists item groups that belong to the given tariff group.
        /// </summary>
        public async Task<SelectResponse<List<ItemGroups>>> GetItemGroupsByTarrifGroupAsync(SelectRequest request, long TariffGroupid)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(ItemGroups.Property.TariffGroupId.ToString(), TariffGroupid);
            request.Filter(filter);
            return await base.GetListAsync<ItemGroups>(request);
        }

        [SelectMethod(AppName = "transact", ModuleName = "items", PackageName = "galmelio", MethodName = "getuomslist", ApiName = "getuomslist", Description = "getuomslist", UniqueName = "unibase_transact_items_getuomslist")]
        public async Task<SelectResponse<List<Uom>>> GetUOMsAsync(SelectRequest request)
        {
            Exp filter = request.Filter();
            request.Filter(filter);
            return await base.GetListAsync<Uom>(request);
        }

        #endregion

        #region Products

        /// <summary>
        /// Finds one product that matches name, inventory type and line of business all at once.
        /// These conditions replace a null request filter and are ANDed onto any other filter.
        /// </summary>
        public async Task<SelectResponse<Product>> GetProductAsync(SelectRequest request, string ProductName, int InventoryTypeId, long LobId)
        {
            Exp filter;
            filter = Exp.Eq(Product.Property.ProductName.ToString(), ProductName);
            filter &= Exp.Eq(Product.Property.InventoryTypeId.ToString(), InventoryTypeId);
            filter &= Exp.Eq(Product.Property.LobId.ToString(), LobId);
            filter = request.Filter() == null ? filter : request.Filter() & filter;

            request.Filter(filter);
            return await base.GetSingleAsync<Product>(request);
        }


        #endregion

        #region VersionGuidChecksum

        /// <summary>
        /// Finds one item by its VersionGUID value.
        /// </summary>
        public async Task<SelectResponse<Item>> GetItemsByGuidAsync(SelectRequest request, string VersionGuid)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(Item.Property.VersionGUID.ToString(), VersionGuid);
            request.Filter(filter);
            return await base.GetSingleAsync<Item>(request);
        }

        #endregion

        #region Itembyname
        /// <summary>
        /// Finds one item whose name matches exactly, unlike the LIKE match in GetItemsByTermAsync.
        /// </summary>
        public async Task<SelectResponse<Item>> GetItembyNameAsync(SelectRequest request, string itemname)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(Item.Property.ItemName.ToString(), itemname);
            request.Filter(filter);
            return await base.GetSingleAsync<Item>(request);
        }
        #endregion

        #region ItemAvailability

        /// <summary>
        /// Reports the available quantity of an item for one MRP at a branch as packs and loose
        /// pieces, plus the MRP value when the MRP record exists.
        /// </summary>
        [SelectMethod(AppName = "transact", ModuleName = "items", PackageName = "galmelio", MethodName = "getitemmrpavailability", ApiName = "Get itemavailability", Description = "Get itemavailability", UniqueName = "galmelio_transact_items_getitemmrpavailability", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "mrpid")]
        public async Task<SelectResponse<ItemAvailability>> GetItemMrpAvailabilityAsync(SelectRequest request, long ItemId, long BranchId, long mrpid)
        {
            var result = await GetAvailableMRPQtyAsync(request, ItemId, BranchId, mrpid, false);

            var iteminfo = await GetItemAsync(request, ItemId);
            var info = new ItemAvailability();
            int Packs = 0;
            int Pieces = 0;

            // A zero PackCount or PackSize is replaced with 1 on the loaded item so the divisions
            // below never divide by zero. A unit with neither set therefore counts as one piece
            // per pack.
            if (iteminfo.Result.PackCount == 0)
            {
                iteminfo.Result.PackCount = 1;
            }
            if (iteminfo.Result.PackSize == 0)
            {
                iteminfo.Result.PackSize = 1;
            }
            decimal Quantity = new decimal();
            // When the quantity lookup fails, Quantity, Packs and Pieces all stay 0.
            if (result.Status != ResponseStatus.Failure)
            {
                decimal value = result.Result;
                Quantity = Convert.ToDecimal(value);
                // One pack holds PackCount × PackSize units. With PackCount 2 and PackSize 5, a
                // Quantity of 20 gives 20 / 10 = 2 packs, and then (20 − 2 × 10) / 5 = 0 pieces.
                Packs = (int)RoundHelper.AwayFromZero(request, (Convert.ToDecimal(Quantity) / (iteminfo.Result.PackCount * iteminfo.Result.PackSize)));

                Pieces = (int)RoundHelper.AwayFromZero((Convert.ToDecimal(Quantity) - (Packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize)) / iteminfo.Result.PackSize, 0);


            }
            info = new ItemAvailability
            {
                Packs = Packs,
                Pieces = Pieces,
                Quantity = Quantity,
                ItemId = ItemId,
                MrpId = mrpid
            };
            // The MRP lookup runs even when the quantity lookup failed. Mrp is set only if a
            // record is returned.
            var manager = DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();
            var mrpinfo = await manager.GetMrpAsync(request, mrpid);
            if(mrpinfo.Result is not null)
            {
                info.Mrp = mrpinfo.Result.Mrp;
            }
           

            var dr = new SelectResponse<ItemAvailability>();
            dr.Result = info;
            var data = dr;
            return data;
        }
        #endregion

        #region Warranty
        /// <summary>
        /// Finds the warranty row for one stock entry and item pair.
        /// </summary>
        public async Task<SelectResponse<Warranty>> GetWarrantyAsync(SelectRequest request, long StockId, long ItemId)
        {
            Exp filter = request.Filter();

            filter &= Exp.Eq(Warranty.Property.StockId.ToString(), StockId);
            filter &= Exp.Eq(Warranty.Property.ItemId.ToString(), ItemId);

            request.Filter(filter);
            return await base.GetSingleAsync<Warranty>(request);
        }

        #endregion

        #region ItemWarranty

        /// <summary>
        /// Loads the warranty settings (tenure type and length) configured for an item.
        /// </summary>
        public async Task<SelectResponse<ItemWarranty>> GetItemWarrantyByItemIdAsync(SelectRequest request, long ItemId)
        {
            Exp filter = request.Filter();

            filter &= Exp.Eq(ItemWarranty.Property.ItemId.ToString(), ItemId);

            request.Filter(filter);
            return await base.GetSingleAsync<ItemWarranty>(request);
        }

        #endregion

        #region ItemWarranty

        /// <summary>
        /// Activates a warranty for the unit with the given serial number. The serial number is
        /// matched against either SerialNo or ExternalSerialNo. The unit must be delivered, its
        /// item must have warranty settings, and the stock and item pair must have no warranty row
        /// yet. Each failed check returns its own error message.
        /// </summary>
        [ActionMethod(AppName = "transact", ModuleName = "items", PackageName = "galmelio", MethodName = "savewarrantyasync", ApiName = "savewarrantyasync", Description = "savewarrantyasync", UniqueName = "galmelio_transact_items_savewarrantyasync")]
        public async Task<ActionResponse<Warranty>> SaveWarrantyAsync(ActionRequest arequest, Galmelio.Transact.Inventory.Requests.Warranty Obj)

        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
            // srequest is reused for the later lookups. GetItemWarrantyByItemIdAsync and
            // GetWarrantyAsync AND their own conditions onto whatever filter it holds at that
            // point.
            Exp filter = srequest.Filter();

            filter &= Exp.Or(Exp.Eq(Stock.Property.SerialNo.ToString(), Obj.SerialNo), Exp.Eq(Stock.Property.ExternalSerialNo.ToString(), Obj.SerialNo));
            srequest.Filter(filter);
            var StockInfo = await GetSingleAsync<Stock>(srequest);
            if (StockInfo.Result != null)
            {
                var ItemInfo = await GetItemAsync(srequest, StockInfo.Result.ItemId);
                if (ItemInfo.Result != null)
                {
                    DateTime Todate = DateTime.UtcNow;
                    var ItemWarrantyInfo = await GetItemWarrantyByItemIdAsync(srequest, ItemInfo.Result.ItemId);
                    if (ItemWarrantyInfo.Result != null)
                    {
                        // TenureTypeId 1 adds TenureType days, 2 adds months and any other value
                        // adds years. For example, type 2 with TenureType 12 ends the warranty 12
                        // months after WarrantyFromDate. Months and years cast TenureType to int.
                        if (ItemWarrantyInfo.Result.TenureTypeId == 1) Todate = Obj.WarrantyFromDate.AddDays(ItemWarrantyInfo.Result.TenureType);
                        else if (ItemWarrantyInfo.Result.TenureTypeId == 2) Todate = Obj.WarrantyFromDate.AddMonths((int)ItemWarrantyInfo.Result.TenureType);
                        else Todate = Obj.WarrantyFromDate.AddYears((int)ItemWarrantyInfo.Result.TenureType);
                    }
                    else
                    {
                        return ActionResponse<Warranty>.CreateErrorResponse("1", "Please configure Item Warranty Setting for item - " + ItemInfo.Result.ItemName + "( " + ItemInfo.Result.SKU + " )");
                    }


                    // Only stock whose status is Delivered can have a warranty activated. Any
                    // other status returns an error that names the serial number.
                    if (StockInfo.Result.StockStatusId == (int)Enums.StockStatus.Delivered)
                    {
                        var WarrantyInfo = await GetWarrantyAsync(srequest, StockInfo.Result.StockId, ItemInfo.Result.ItemId);

                        if (WarrantyInfo.Result == null)
                        {
                            // The new row is flagged as new with a default id, so the repository
                            // inserts it. Both expiry dates are set to the current UTC time, and
                            // ContactId is left at its default.
                            var entity = new WarrantyEntity
                            {
                                __IsNewEntity = true,
                                __Id = default,
                                StockId = StockInfo.Result.StockId,
                                ItemId = ItemInfo.Result.ItemId,
                                ContactName = Obj.ContactName,
                                ContactId = default,
                                PhoneNumber = Obj.PhoneNumber,
                                EnableWarranty = true,
                                WarrantyFromDate = Obj.WarrantyFromDate,
                                WarrantyToDate = Todate,
                                ExpiryFromDate = DateTime.UtcNow,
                                ExpiryToDate = DateTime.UtcNow,
                            };


                            var result = await _repository.SaveAsync(arequest, entity);
                            if (result.Status == ResponseStatus.Success)
                            {

                                return ActionResponse<Warranty>.CreateSuccessResponse("Warranty Saved Successfully");

                            }
                            return ActionResponse<Warranty>.CreateErrorResponse(result.Status.ToString(), "Warranty not saved");
                        }
                        else
                        {
                            return ActionResponse<Warranty>.CreateErrorResponse("1", Obj.SerialNo + " - Warranty already Activated - " + Obj.SKU);
                        }
                    }
                    else
                    {
                        return ActionResponse<Warranty>.CreateErrorResponse("1", Obj.SerialNo + " - SerialNo is not  Delivered ");
                    }
                }
                else
                {
                    return ActionResponse<Warranty>.CreateErrorResponse("1", "Item Not Found");
                }

            }
            else
            {
                return ActionResponse<Warranty>.CreateErrorResponse("1", "SerialNo - " + Obj.SerialNo + " Not Found");
            }

            return ActionResponse<Warranty>.CreateSuccessResponse("Saved Successfully");
        }
        #endregion


        #region Specifications
        /// <summary>
        /// Lists the specification definitions that belong to one product group.
        /// </summary>
        [SelectMethod(AppName = "transact", ModuleName = "items", PackageName = "galmelio", MethodName = "getspecificationsbyitemgroup", ApiName = "Get Specifications By ItemGroup", Description = "GetSpecifications By ItemGroupAsync", UniqueName = "galmelio_transact_items_getspecificationsbyitemgroup", ParamName1 = "productgroupid")]
        public async Task<SelectResponse<List<Specifications>>> GetSpecificationsByItemGroupAsync(SelectRequest request, long ProductGroupId)
        {
            Exp filter = request.Filter();
            filter &= Exp.Eq(Specifications.Property.ProductGroupId.ToString(), ProductGroupId);
            request.Filter(filter);
            return await base.GetListAsync<Specifications>(request);
        }
        #endregion
       

    }
}
