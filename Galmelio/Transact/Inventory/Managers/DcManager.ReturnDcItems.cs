/*
 * Builds invoice-ready order rows from the lines of a delivery challan (DC). The method loads the
 * DC header once, then walks each DC line. A line with invoice batch allocations gets one row per
 * distinct MRP; any other line gets a single row. Each row's quantities come from the In_ or Out_
 * fields depending on whether the DC is a sale or purchase return. Its ledger comes from the
 * item's own account or a tax-account rule. Its unit price is picked in order from the MRP price
 * list, the DC line and the latest price list.
 */
using Dctype = Galmelio.Transact.Inventory.Enums.DcType;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Infos;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    partial class DcManager : BaseManager_Ext,IDcManager
    {
        /// <summary>
        /// Expects dcitems.Result to hold at least one line, because the header is read through
        /// Result[0]. All lines are treated as belonging to that one DC. Rows come back in the
        /// order of the DC lines, with MRP-split rows for a line kept next to each other.
        /// </summary>
        public async Task<List<OrderItem>> ReturnDcitemsAsync(Unibase.Platform.Data.SelectRequest srequest,SelectResponse<List<DcItem>> dcitems)
        {
            List<OrderItem> models = new List<OrderItem>();
            // The header's DcTypeId, addresses, LobId and OrganizationId drive the quantity
            // fields, tax lookup, ledger lookup and pricing for every row built below.
            var dc = await GetDcAsync(srequest, dcitems.Result[0].DcId);
            // Collects the ItemIds of lines with inventory type 4; the list is used only by the
            // BoM membership check further down.
            List<long> Assemblyitems = dcitems.Result.FindAll(x => x.InventoryTypeId == 4).Select(p => p.ItemId).ToList();
            foreach (var dcitem in dcitems.Result)
            {
                // These managers are resolved again for each DC line. PrManager is used only by
                // the last-resort price lookup in the single-row branch.
                Galmelio.Transact.PriceLists.Managers.IPriceListManager PrManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();

                IItemManager itemManager = Unibase.Dependency.DependencyConfig.Resolve<IItemManager>();
                Galmelio.Transact.Accounting.Managers.IVoucherManager jmanager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();
                // Whether this response holds allocations decides the branch below: one row per
                // MRP if it does, otherwise a single row built from the DC line itself.
                var InvoiceAllocations = new SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceBatchAllocation>>();
                var invoiceApplyType = Invoices.Enums.InvoiceApplyType.Sales;
                decimal availPacks = 0;
                // Sale and purchase returns read the In_ quantities and use the Purchases apply
                // type; every other DC type reads Out_ and keeps Sales. For example, In_Quantity
                // 24 with PackCount 2 and PackSize 6 gives 24 / 12 = 2 available packs. The zero
                // guard leaves availPacks at 0 rather than dividing by zero.
                if (dc.Result.DcTypeId == (int)Dctype.SaleReturn || dc.Result.DcTypeId == (int)Dctype.PurchaseReturn)
                {
                    invoiceApplyType = Invoices.Enums.InvoiceApplyType.Purchases;
                    if (dcitem.PackCount != 0 && dcitem.PackSize != 0) availPacks = dcitem.In_Quantity / (dcitem.PackCount * dcitem.PackSize);
                }
                else
                {
                   if(dcitem.PackCount != 0 && dcitem.PackSize != 0) availPacks = dcitem.Out_Quantity / (dcitem.PackCount * dcitem.PackSize);
                }

                // IsBomItem becomes true only when some BoM entry's ParentItemId is among the
                // inventory type 4 item ids. The flag is copied onto every row built for this
                // line.
                bool IsBomItem = false;
                var itemBomInfo = new Unibase.Platform.Data.SelectResponse<List<ItemBoM>>();
                if (itemBomInfo.Result != null && itemBomInfo.Result.Count > 0 && Assemblyitems.Count > 0)
                {
                    var IsBom = itemBomInfo.Result.Where(p => Assemblyitems.Contains(p.ParentItemId)).ToList();
                    if (IsBom.Count > 0) IsBomItem = true;
                }

                if (InvoiceAllocations.Result != null && InvoiceAllocations.Result.Count > 0)
                {
                    // Distinct ensures that several allocations sharing one MRP still yield only
                    // one row for it.
                    var Mrps = InvoiceAllocations.Result.Select(x => (x.MrpId)).Distinct();
                    foreach (long mrp in Mrps)
                    {
                        OrderItem row = new OrderItem()
                        {
                            ItemSKU = dcitem.Sku,
                            Description = dcitem.Description,
                            ItemId = dcitem.ItemId,
                            ItemName = dcitem.ItemName,
                            UnitName = dcitem.UnitName,
                            Packs = dcitem.Packs,
                            OrderItemId = dcitem.OrderItemId,
                            UnitPrice = dcitem.UnitPrice,
                            TaxAmount = dcitem.TaxTotal,
                            DiscountAmount = dcitem.DiscountValue,
                            DiscountPercent = dcitem.DiscountPercent,
                            RowTotal = dcitem.RowTotal,
                            PackCount = dcitem.PackCount,
                            PackSize = dcitem.PackSize,
                            TaxGroupId = dcitem.TaxGroupId,
                            TaxGroupName = dcitem.TaxGroupName,
                            RefNo = dcitem.RefNo,
                            AvailablePacks = availPacks,
                            ExciseAmount = 0,
                            DiscountGroupId = 0,
                            DiscountGroupName = null,
                            MrpId = mrp,
                            InventoryTypeId = dcitem.InventoryTypeId,
                            IsBoMItem = IsBomItem,
                            DcItemId = dcitem.DcItemId
                        };

                        // Each MRP row's quantity is the line quantity minus what was allocated to
                        // the other MRPs. For example, In_Quantity 10 with allocations of 3 on MRP
                        // A and 4 on MRP B gives row A 10 - 4 = 6 and row B 10 - 3 = 7. The other
                        // three quantity fields keep the full line quantity.
                        if (dc.Result.DcTypeId == (int)Dctype.SaleReturn || dc.Result.DcTypeId == (int)Dctype.PurchaseReturn)
                        {
                            row.Quantity = dcitem.In_Quantity - InvoiceAllocations.Result.Where(x => (x.MrpId != mrp)).Sum(x => (x.Qty));
                            row.AvailableQty = dcitem.In_Quantity;
                            row.OrderItemPendingQty = dcitem.In_Quantity;
                            row.InvoicedQty = dcitem.In_Quantity;
                        }
                        else
                        {
                            row.Quantity = dcitem.Out_Quantity - InvoiceAllocations.Result.Where(x => (x.MrpId != mrp)).Sum(x => (x.Qty));
                            row.AvailableQty = dcitem.Out_Quantity;
                            row.OrderItemPendingQty = dcitem.Out_Quantity;
                            row.InvoicedQty = dcitem.Out_Quantity;
                        }

                        // The ledger is taken from the item's own account when one is set;
                        // otherwise it comes from the tax-account rule for the journal type.
                        var item = await itemManager.GetItemAsync(srequest, dcitem.ItemId);
                        if (item.Result.AccountId != 0)
                        {
                            row.LedgerId = item.Result.AccountId;
                            row.LedgerName = item.Result.AccountName;
                        }
                        else
                        {
                            // The journal type stays 0 if the lookup gives nothing, and that 0 is
                            // passed on to the rule lookup unchanged.
                            int journalTypeId = 0;
                            if (dc.Result.DcTypeId == (int)Dctype.SaleReturn || dc.Result.DcTypeId == (int)Dctype.PurchaseReturn)
                            {
                                var journInfo = await jmanager.GetJournalTypeBySystemNameAsync(srequest, Galmelio.Transact.JournalTypes.Purchases.ToString());
                                if (journInfo != null) journalTypeId = journInfo.Result.JournalTypeId;
                            }
                            else
                            {
                                var journInfo = await jmanager.GetJournalTypeBySystemNameAsync(srequest, Galmelio.Transact.JournalTypes.Sales.ToString());
                                if (journInfo != null) journalTypeId = journInfo.Result.JournalTypeId;
                            }

                            Galmelio.Transact.Automation.Managers.IRuleManager setManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Automation.Managers.IRuleManager>();
                            // This branch keys the rule on the DC line's own LobId and TaxGroupId.
                            // The single-row branch instead uses the header LobId and the
                            // re-resolved tax group.
                            var acc = await setManager.GetTaxAccountAsync(srequest, dcitem.LobId, dcitem.TaxGroupId, journalTypeId);
                            if (acc.Result != null)
                            {
                                row.LedgerId = acc.Result.LedgerId;
                                row.LedgerName = acc.Result.LedgerName;
                            }
                        }
                        // For a nonzero MRP the item's default price for that MRP is tried first.
                        // The latest price value for the header's LOB is used only when the
                        // default price is 0.
                        decimal MrpUnitPrice = 0;
                        if (mrp != 0)
                        {
                            Galmelio.Transact.PriceLists.Managers.IPriceListManager pricemanager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();
                            decimal listPrice = await pricemanager.GetDefaultPriceAsync(srequest, dcitem.ItemId, mrp, 0);
                            if (listPrice == 0)
                            {
                                var priceValue = await pricemanager.GetLatestPriceValueAsync(srequest, dcitem.ItemId, mrp, dc.Result.LobId);
                                if (priceValue.Result != null) MrpUnitPrice = priceValue.Result.ListPrice;
                            }
                            else
                            {
                                MrpUnitPrice = listPrice;
                            }
                        }
                        // The DC line's unit price is kept when no MRP price was found.
                        decimal unitPrice = MrpUnitPrice != 0 ? unitPrice = MrpUnitPrice : dcitem.UnitPrice;
                        row.UnitPrice = unitPrice;
                        models.Add(row);
                    }
                }
                else
                {
                    // Without allocations, the row carries the DC line's own MrpId and BatchId,
                    // each defaulting to 0.
                    OrderItem row = new OrderItem()
                        {
                            ItemSKU = dcitem.Sku,
                            Description = dcitem.Description,
                            ItemId = dcitem.ItemId,
                            ItemName = dcitem.ItemName,
                            UnitName = dcitem.UnitName,
                            Packs = dcitem.Packs,
                            OrderItemId = dcitem.OrderItemId,
                            UnitPrice = dcitem.UnitPrice,
                            TaxAmount = dcitem.TaxTotal,
                            DiscountAmount = dcitem.DiscountValue,
                            DiscountPercent = dcitem.DiscountPercent,
                            RowTotal = dcitem.RowTotal,
                            PackCount = dcitem.PackCount,
                            PackSize = dcitem.PackSize,
                            TaxGroupId = dcitem.TaxGroupId,
                            TaxGroupName = dcitem.TaxGroupName,
                            RefNo = dcitem.RefNo,
                            AvailablePacks = availPacks,
                            ExciseAmount = 0,
                            DiscountGroupId = 0,
                            DiscountGroupName = null,
                            MrpId = dcitem?.MrpId ?? 0,
                            InventoryTypeId = dcitem.InventoryTypeId,
                            IsBoMItem = IsBomItem,
                            DcItemId = dcitem.DcItemId,
                            BatchId = dcitem?.BatchId ?? 0
                        };

                    // Quantity and AvailableQty use the delivered amount, while the pending and
                    // invoiced fields use the full line quantity. So a line of 10 with 7 delivered
                    // gets Quantity 7 and InvoicedQty 10.
                    if (dc.Result.DcTypeId == (int)Dctype.SaleReturn || dc.Result.DcTypeId == (int)Dctype.PurchaseReturn)
                    {
                        row.Quantity = dcitem.In_DeliveredQty;
                        row.AvailableQty = dcitem.In_DeliveredQty;
                        row.OrderItemPendingQty = dcitem.In_Quantity;
                        row.InvoicedQty = dcitem.In_Quantity;
                    }
                    else
                    {
                        row.Quantity = dcitem.Out_DeliveredQty;
                        row.AvailableQty = dcitem.Out_DeliveredQty;
                        row.OrderItemPendingQty = dcitem.Out_Quantity;
                        row.InvoicedQty = dcitem.Out_Quantity;
                    }

                    var item = await itemManager.GetItemAsync(srequest, dcitem.ItemId);
                    // When the item is found, its master InventoryTypeId replaces the one copied
                    // from the DC line.
                    if (item.Result != null)
                    {
                        row.InventoryTypeId = item.Result.InventoryTypeId;
                        var BranchId = dc.Result.ShipFromAddressId;
                        // Settings are read for the ship-from address, except on sale returns,
                        // where the ship-to address is used instead.
                        if (dc.Result.DcTypeId == (int)Dctype.SaleReturn) BranchId = dc.Result.ShipToAddressId;

                        /*Invoice Item Settings*/
                        var settinginfo = await itemManager.GetItemSettingAsync(srequest, dcitem.ItemId, BranchId, dc.Result.DcTypeId);
                        if (settinginfo.Result != null)
                        {
                            row.EnableMRP = settinginfo.Result.EnableMRP;
                            row.EnableBatch = settinginfo.Result.EnableBatchNo;
                        }
                    }

                    // The tax group is looked up again from the item and the bill-from/bill-to
                    // addresses, replacing the DC line's group when a result comes back. The
                    // resolved group then feeds the ledger rule below.
                    Galmelio.Transact.Taxes.Managers.ITaxManager taxmanager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Taxes.Managers.ITaxManager>();
                    var taxInfo = await taxmanager.GetTaxGroupAsync(srequest, invoiceApplyType, dcitem.ItemId, dc.Result.BillFromAddressId,
                        dc.Result.BillToAddressId, false);
                    if (taxInfo.Result != null)
                    {
                        row.TaxGroupId = taxInfo.Result.TaxGroupId;
                        row.TaxGroupName = taxInfo.Result.TaxGroupName;
                    }

                    // Checks item.Result for null here as well, since the lookup above may return
                    // none.
                    if (item.Result != null && item.Result.AccountId != 0)
                    {
                        row.LedgerId = item.Result.AccountId;
                        row.LedgerName = item.Result.AccountName;
                    }
                    else
                    {
                        int journalTypeId = 0;
                        if (dc.Result.DcTypeId == (int)Dctype.SaleReturn || dc.Result.DcTypeId == (int)Dctype.PurchaseReturn)
                        {
                            var journInfo = await jmanager.GetJournalTypeBySystemNameAsync(srequest, Galmelio.Transact.JournalTypes.Purchases.ToString());
                            if (journInfo.Result != null) journalTypeId = journInfo.Result.JournalTypeId;
                        }
                        else
                        {
                            var journInfo = await jmanager.GetJournalTypeBySystemNameAsync(srequest, Galmelio.Transact.JournalTypes.Sales.ToString());
                            if (journInfo.Result != null) journalTypeId = journInfo.Result.JournalTypeId;
                        }

                        Galmelio.Transact.Automation.Managers.IRuleManager rulemanager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Automation.Managers.IRuleManager>();
                        // Keys the rule on the header's LobId and the tax group resolved just
                        // above.
                        var acc = await rulemanager.GetTaxAccountAsync(srequest, dc.Result.LobId, row.TaxGroupId, journalTypeId);
                        if (acc.Result != null)
                        {
                            row.LedgerId = acc.Result.LedgerId;
                            row.LedgerName = acc.Result.LedgerName;
                        }
                    }
                    decimal MrpUnitPrice = 0;
                    decimal unitPrice = 0;
                    // Resolves the MRP price the same way as the allocation branch: default price
                    // first, then the latest price for the LOB.
                    if (row.MrpId != 0)
                    {
                        Galmelio.Transact.PriceLists.Managers.IPriceListManager pricemanager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();
                        decimal listPrice = await pricemanager.GetDefaultPriceAsync(srequest, dcitem.ItemId, row.MrpId, 0);
                        if (listPrice == 0)
                        {
                            var priceValue = await pricemanager.GetLatestPriceValueAsync(srequest, dcitem.ItemId, row.MrpId, dc.Result.LobId);
                            if (priceValue.Result != null) MrpUnitPrice = priceValue.Result.ListPrice;
                        }
                        else
                        {
                            MrpUnitPrice = listPrice;
                        }
                    }
                    else
                    {

                        // Without an MRP, a nonzero DC line price is used as is. Only a zero price
                        // falls through to the price-list lookup.
                        if (dcitem.UnitPrice != 0)
                        {
                            unitPrice = dcitem.UnitPrice;
                        }
                        else
                        {

                            // The item id is passed as a comma-terminated list string, the form
                            // the batch price call takes here.
                            string ItemId = dcitem.ItemId + ",";
                            var priceValue = await PrManager.GetLatestPricesAsync(srequest, ItemId, dc.Result.LobId, 0);
                            if (priceValue != null && priceValue.Result.Count > 0)
                            {
                                var PriceCodeInfo = await PrManager.GetPriceCodeByContactAsync(srequest, dc.Result.OrganizationId, dc.Result.LobId);
                                if (PriceCodeInfo.Result != null)
                                {
                                    if (PriceCodeInfo.Result != null && PriceCodeInfo.Result.PriceCodeId != 0)
                                    {
                                        // The request returned by Filter(null) replaces srequest
                                        // for the rest of the method. Later DC lines' manager
                                        // calls therefore use it too.
                                        srequest = srequest.Filter(null);
                                        var priceDetail = await PrManager.GetDefaultPriceDetailsAsync(srequest, ItemId, 0, PriceCodeInfo.Result.PriceCodeId);
                                        if (priceDetail.Result.Count > 0)
                                        {
                                            var priceDetailInfo = priceDetail.Result.Find(p => p.ItemId == dcitem.ItemId);
                                        }
                                        else
                                        {
                                            // Each pass overwrites unitPrice whenever the DC item
                                            // appears in the latest prices, so the last entry's
                                            // ListPrice remains.
                                            foreach (var itemprice in priceValue.Result)
                                            {
                                                int itemIndex = priceValue.Result.FindIndex(x => x.ItemId == dcitem.ItemId);
                                                if (itemIndex != -1)
                                                {
                                                    unitPrice = itemprice.ListPrice;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The price is chosen in order: the MRP price, then a nonzero DC line price,
                    // then whatever the price-list lookup set. For example, with MRP price 0, DC
                    // price 0 and a looked-up 45, the row gets 45; if the lookup also found
                    // nothing, it gets 0.
                    unitPrice = MrpUnitPrice != 0 ? unitPrice = MrpUnitPrice :dcitem.UnitPrice != 0 ? unitPrice = dcitem.UnitPrice : unitPrice;
                    row.UnitPrice = unitPrice;
                    models.Add(row);
                }
            }
            return models;
        }
    }
}
