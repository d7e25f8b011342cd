/*
 * Builds the list of lines that can still be invoiced from one Dc, as part of the partial
 * DcManager. When the Dc is tied to an order, each order item linked to the Dc is matched to its
 * Dc items. Each match becomes an OrderItem row carrying quantities, tax group, ledger, MRP and
 * batch settings and a unit price, drawn from the order, item, tax, rule and price list managers.
 * Offer-charge order items then add discount rows, while a Dc without an order has its items
 * handed to ReturnDcitemsAsync. For Dc type 2 a wallet payout request can add one more discount
 * row, and the result is sorted by inventory type and SKU.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Taxes.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {

        /// <summary>
        /// Exposed through the select-method attribute under the API name
        /// getpendingdcitemsforinvoice with one parameter, dcid. The result is built up in the
        /// local models list and wrapped in a new SelectResponse only at the end, so no status from
        /// the inner lookups is copied onto it.
        /// </summary>
        [SelectMethod(ApiName = "getpendingdcitemsforinvoice", AppName = "transact", Description = "getpendingdcitemsforinvoice", UniqueName = "ellano_transact_getpendingdcitemsforinvoice", MethodName = "getpendingdcitemsforinvoice", ModuleName = "Dc", PackageName = "galmelio", ParamName1 = "dcid")]
        public async Task<SelectResponse<List<OrderItem>>> GetPendingDcItemsForInvoiceAsync(SelectRequest request, long DcId)
        {
            // Rows collect here from either the order path or the non-order path, then can get
            // extra discount rows appended before sorting.
            List<OrderItem> models = new List<OrderItem>();
            // These managers are resolved once and reused across every loop pass below; the rule
            // and tax managers are resolved inside the loops instead.
            Orders.Managers.IOrderManager ordmanager = DependencyConfig.Resolve<Orders.Managers.IOrderManager>();
            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
            Galmelio.Transact.Accounting.Managers.IVoucherManager jmanager = DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();
            Galmelio.Transact.PriceLists.Managers.IPriceListManager plmanager = DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();
            // Every later branch reads dc.Result: its type id picks purchase or sales handling,
            // and its OrderId chooses between the order path and ReturnDcitemsAsync.
            SelectResponse<Dc> dc = await  GetDcAsync(request, DcId);
            Invoices.Enums.InvoiceApplyType invoiceapplytype = Invoices.Enums.InvoiceApplyType.Sales;
            // Types 1 and 3 are handled as purchases here and again in the journal type and In/Out
            // quantity choices below; every other type, including 2, counts as sales. Example: a
            // Dc of type 3 gets InvoiceApplyType.Purchases for the tax group lookup.
            if (dc.Result.DcTypeId == 1 || dc.Result.DcTypeId == 3)
                invoiceapplytype = Invoices.Enums.InvoiceApplyType.Purchases;

            // This list by Dc id only reaches ReturnDcitemsAsync when there is no order; on the
            // order path the variable is overwritten for each order item before it is read.
            SelectResponse<List<DcItem>> dcitems = await  GetDcItemsbydcIdAsync(request, DcId);
            // A nonzero OrderId means rows are built from the order's items and priced and taxed
            // from them; zero sends the Dc items straight to ReturnDcitemsAsync.
            if (dc.Result.OrderId != 0)
            {
                // The order header is only read for IsFullyDispatch, which locks every row made on
                // this path.
                SelectResponse<Order> orderinfo = await ordmanager.GetOrderAsync(request, dc.Result.OrderId);
                // Only order items tied to this Dc are fetched, so each loop pass covers one order
                // line delivered through it.
                SelectResponse<List<OrderItem>> ordItems = await ordmanager.GetOrderItemsByDcIdAsync(request, DcId);
                foreach (OrderItem oItem in ordItems.Result)
                {
                    // Available quantity is the full order item quantity; no delivered or invoiced
                    // amount is taken off it here.
                    decimal availQty = oItem.Quantity;
                    // Pack count is quantity divided by PackCount times PackSize. For example 120
                    // / (2 * 6) = 10. A zero PackCount or PackSize gives 0 packs.
                    decimal availPacks = (oItem.PackCount * oItem.PackSize) != 0 ? availQty / (oItem.PackCount * oItem.PackSize) : 0;

                    // qty is the base from which allocation quantities are subtracted in the
                    // per-MRP rows below.
                    decimal qty = oItem.Quantity;
                    // Dc items are narrowed to those for this order item; an order item with none
                    // of them adds no row at all.
                    dcitems = await GetDcItemsAsync(request, DcId, oItem.OrderItemId);
                    // Nothing sets this flag later, so every row built on this path carries
                    // IsBoMItem false.
                    bool IsBomItem = false;
                    if (dcitems.Result.Count > 0)
                    {
                        // Each Dc item for this order item yields its own rows.
                        foreach (DcItem dcitem in dcitems.Result)
                        {
                            // Result holds whatever the SelectResponse constructor sets; the
                            // branch below splits on whether it is null.
                            SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceBatchAllocation>> InvoiceAllocations = new SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceBatchAllocation>>();
                           
                            // A non-null allocation list yields one row per distinct MRP; a null
                            // one yields one row per Dc item with quantities from the Dc item
                            // itself. A non-null but empty list adds no row for this Dc item.
                            if (InvoiceAllocations.Result != null)
                            {
                                if (InvoiceAllocations.Result.Count > 0)
                                {
                                    // Distinct MRP ids decide how many rows this Dc item produces;
                                    // allocations sharing an MRP collapse into one row.
                                    IEnumerable<long> Mrps = InvoiceAllocations.Result.Select(x => x.MrpId).Distinct();

                                    foreach (long mrp in Mrps)
                                    {
                                        // Quantity subtracts the allocations of every other MRP
                                        // from qty. Example: qty 10 with allocations MRP A 3 and
                                        // MRP B 4 gives row A 10 - 4 = 6 and row B 10 - 3 = 7.
                                        // OrderItemPendingQty keeps the full qty, and LobId is not
                                        // set on this row.
                                        OrderItem row = new OrderItem
                                        {
                                            ItemSKU = oItem.SKU,
                                            Description = oItem.Description,
                                            ItemId = oItem.ItemId,
                                            ItemName = oItem.ItemName,
                                            UnitName = oItem.UnitName,
                                            Quantity = qty - InvoiceAllocations.Result.Where(x => x.MrpId != mrp).Sum(x => x.Qty),
                                            OrderItemPendingQty = qty,
                                            Packs = oItem.Packs,
                                            OrderItemId = oItem.OrderItemId,
                                            InvoicedQty = oItem.InvoicedQty,
                                            UnitPrice = oItem.UnitPrice,
                                            TaxAmount = oItem.TaxTotal,
                                            DiscountAmount = oItem.DiscountValue,
                                            DiscountPercent = oItem.DiscountPercent,
                                            RowTotal = oItem.RowTotal,
                                            PackCount = oItem.PackCount,
                                            PackSize = oItem.PackSize,
                                            TaxGroupId = oItem.TaxGroupId,
                                            TaxGroupName = oItem.TaxGroupName,
                                            RefNo = oItem.RefNo,
                                            AvailableQty = availQty,
                                            AvailablePacks = availPacks,
                                            ExciseAmount = 0,
                                            DiscountGroupId = oItem.DiscountGroupId,
                                            DiscountGroupName = oItem.DiscountGroupName,
                                            MrpId = mrp,
                                            BatchId = dcitem.BatchId,
                                            InventoryTypeId = oItem.InventoryTypeId,
                                            IsBoMItem = IsBomItem,
                                            IsFoc = oItem.IsFoc,
                                            DcItemId = dcitem.DcItemId,
                                            ParentBOMItemId = oItem.ParentBOMItemId,
                                            IsMultipleUOMs = oItem.IsMultipleUOMs,
                                            AlternateUnitId = oItem.AlternateUnitId,
                                            IsManualUOM = oItem.IsManualUOM,
                                            ConversionQuantity = oItem.ConversionQuantity,
                                            AlternateUnitName = oItem.AlternateUnitName,
                                            RefItemIds = oItem.RefItemIds,
                                            IsItemLock = oItem.IsItemLock
                                        };
                                        // Multiple-UOM items get the UOM schema rows for their
                                        // default unit attached, so the line can offer the
                                        // alternate units.
                                        if (oItem.IsMultipleUOMs)
                                        {
                                            SelectResponse<List<UOMSchemaDetails>> MultipleUOMs = await itemManager.GetUOMSchemaDetailsByDefaultUnitIdAsync(request, oItem.UnitId);
                                            row.MultipleUOMs = MultipleUOMs.Result;
                                        }

                                        // An item with its own account sets the ledger directly;
                                        // otherwise the ledger comes from the tax account rule for
                                        // the order item's LobId, tax group and a journal type.
                                        SelectResponse<Item> item = await itemManager.GetItemAsync(request, oItem.ItemId);
                                        if (item.Result.AccountId != 0)
                                        {
                                            row.LedgerId = item.Result.AccountId;
                                            row.LedgerName = item.Result.AccountName;
                                        }
                                        else
                                        {
                                            // journalTypeId stays 0 when the named journal type is
                                            // not found, and that 0 is still passed to
                                            // GetTaxAccountAsync.
                                            int journalTypeId = 0;
                                            if (dc.Result.DcTypeId == 1 || dc.Result.DcTypeId == 3)
                                            {
                                                // The purchase journal is used for types 1 and 3 and
                                                // the sales journal otherwise, each found by its
                                                // system name.
                                                SelectResponse<Accounting.Infos.JournalType> journInfo = await jmanager.GetJournalTypeBySystemNameAsync(request, "Galmelio_Transact_Invoices_JournalType_Purchases");
                                                if (journInfo != null && journInfo.Result != null)
                                                    journalTypeId = journInfo.Result.JournalTypeId;

                                            }
                                            else
                                            {
                                                SelectResponse<Accounting.Infos.JournalType> journInfo = await jmanager.GetJournalTypeBySystemNameAsync(request, "Galmelio_Transact_Invoices_JournalType_Sales");
                                                if (journInfo != null && journInfo.Result != null)
                                                    journalTypeId = journInfo.Result.JournalTypeId;

                                            }
                                            Automation.Managers.IRuleManager setManager = DependencyConfig.Resolve<Automation.Managers.IRuleManager>();
                                            // The row keeps no ledger when no tax account setting
                                            // matches.
                                            SelectResponse<Taxes.Infos.TaxAccountSetting> acc = await setManager.GetTaxAccountAsync(request,oItem.LobId,oItem.TaxGroupId,journalTypeId);
                                            if (acc.Result!=null) {

                                                row.LedgerId = acc.Result.LedgerId; 
                                                row.LedgerName=acc.Result.LedgerName;
                                            }
                                        }
                                        // A fully dispatched order locks the row whatever the
                                        // order item's own lock says.
                                        if (orderinfo.Result.IsFullyDispatch)
                                            row.IsItemLock = true;
                                        // Type 6 lines with a negative unit price become
                                        // discounts. Example: unit price -50 gives DiscountAmount
                                        // 50 with percent and overall discount 0. The test reads
                                        // the order item's own IsItemLock, so a lock set only by
                                        // full dispatch just above does not trigger it.
                                        if (oItem.InventoryTypeId == 6 && oItem.UnitPrice < 0 && oItem.IsItemLock)
                                        {
                                            row.DiscountAmount = -oItem.UnitPrice;
                                            row.DiscountPercent = 0;
                                            row.OverAllDiscount = 0;
                                        }
                                        // One row is added per distinct MRP of this Dc item.
                                        models.Add(row);
                                    }
                                }
                            }
                            else
                            {
                                // This row starts without Quantity; the Dc item's In or Out fields
                                // fill it below. Unlike the per-MRP rows it sets LobId, and its
                                // MrpId and BatchId come from the Dc item.
                                OrderItem row = new OrderItem
                                {
                                    ItemSKU = oItem.SKU,
                                    Description = oItem.Description,
                                    ItemId = oItem.ItemId,
                                    ItemName = oItem.ItemName,
                                    UnitName = oItem.UnitName,
                                    Packs = oItem.Packs,
                                    OrderItemId = oItem.OrderItemId,
                                    InvoicedQty = oItem.InvoicedQty,
                                    UnitPrice = oItem.UnitPrice,
                                    TaxAmount = oItem.TaxTotal,
                                    DiscountAmount = oItem.DiscountValue,
                                    DiscountPercent = oItem.DiscountPercent,
                                    RowTotal = oItem.RowTotal,
                                    PackCount = oItem.PackCount,
                                    PackSize = oItem.PackSize,
                                    TaxGroupId = oItem.TaxGroupId,
                                    TaxGroupName = oItem.TaxGroupName,
                                    RefNo = oItem.RefNo,
                                    AvailableQty = availQty,
                                    AvailablePacks = availPacks,
                                    ExciseAmount = 0,
                                    DiscountGroupId = oItem.DiscountGroupId,
                                    DiscountGroupName = oItem.DiscountGroupName,
                                    MrpId = dcitem != null ? dcitem.MrpId : 0,
                                    LobId = oItem.LobId,
                                    BatchId = dcitem != null ? dcitem.BatchId : 0,
                                    InventoryTypeId = oItem.InventoryTypeId,
                                    IsBoMItem = IsBomItem,
                                    DcItemId = dcitem.DcItemId,
                                    ParentBOMItemId = oItem.ParentBOMItemId,
                                    IsFoc = oItem.IsFoc,
                                    IsMultipleUOMs = oItem.IsMultipleUOMs,
                                    AlternateUnitId = oItem.AlternateUnitId,
                                    IsManualUOM = oItem.IsManualUOM,
                                    ConversionQuantity = oItem.ConversionQuantity,
                                    AlternateUnitName = oItem.AlternateUnitName,
                                    RefItemIds = oItem.RefItemIds,
                                    IsItemLock = oItem.IsItemLock
                                };
                                // Locking here, before pricing, matters: the MRP price branch
                                // below only reprices rows that are not locked.
                                if (orderinfo.Result.IsFullyDispatch)
                                    row.IsItemLock = true;
                                // Same negative-price discount rule as the per-MRP rows, again
                                // keyed on the order item's own lock.
                                if (oItem.InventoryTypeId == 6 && oItem.UnitPrice < 0 && oItem.IsItemLock)
                                {
                                    row.DiscountAmount = -oItem.UnitPrice;
                                    row.DiscountPercent = 0;
                                    row.OverAllDiscount = 0;
                                }
                                if (oItem.IsMultipleUOMs)
                                {
                                    SelectResponse<List<UOMSchemaDetails>> MultipleUOMs = await itemManager.GetUOMSchemaDetailsByDefaultUnitIdAsync(request, oItem.UnitId);
                                    row.MultipleUOMs = MultipleUOMs.Result;
                                }
                                // Purchase-side types 1 and 3 read the In quantities, all others
                                // the Out quantities; OrderItemPendingQty takes the delivered
                                // quantity of the same side.
                                if (dc.Result.DcTypeId == 1 || dc.Result.DcTypeId == 3)
                                {
                                    row.Quantity = dcitem.In_Quantity;
                                    row.OrderItemPendingQty = dcitem.In_DeliveredQty;
                                }
                                else
                                {
                                    row.Quantity = dcitem.Out_Quantity;
                                    row.OrderItemPendingQty = dcitem.Out_DeliveredQty;
                                }
                                // The item master is fetched once here and used for the ledger,
                                // the setting lookup and the inventory type below.
                                SelectResponse<Item> item = await itemManager.GetItemAsync(request, oItem.ItemId);
                                // A row without a tax group gets one from the tax manager, based
                                // on the apply type chosen from the Dc type and the Dc's bill-from
                                // and bill-to addresses; no match leaves it at 0.
                                if (row.TaxGroupId == 0)
                                {
                                    Taxes.Managers.ITaxManager taxmanager = DependencyConfig.Resolve<Taxes.Managers.ITaxManager>();
                                    SelectResponse<Taxes.Infos.TaxGroup> taxInfo = await taxmanager.GetTaxGroupAsync(request, invoiceapplytype, row.ItemId, dc.Result.BillFromAddressId, dc.Result.BillToAddressId, false);
                                    if (taxInfo.Result != null)
                                    {
                                        row.TaxGroupId = taxInfo.Result.TaxGroupId;
                                        row.TaxGroupName = taxInfo.Result.TaxGroupName;
                                    }
                                }
                                if (item.Result.AccountId != 0)
                                {
                                    row.LedgerId = item.Result.AccountId;
                                    row.LedgerName = item.Result.AccountName;
                                }
                                else
                                {
                                    // As in the per-MRP rows, journalTypeId stays 0 if no journal
                                    // type is found.
                                    int journalTypeId = 0;
                                    if (dc.Result.DcTypeId == 1 || dc.Result.DcTypeId == 3)
                                    {
                                        // Here the system name is the JournalTypes enum member's
                                        // name, Purchases for types 1 and 3 and Sales otherwise.
                                        SelectResponse<Accounting.Infos.JournalType> journInfo = await jmanager.GetJournalTypeBySystemNameAsync(request, Galmelio.Transact.JournalTypes.Purchases.ToString());
                                        if (journInfo.Result != null)
                                            journalTypeId = journInfo.Result.JournalTypeId;

                                    }
                                    else
                                    {
                                        SelectResponse<Accounting.Infos.JournalType> journInfo = await jmanager.GetJournalTypeBySystemNameAsync(request, Galmelio.Transact.JournalTypes.Sales.ToString());
                                        if (journInfo.Result != null)
                                            journalTypeId = journInfo.Result.JournalTypeId;

                                    }

                                    Automation.Managers.IRuleManager setManager = DependencyConfig.Resolve<Automation.Managers.IRuleManager>();
                                    // The ledger lookup passes the row's tax group, including one
                                    // just filled in above. So a group found by the lookup above
                                    // decides the ledger.
                                    SelectResponse<Taxes.Infos.TaxAccountSetting> acc = await setManager.GetTaxAccountAsync(request, oItem.LobId, row.TaxGroupId, journalTypeId);
                                    if (acc.Result != null)
                                    {

                                        row.LedgerId = acc.Result.LedgerId;
                                        row.LedgerName = acc.Result.LedgerName;
                                    }
                                }
                                // Item settings are read for the ship-to address, except for type
                                // 2, which uses the ship-from address.
                                long BranchId = dc.Result.ShipToAddressId ;
                                if (dc.Result.DcTypeId == 2)
                                {
                                    BranchId = dc.Result.ShipFromAddressId;
                                }
                                // When settings exist they set EnableMRP and EnableBatch; without
                                // them both keep their defaults.
                                SelectResponse<Item> settinginfo = await itemManager.GetItemSettingAsync(request, item.Result.ItemId, BranchId, dc.Result.DcTypeId);
                                if (settinginfo.Result != null)
                                {
                                    row.EnableMRP = settinginfo.Result.EnableMRP;
                                    row.EnableBatch = settinginfo.Result.EnableBatchNo;
                                }
                                // The inventory type comes from the item master, replacing the
                                // order item's value, and the final sort uses it.
                                row.InventoryTypeId = item.Result.InventoryTypeId;
                                long pricecodeid = 0;
                                // Default price code for the Dc's organization and LobId;
                                // pricecodeid stays 0 when none is found or its id is 0.
                                SelectResponse<PriceLists.Infos.PriceCode> pricecodeinfo = await plmanager.GetDefaultPriceCodeAsync(request, dc.Result.OrganizationId, dc.Result.LobId);
                                if (pricecodeinfo != null && pricecodeinfo.Result != null && pricecodeinfo.Result.PriceCodeId != 0)
                                    pricecodeid = pricecodeinfo.Result.PriceCodeId;
                                // Pricing takes one of three paths. An order-linked row without an
                                // MRP keeps the order price; an MRP row that is not locked is
                                // repriced from the price list; anything else keeps a nonzero
                                // order price or falls back to the latest prices. Example:
                                // OrderItemId 15 with MrpId 0 takes the order's unit price even
                                // when a list price exists.
                                if (row.OrderItemId != 0 && row.MrpId == 0)
                                {
                                    row.UnitPrice = oItem.UnitPrice;
                                }
                                else if (row.MrpId != 0 && !row.IsItemLock)
                                {
                                    // A default price of 0 counts as none, and the latest price
                                    // value for the item, MRP and LobId is used instead; if that
                                    // is missing too, the order price set in the initializer
                                    // stays.
                                    var listPrice = await plmanager.GetDefaultPriceAsync(request, row.ItemId, row.MrpId, pricecodeid);
                                    if (listPrice == 0)
                                    {
                                        SelectResponse<PriceLists.Infos.PriceValue> priceValue = await plmanager.GetLatestPriceValueAsync(request, row.ItemId, row.MrpId, row.LobId);
                                        if (priceValue.Result != null)
                                            row.UnitPrice = priceValue.Result.ListPrice;
                                    }
                                    else
                                    {
                                        row.UnitPrice = listPrice;
                                    }

                                }
                                else
                                {
                                    // A nonzero order price wins; only a zero price leads to the
                                    // price list lookups.
                                    if (oItem.UnitPrice != 0)
                                    {
                                        row.UnitPrice = oItem.UnitPrice;
                                    }
                                    else
                                    {
                                        SelectResponse<List<PriceLists.Infos.PriceValue>> priceValue = new SelectResponse<List<PriceLists.Infos.PriceValue>>();
                                        // The item id is passed as a comma-terminated string, e.g.
                                        // item 42 becomes "42,".
                                        string ItemId = row.ItemId + ",";
                                        priceValue = await plmanager.GetLatestPricesAsync(request, ItemId, row.LobId, 0);
                                        // With no latest prices at all the row keeps the order's
                                        // zero price.
                                        if (priceValue.Result.Count > 0)
                                        {
                                            if (pricecodeid != 0)
                                            {
                                                // request is reassigned here, so what Filter(null)
                                                // returns is what every later call taking request
                                                // sees, including later loop passes and the
                                                // offer-charge query below.
                                                request = request.Filter(null);
                                                SelectResponse<List<PriceLists.Infos.DefaultPrice>> priceDetail = await plmanager.GetDefaultPriceDetailsAsync(request, ItemId, 0, pricecodeid);
                                                if (priceDetail.Result.Count > 0)
                                                {
                                                    PriceLists.Infos.DefaultPrice priceDetailInfo = priceDetail.Result.Find(p => p.ItemId == row.ItemId);
                                                }
                                                else
                                                {
                                                    // With no price details, the latest price entries
                                                    // set the price, as long as the row's item appears
                                                    // among them.
                                                    foreach (PriceLists.Infos.PriceValue itemprice in priceValue.Result)
                                                    {
                                                        int itemIndex = priceValue.Result.FindIndex(x => x.ItemId == row.ItemId);
                                                        if (itemIndex != -1)
                                                        {
                                                            row.UnitPrice = itemprice.ListPrice;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without a price code, the item's default price
                                                // with no MRP or code is tried, then the latest
                                                // price value for the LobId when that is 0.
                                                var listPrice = await plmanager.GetDefaultPriceAsync(request, row.ItemId, 0, 0);
                                                if (listPrice == 0)
                                                {
                                                    SelectResponse<PriceLists.Infos.PriceValue> latestpriceValue = await plmanager.GetLatestPriceValueAsync(request, row.ItemId, 0, row.LobId);
                                                    if (latestpriceValue.Result != null)
                                                        row.UnitPrice = latestpriceValue.Result.ListPrice;
                                                }
                                                else
                                                {
                                                    row.UnitPrice = listPrice;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Repeated after pricing, so the row leaves locked on a fully
                                // dispatched order whichever branch ran.
                                if (orderinfo.Result.IsFullyDispatch)
                                    row.IsItemLock = true;
                                models.Add(row);
                            }
                        }
                    }
                }

                // After the per-item rows, order items flagged IsOfferChargeApplied on the same
                // order add discount rows. The filter starts from request's current filter and
                // narrows it by OrderId and that flag.
                Exp exp = request.Filter();
                exp &= Exp.Eq(OrderItem.Property.OrderId.ToString(), dc.Result.OrderId);
                exp &= Exp.Eq(OrderItem.Property.IsOfferChargeApplied.ToString(), true);
                // S_req is a separate request built from request, and its filter is replaced again
                // for each item lookup below.
                SelectRequest S_req = SelectRequest.FromRequest(request);
                S_req.Filter(exp);
                SelectResponse<List<OrderItem>> Ex_OrderItemInfo = await GetListAsync<OrderItem>(S_req);
                if (Ex_OrderItemInfo.Result.Count > 0)
                {
                    foreach (OrderItem item in Ex_OrderItemInfo.Result)
                    {
                        Exp exp1 = request.Filter();
                        exp1 &= Exp.Eq(Item.Property.IsOffer.ToString(), true);
                        S_req.Filter();
                        S_req.Filter(exp1);
                        // The item is read through S_req carrying an IsOffer filter; a null Result
                        // skips this order item.
                        SelectResponse<Item> orderIteminfo = await itemManager.GetItemAsync(S_req, item.ItemId);
                        if (orderIteminfo.Result != null)
                        {
                            // The sales discount item is used unless the Dc type is 1, which takes
                            // the purchase discount item; type 3 stays on the sales one here.
                            long DiscountId = item.SalesDiscountId;
                            if (dc.Result.DcTypeId == 1)
                                DiscountId = item.PurchaseDiscountId;
                            SelectResponse<Item> Iteminfo = await itemManager.GetItemAsync(S_req, DiscountId);
                            if (Iteminfo.Result != null)
                            {
                                // The discount row holds the negated row total. Example: an offer
                                // charge with RowTotal 25 becomes a row with DiscountAmount -25,
                                // leaving quantity and price unset.
                                OrderItem info_I = new OrderItem
                                {
                                    ItemId = Iteminfo.Result.ItemId,
                                    ItemName = Iteminfo.Result.ItemName,
                                    SKU = Iteminfo.Result.SKU,
                                    InventoryTypeId = Iteminfo.Result.InventoryTypeId,
                                    DiscountAmount = -item.RowTotal,
                                    IsItemLock = item.IsItemLock
                                };
                                if (orderinfo.Result.IsFullyDispatch)
                                    info_I.IsItemLock = true;
                                models.Add(info_I);
                            }

                        }
                    }
                }

            }
            else
                models = await ReturnDcitemsAsync(request, dcitems);

            // Type 2 Dcs with at least one row ask the offer manager for a payout across all rows
            // gathered so far, including any offer-charge rows.
            if (dc.Result.DcTypeId == 2 && models.Count > 0)
            {
                Offers.Managers.IOfferManager offermanager = DependencyConfig.Resolve<Offers.Managers.IOfferManager>();
                List<Wallets.Infos.WalletPayout> walletinfo = new List<Wallets.Infos.WalletPayout>();
                foreach (Galmelio.Transact.Orders.Infos.OrderItem item in models)
                {
                    // Each payout entry carries the row's item and quantity, the Dc's organization
                    // as contact and the current local time as invoice date.
                    Wallets.Infos.WalletPayout wallet = new Wallets.Infos.WalletPayout
                    {
                        ItemId = item.ItemId,
                        Quantity = item.Quantity,
                        ContactId = dc.Result.OrganizationId,
                        InvoiceDate = DateTime.Now,
                    };
                    walletinfo.Add(wallet);
                }

                // The response holds a single payout; a value above 0 adds one discount row for
                // the item it names, provided that item is found.
                ActionResponse<Wallets.Infos.WalletPayout> offerinfo = await offermanager.GetDiscountsAsync(ActionRequest.FromRequest(request), walletinfo);
                if (offerinfo.Result != null && offerinfo.Result.PayoutValue > 0)
                {
                    SelectResponse<Item> iteminfo = await itemManager.GetItemAsync(request, offerinfo.Result.ItemId);
                    if (iteminfo.Result != null)
                    {
                        // This row is marked IsOfferChargeApplied and carries the payout as a
                        // positive DiscountAmount, unlike the negative amounts on the order's
                        // offer-charge rows above.
                        OrderItem rtsDiscount = new OrderItem
                        {
                            ItemId = offerinfo.Result.ItemId,
                            ItemName = offerinfo.Result.ItemName,
                            SKU = offerinfo.Result.SKU,
                            InventoryTypeId = iteminfo.Result.InventoryTypeId,
                            DiscountAmount = offerinfo.Result.PayoutValue,
                            IsOfferChargeApplied = true
                        };
                        models.Add(rtsDiscount);
                    }

                }

            }
            // The response is new, so only Result is set on it.
            SelectResponse<List<OrderItem>> info = new SelectResponse<List<OrderItem>>();
            // Rows are ordered by InventoryTypeId, then SKU. Offer and discount rows set SKU
            // directly, while the order rows fill ItemSKU in their initializers.
            info.Result = models.OrderBy(x => x.InventoryTypeId).ThenBy(x => x.SKU).ToList();
            return info;
        }

    }
}
