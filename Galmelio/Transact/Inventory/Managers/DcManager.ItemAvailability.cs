/*
 * Builds delivery-challan line suggestions from an invoice, imports stock-availability entries
 * from an SAP-shaped list, saves single availability records, and reads challans, challan items
 * and availability rows by various keys. GetInvoiceItemsAsync takes the invoice header and lines
 * from the invoice manager and, for each line, fetches item details, BoM children, available stock
 * and alternate-unit data from the item manager, then splits quantities into packs and pieces. The
 * list import turns loose objects into typed entries, resolves item and branch, and passes each
 * entry to the single-record save, which runs inside a request transaction. Many lookups read the
 * request's current filter, AND their own conditions onto it and write it back, so conditions
 * already on the request still apply.
 */
using DcTypes = Galmelio.Transact.Inventory.Enums.DcType;
using System;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using System.Collections.Generic;
using System.Dynamic;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Entities;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Platform.Helpers;
using Newtonsoft.Json;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Data.Sorting;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Galmelio.Transact.Invoices.Infos;
using ItemAvailability = Galmelio.Transact.Inventory.Infos.ItemAvailability;

using Dc = Galmelio.Transact.Inventory.Infos.Dc;
using DcItem = Galmelio.Transact.Inventory.Infos.DcItem;
using Item = Galmelio.Transact.Inventory.Infos.Item;
using BatchModel = Galmelio.Transact.Invoices.Infos.Batch;
using MRP = Galmelio.Transact.PriceLists.Infos.MRP;
using Branch = Galmelio.CRM.Companies.Infos.Branch;
namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// Exposed as the "getinvoiceitems" select API. It returns one DcItem per invoice line,
        /// with delivered, damaged and missing quantities starting at zero and the pending quantity
        /// equal to the invoiced quantity. An invoice with no lines gives a success response with
        /// an empty list.
        /// </summary>
        [SelectMethod(ApiName = "getinvoiceitems", ParamName1 = "invoiceid", ParamName2 = "branchid", ParamName3 = "dctypeid", AppName = "transact", Description = "get Invoice Item details", UniqueName = "galmelio_transact_dc_getinvoiceitems", MethodName = "getinvoiceitems", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<List<DcItem>>> GetInvoiceItemsAsync(SelectRequest srequest, long InvoiceId, long BranchId, int DcTypeId)
        {
            List<DcItem> models = new List<DcItem>();
            // Both managers are resolved from the dependency container on every call, not held as
            // fields.
            IItemManager _itemmanager = DependencyConfig.Resolve<IItemManager>();
            Invoices.Managers.IInvoiceManager _invoicemanager = DependencyConfig.Resolve<Invoices.Managers.IInvoiceManager>();
            // The invoice header is used only to copy LobId and OrderId onto each row.
            SelectResponse<Invoices.Infos.Invoice> InvoiceInfo = await _invoicemanager.GetInvoiceAsync(srequest,InvoiceId);
            SelectResponse<List<InvoiceItem>> InvoiceItemInfo = await _invoicemanager.GetInvoiceItemsAsync(srequest,InvoiceId);
            if (InvoiceItemInfo.Result.Count > 0)
            {
                foreach (Invoices.Infos.InvoiceItem item in InvoiceItemInfo.Result)
                {
                    SelectResponse<Item> iteminfo = await _itemmanager.GetItemAsync(srequest, item.ItemId);
                    string Itemtype = null ;

                    // Batch tracking wins over MRP: an item with both flags set is typed
                    // "BatchNo". With neither flag set, ItemType stays null.
                    if (iteminfo.Result!=null && iteminfo.Result.EnableBatchNo ==true)
                    {
                        Itemtype = "BatchNo";
                    }
                    else if (iteminfo.Result.EnableMRP==true)
                    {
                        Itemtype= "MRP";
                    }

                    bool IsClaim = false;
                    // Delivery-claim and inventory-claim challans pass IsClaim as true to the
                    // availability lookup, so they read claim stock; every other challan type
                    // reads regular stock.
                    if (DcTypeId == (int)DcTypes.DeliveryClaim || DcTypeId == (int)DcTypes.InventoryClaim)
                    {
                        IsClaim = true;
                    }

                    bool IsBomItem = false;
                    // A line is flagged as a BoM item when at least one BoM row names this item as
                    // its parent.
                    SelectResponse<List<ItemBoM>> BOMItems = await _itemmanager.GetItemBoMByParentItemIdAsync(srequest, item.ItemId);
                    if (BOMItems.Result.Count > 0)
                    {
                        IsBomItem = true;
                    }

                    SelectResponse<ItemAvailability> ItemAvailQtyinfo = await _itemmanager.GetItemAvailabilityAsync(srequest, item.ItemId, BranchId,IsClaim);
                    // When no availability record exists, the available quantity is zero and
                    // TotalPieces on the row is also zero.
                    decimal availQty = ItemAvailQtyinfo.Result == null ? decimal.Zero : ItemAvailQtyinfo.Result.Quantity;
                    // A zero pack count or pack size on the item record or the invoice line is
                    // treated as 1, so a zero never reaches later arithmetic on these fields.
                    if (iteminfo.Result.PackCount == 0) iteminfo.Result.PackCount = 1;
                    if (iteminfo.Result.PackSize == 0) iteminfo.Result.PackSize = 1;
                    if (item.PackCount == 0) item.PackCount = 1;
                    if (item.PackSize == 0) item.PackSize = 1;
                    // A pack holds PackCount × PackSize units, and a piece holds PackSize units.
                    // For example, 250 available units with PackCount 10 and PackSize 12 gives 120
                    // units per pack. 250 / 120 ≈ 2.08, which becomes 2 packs after the int cast.
                    // The remaining 10 units divided by 12 ≈ 0.83, which rounds to 1 piece.
                    int availPacks = (int)RoundHelper.AwayFromZero(srequest, availQty / (item.PackCount * item.PackSize));
                    int availPieces = (int)RoundHelper.AwayFromZero((availQty - availPacks * item.PackCount * item.PackSize) / item.PackSize,0);

                    int pendingPacks = 0;
                    int pendingPieces = 0;
                    // The invoiced quantity is split into packs and pieces with the same two-step
                    // arithmetic, using the request's rounding for packs and zero decimals for
                    // pieces.
                    pendingPacks = (int)RoundHelper.AwayFromZero(srequest, item.Quantity / (item.PackCount * item.PackSize));
                    pendingPieces = (int)RoundHelper.AwayFromZero((item.Quantity - pendingPacks * item.PackCount * item.PackSize) / item.PackSize,0);
                    decimal PendingQty = item.Quantity;

                    SelectResponse<UOMSchemaDetails> UomInfo = new SelectResponse<UOMSchemaDetails>();
                    // Alternate unit ids 0 and 1 skip the UOM lookup. Those rows get empty unit
                    // names and an AlternateSize of zero. Any other id fills these from the UOM
                    // schema detail.
                    if (item.AlternateUnitId != 0 && item.AlternateUnitId != 1)
                    {
                        UomInfo = await _itemmanager.GetUOMSchemaDetailByAltUnitIdAsync(srequest, item.AlternateUnitId);

                    }

                    // ParentId 0 marks the row as top level. PackCount and PackSize carry the
                    // invoice line's values after any zero was replaced by 1.
                    DcItem row = new DcItem
                    {
                        Sku = iteminfo.Result.SKU,
                        ItemId = item.ItemId,
                        ItemName = item.ItemName,
                        DeliveredQty = decimal.Zero,
                        AvailableQty = availQty,
                        AvailablePieces = availPieces,
                        AvailablePacks = availPacks,
                        DamagedQty = decimal.Zero,
                        MissingQty = decimal.Zero,
                        OrderItemId = item.OrderItemId,
                        UnitPrice = item.UnitPrice,
                        ExchangeDC = false,
                        PackCount = item.PackCount,
                        PackSize = item.PackSize,
                        LobId = InvoiceInfo.Result.LobId,
                        IsFoc = item.IsFoc,
                        Pieces = item.Pieces,
                        Packs = item.Packs,
                        OrderId = InvoiceInfo.Result.OrderId,
                        ItemType = Itemtype,
                        Quantity = item.Quantity,
                        TotalPieces = ItemAvailQtyinfo.Result == null ? 0 : ItemAvailQtyinfo.Result.TotalPieces,
                        AlternateUnitId = item.AlternateUnitId,
                        AlternateUnitName = UomInfo.Result == null ? "" : UomInfo.Result.AlternateUnitName,
                        DefaultSize = item.DefaultSize,
                        AlternateSize = UomInfo.Result == null ? decimal.Zero : UomInfo.Result.AlternateSize,
                        DefaultUnitName = UomInfo.Result == null ? "": UomInfo.Result.DefaultUnitName,
                        IsMultipleUOMs = iteminfo.Result.IsMultipleUOMs,
                        ParentId = 0,
                        IsBoMItem = IsBomItem,
                        InvoiceItemId = item.InvoiceItemId,
                        PendingPacks = pendingPacks,
                        PendingPieces = pendingPieces,
                        PendingQty = PendingQty,  
                        InvoiceId = InvoiceId,
                        IsItemLock =item.IsItemLock
                    };
                    models.Add(row);
                }

            }

            return SelectResponse<List<DcItem>>.CreateSuccessResponse("Items", models);
        }


        /// <summary>
        /// Exposed as an action API that takes loosely typed objects. Serializing them and
        /// deserializing into ItemAvailabilitySAP maps their properties onto the typed entries by
        /// name. An entry is skipped when its material matches no item or its location matches no
        /// branch. The method reports success once the loop finishes, however many entries were
        /// skipped.
        /// </summary>
        [ActionMethod(ApiName = "SaveItemAvailabilityList_SAP", AppName = "transact", Description = "SaveItemAvailability_SAP", UniqueName = "galmelio_transact_SaveItemAvailabilityList_SAP", MethodName = "SaveItemAvailability", ModuleName = "dc", PackageName = "galmelio", HasIdValue = false, EnableLog = true)]
        public async Task<ActionResponse<ExpandoObject>> SaveItemAvailabilityAsync(ActionRequest request, List<ExpandoObject> obj)
        {

            var jsonObj = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            List<ItemAvailabilitySAP> Fitems = JsonConvert.DeserializeObject<List<ItemAvailabilitySAP>>(jsonObj);

            foreach (var item in Fitems)
            {
                // Each entry gets a fresh SelectRequest on the same transaction and identity. This
                // keeps filters set while resolving one entry out of the next entry's lookups.
                SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };


                SelectResponse<Item> iteminfo = await GetItemItemByNameAsync(srequest, item.Material);
                if (iteminfo.Result != null)
                {
                    SelectResponse<MRP> mrpinfo = new SelectResponse<MRP>();
                    // The MRP lookup runs only when a manufacturing date is present.
                    // Convert.ToDateTime parses that date first.
                    if (item.ManufacturingDate != null)
                    {
                        mrpinfo = await GetMrpByItemIdAsync(srequest, iteminfo.Result.ItemId, Convert.ToDateTime(item.ManufacturingDate));
                    }

                    SelectResponse<BatchModel> batchinfo = new SelectResponse<BatchModel>();
                    // The batch lookup is skipped for a null batch number and for "no batch"
                    // written in any letter case.
                    if (item.BatchNumber != null && item.BatchNumber.ToLower() != "no batch")
                    {
                        batchinfo = await GetBatchByItemIdAsync(srequest, iteminfo.Result.ItemId, item.BatchNumber);

                    }
                    // This test matches only the exact spelling "No batch", which sets a batch
                    // with id 0.
                    if (item.BatchNumber == "No batch")
                    {
                        batchinfo.Result = new BatchModel { BatchId = 0 };
                    }

                    SelectResponse<Branch> branchInfo = await GetbranchesbycodeAsync(srequest, item.Location);
                    if (branchInfo.Result != null)
                    {
                        // Each saved record is new (id 0) and marked as not manual. Its quantity
                        // comes from UnrestrictedUseStock, with MRP and batch ids set to 0. If
                        // these fields hold text that Convert.ToDecimal or Convert.ToDateTime
                        // cannot parse, an exception stops the import for all later entries.
                        Requests.ItemAvailability itemObj = new Requests.ItemAvailability()
                        {
                            ItemAvailabilityId = 0,
                            ItemId = iteminfo.Result.ItemId,
                            BranchId = branchInfo.Result.BranchId,
                            Quantity = Convert.ToDecimal(item.UnrestrictedUseStock),
                            IsmanualsecData=false,
                            MrpId = 0,
                            BatchId = 0,
                            OldLastUpdatedDate = Convert.ToDateTime(item.LastUpdatedDate),
                        };
                        // Saving goes through the single-record overload. That overload commits
                        // only when it started the transaction itself.
                        await SaveItemAvailabilityAsync(request, itemObj);
                    }
                    else
                    {
                        // An entry whose location matches no branch is skipped, and later entries
                        // are still processed.
                        continue;
                    }
                }

            }
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Item Availabilities Saved Successfully", request.Get);
        }

        /// <summary>
        /// Inserts a record when ItemAvailabilityId is 0 and otherwise saves it as an existing
        /// record. It returns a null result, with a message that differs for insert and update.
        /// IsClaim is copied from the request along with the other fields.
        /// </summary>
        public async Task<ActionResponse<ItemAvailability>> SaveItemAvailabilityAsync(ActionRequest request, Requests.ItemAvailability obj)
        {

            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                ItemAvailabilityEntity entity;
                // A new entity gets __Id 0 and the new-entity flag, so the repository treats the
                // save as an insert.
                if (obj.ItemAvailabilityId == 0)
                {
                    entity = new ItemAvailabilityEntity();
                    entity.__IsNewEntity = true;
                    entity.__Id = 0;
                }
                else
                {
                    entity = new ItemAvailabilityEntity();
                    entity.__IsNewEntity = false;
                    await _repository.GetAsync<ItemAvailabilityEntity>(srequest, obj.ItemAvailabilityId);
                    obj.ItemAvailabilityId = entity.__Id;
                }

                // Only these fields are written. Any other column on an existing record is not set
                // from the request here.
                entity.ItemId = obj.ItemId;
                entity.BranchId = obj.BranchId;
                entity.Quantity = obj.Quantity;
                entity.OldLastUpdatedDate = obj.OldLastUpdatedDate;
                entity.IsmanualsecData = obj.IsmanualsecData;
                entity.MrpId = obj.MrpId;
				entity.IsClaim = obj.IsClaim;
                await _repository.SaveAsync(request, entity);
                // The commit happens only when this call opened the transaction. When a caller
                // already holds a transaction, that caller is responsible for committing.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                if (obj.ItemAvailabilityId == 0)
                    return ActionResponse<ItemAvailability>.CreateSuccessResponse("Item Availability Saved Successfully", null);
                return ActionResponse<ItemAvailability>.CreateSuccessResponse("Item Availability Updated Successfully", null);
            }
        }

        /// <summary>
        /// This overload sets the filter to the id alone instead of ANDing onto an existing filter.
        /// </summary>
        public async Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long ItemAvailabilityId)
        {
            request.Filter(Exp.Eq(ItemAvailability.Property.itemavailabilityid.ToString(), ItemAvailabilityId));
            return await GetSingleAsync<ItemAvailability>(request);
        }

        public async Task<SelectResponse<ItemAvailability>> GetItemAvailabilitybyitemidAsync(SelectRequest request, long ItemId)
        {
            request.Filter(Exp.Eq(ItemAvailability.Property.ItemId.ToString(), ItemId));
            return await GetSingleAsync<ItemAvailability>(request);
        }

        /// <summary>
        /// Exposed as the "getitemavailability" select API. It matches item, MRP, branch and claim
        /// flag together, on top of any filter already on the request.
        /// </summary>
        [SelectMethod(ApiName = "getitemavailability", AppName = "transact", Description = "get item availability by Mrpid", UniqueName = "unibase_transact_getitemavailabilitybymrpid", MethodName = "getitemavailability", ModuleName = "dc", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "mrpid", ParamName3 = "branchid", ParamName4 = "isclaim")]
        public async Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long ItemId, long MrpId, long BranchId, bool IsClaim)
        {
            Exp exp = request.Filter();
            exp &= Exp.And(Exp.Eq(ItemAvailability.Property.MrpId.ToString(), MrpId), Exp.Eq(ItemAvailability.Property.ItemId.ToString(), ItemId));
            exp &= Exp.Eq(ItemAvailability.Property.BranchId.ToString(), BranchId);
            exp &= Exp.Eq(ItemAvailability.Property.IsClaim.ToString(), IsClaim);
            request.Filter(exp);

            return await GetSingleAsync<ItemAvailability>(request);
        }

        /// <summary>
        /// Only branch and item are matched, so MRP and claim flag are ignored. When several rows
        /// share the item and branch, the single result is whichever row the select returns first.
        /// </summary>
        public async Task<SelectResponse<ItemAvailability>> GetItemAvailabilitybybranchidAsync(SelectRequest request, long ItemId, long BranchId)
        {
            Exp exp = request.Filter();
            exp &= Exp.And(Exp.Eq(ItemAvailability.Property.BranchId.ToString(), BranchId), Exp.Eq(ItemAvailability.Property.ItemId.ToString(), ItemId));
            request.Filter(exp);

            return await GetSingleAsync<ItemAvailability>(request);
        }

        [SelectMethod(ApiName = "getdc", AppName = "transact", Description = "getdc", UniqueName = "unibase_transact_getdc", MethodName = "getdc", ModuleName = "dcs", PackageName = "galmelio", ParamName1 = "dcid")]
        public async Task<SelectResponse<Dc>> GetDcAsync(SelectRequest srequest, long Dcid)
        {
            srequest.Filter(Exp.Eq(Dc.Property.DcId.ToString(), Dcid));
            return await GetSingleAsync<Dc>(srequest);
        }

        public async Task<SelectResponse<Dc>> GetDcByGuidAsync(SelectRequest srequest, string VersionGuid)
        {
            srequest.Filter(Exp.Eq(Dc.Property.VersionGuid.ToString(), VersionGuid));
            return await GetSingleAsync<Dc>(srequest);
        }

        /// <summary>
        /// A match needs both the reference number and the challan type.
        /// </summary>
        public async Task<SelectResponse<Dc>> GetDcByRefNoAsync(SelectRequest srequest, string RefNo, int DcTypeId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Dc.Property.RefNo.ToString(), RefNo);
            exp &= Exp.Eq(Dc.Property.DcTypeId.ToString(), DcTypeId);
            srequest.Filter(exp);
            return await GetSingleAsync<Dc>(srequest);
        }

        /// <summary>
        /// Returns every challan for the order and replaces any existing filter with the order id.
        /// </summary>
        public async Task<SelectResponse<List<Dc>>> GetDcsAsync(SelectRequest srequest, long OrderId)
        {
            srequest.Filter(Exp.Eq(Dc.Property.OrderId.ToString(), OrderId));
            return await GetListAsync<Dc>(srequest);
        }

        /// <summary>
        /// Exposed as "Getdcbyrefdcid". It returns the challan whose RefDcId points at the given
        /// challan id.
        /// </summary>
        [SelectMethod(ApiName = "Getdcbyrefdcid", ParamName1 = "refdcid", AppName = "transact", Description = "getdc", UniqueName = "galmelio_transact_Dcs_Getdcbyrefdcid", MethodName = "Getdcbyrefdcid", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<Dc>> GetDcByRefDcIdAsync(SelectRequest srequest, long RefDcid)
        {
            srequest.Filter(Exp.Eq(Dc.Property.RefDcId.ToString(), RefDcid));
            return await GetSingleAsync<Dc>(srequest);
        }

        /// <summary>
        /// Shares the ApiName "getdc" with GetDcAsync but has its own MethodName and UniqueName.
        /// Each challan found is copied field by field into a new Dc, with StatusId carried into
        /// DcStatusId. The response is built directly instead of through CreateSuccessResponse.
        /// </summary>
        [SelectMethod(ApiName = "getdc", ParamName1 = "orderid", AppName = "transact", Description = "getdc", UniqueName = "galmelio_transact_Dcs_getdc", MethodName = "getdcbyorderid", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Dc>>> GetDcsByOrderIdAsync(SelectRequest sRequest, long OrderId)
        {
            List<Dc> models = new List<Dc>();
           
            string manageDc = "";

            Exp exp = sRequest.Filter();
            exp &= Exp.Eq(Dc.Property.OrderId.ToString(), OrderId);
            sRequest.Filter(exp);
            SelectResponse<List<Dc>> itemList = await GetListAsync<Dc>(sRequest);
            foreach (Dc item in itemList.Result)
            {

                sRequest.RoleSetting = manageDc;
                PermissionLevel permission = await CheckPermissionAsync(sRequest);

                Dc model = new Dc
                {
                    DcDate = item.DcDate,
                    DcId = item.DcId,
                    DcNo = item.DcNo,
                    DcStatusId = item.StatusId,
                    ItemCount = item.ItemCount,
                    LRDate = item.LRDate,
                    LRNo = item.LRNo,
                    ShipFromAddressId = item.ShipFromAddressId,
                    OrderId = item.OrderId,
                    ShipmentDate = item.ShipmentDate,
                    ShipmentDueDate = item.ShipmentDueDate,
                    ShipperContactNo = item.ShipperContactNo,
                    ShipperContactPerson = item.ShipperContactPerson,
                    ShipperId = item.ShipperId,
                    ShipperName = item.ShipperName,
                    ShipperRefNo = item.ShipperRefNo,
                    DcTypeId = item.DcTypeId,
                    TransporterId = item.TransporterId,
                    WayBillNo = item.WayBillNo,
                    WayBillDate = item.WayBillDate,
                    EwayBillCancelDate = item.EwayBillCancelDate,
                    WayBillValidDate = item.WayBillValidDate,
                    InvoiceId = item.InvoiceId,
                    StageStatusId = item.StageStatusId
                };
                models.Add(model);
            }
            SelectResponse<List<Dc>> response = new SelectResponse<List<Dc>>();
            response.Result = models;
            return response;
        }

        /// <summary>
        /// An OrgContactId of 0 leaves out the contact condition, so any contact matches. Sorting
        /// by CreatedDate descending puts the most recently created challan for the type and line
        /// of business first.
        /// </summary>
        public async Task<SelectResponse<Dc>> GetDcAsync(SelectRequest request, long OrgContactId, long LobId, int DcTypeId)
        {
            Exp exp = request.Filter();
            if (OrgContactId != 0)
                exp &= Exp.Eq(Dc.Property.OrgContactId.ToString(), OrgContactId);
            exp &= Exp.Eq(Dc.Property.DcTypeId.ToString(), DcTypeId);
            exp &= Exp.Eq(Dc.Property.LobId.ToString(), LobId);
            request.SortBy(new SortList() { new Sort("CreatedDate", SortOrder.Desc) });
            request.Filter(exp);

            return await GetSingleAsync<Dc>(request);
        }

        /// <summary>
        /// Matches on challan type only and sorts newest first by CreatedDate, so the most recently
        /// created challan of that type comes first.
        /// </summary>
        public async Task<SelectResponse<Dc>> GetLatestDCAsync(SelectRequest SelectReq, long DcType)
        {
            Exp exp = SelectReq.Filter();
            exp &= Exp.Eq(Dc.Property.DcTypeId.ToString(), DcType);
            SelectReq.Filter(exp);
            SelectReq.SortBy(new SortList() { new Sort("CreatedDate", SortOrder.Desc) });
            return await GetSingleAsync<Dc>(SelectReq);
        }

        [SelectMethod(ApiName = "Get Dc by DcNo", AppName = "transact", Description = "Get Dc by DcNo", UniqueName = "unibase_transact_GetDc_By_DcNo", MethodName = "getdcbydcno", ModuleName = "dc", PackageName = "galmelio", ParamName1 = "dcno")]
        public async Task<SelectResponse<Dc>> GetDcByDcNoAsync(SelectRequest srequest, string dcno)
        {
            // The challan number is compared with the string equality expression.
            srequest.Filter(Exp.EqString(Dc.Property.DcNo.ToString(), dcno));
            return await GetSingleAsync<Dc>(srequest);
        }

        [SelectMethod(ApiName = "Get DcItems by DcItemId", AppName = "transact", Description = "Get DcItems by DcItemId", UniqueName = "unibase_transact_items_Getdcitem_By_DcItemId", MethodName = "getdcitembydcitemid", ModuleName = "dc", PackageName = "galmelio", ParamName1 = "dcitemid")]
        public async Task<SelectResponse<DcItem>> GetDcItemAsync(SelectRequest request, long DcItemId)
        {
            request.Filter(Exp.Eq(DcItem.Property.DcItemId.ToString(), DcItemId));
            return await GetSingleAsync<DcItem>(request);
        }

        /// <summary>
        /// Exposed with HasIdValue set. It lists all items of one challan, ANDed onto any filter
        /// already on the request.
        /// </summary>
        [SelectMethod(ApiName = "Get DcItems by Id", AppName = "transact", Description = "Get DcItems by id", UniqueName = "unibase_transact_items_Getdcitem", MethodName = "getdcitem", ModuleName = "dc", PackageName = "galmelio",HasIdValue =true)]
        public async Task<SelectResponse<List<DcItem>>> GetDcItembydcIdAsync(SelectRequest request, long DcId)
        {
           
            Exp exp = request.Filter();
            exp &= Exp.Eq(DcItem.Property.DcId.ToString(), DcId);
            request.Filter(exp);
            return await GetListAsync<DcItem>(request);
        }

        [SelectMethod(ApiName = "Get DcItems by Id", AppName = "transact", Description = "Get DcItems by OrderItemId", UniqueName = "unibase_transact_items_Getdcitembyorderitemid", MethodName = "getdcitembyorderitemid", ModuleName = "dc", PackageName = "galmelio", HasIdValue = true)]
        public async Task<SelectResponse<List<DcItem>>> GetDcItemsByOrderItemAsync(SelectRequest request, long OrderItemId)
        {
            Exp exp = request.Filter();
            // Items on inventory-claim challans are left out, so only items from other challan
            // types are returned for the order line.
            exp &= Exp.Eq(DcItem.Property.OrderItemId.ToString(), OrderItemId) & !Exp.Eq(DcItem.Property.DcTypeId.ToString(), (int)DcTypes.InventoryClaim);
            request.Filter(exp);
            return await GetListAsync<DcItem>(request);
        }

            
    }
}
