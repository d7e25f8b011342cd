/*
 * Builds invoice data for the invoices module of a partial manager class. The main method loads an
 * invoice header and then its item rows. Each row is enriched with stock on hand, pack counts,
 * quantity still pending on its order or DC, tax allocations, unit-of-measure schemas and
 * batch/MRP flags. Smaller members map an invoice type to its journal type id, read invoice terms,
 * and write a DC id onto an invoice row inside a transaction. Several methods set a filter on the
 * request they are given, so a request reused after such a call carries that filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;

using Unibase.Core;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;

using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Invoices.Infos;

using Galmelio.Transact.Invoices.Requests;

using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Inventory;
using System.Reflection.Emit;
using System.Security.Principal;
using Newtonsoft.Json.Linq;
using QRCoder;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact;
using Galmelio.Transact.Orders;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;


namespace Galmelio.Transact.Invoices.Managers
{
    partial class InvoiceManager
    {
        /// <summary>
        /// Returns display-ready item rows for one invoice. When isreturn is true, rows come from
        /// the return-item query and their own quantity stands in for availability. Otherwise rows
        /// come from the regular item query, narrowed to one item when itemid is non-zero. Each row
        /// triggers several further lookups: stock, order item, DC item, tax allocations, UOM
        /// schema, item and LOB setting. The cost therefore grows with the number of rows.
        /// </summary>
        [SelectMethod(UniqueName = "galmelio_transact_invoice_getinvoiceitemsbyinvoiceid", ApiName = "get InvoiceItems by invoiceid", ModuleName = "invoices", AppName = "transact", PackageName = "galmelio", MethodName = "getinvoiceitemsbyinvoiceid", ParamName1 = "invoiceid", ParamName2 = "isreturn", ParamName3 = "itemid", Description = "get invoice items by invoiceid")]
        public async Task<SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceItem>>> GetInvoiceItemsAsync(SelectRequest request, long invoiceid, bool isreturn, long itemid)
        {
            try
            {
                
                SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceItem>> response = new SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceItem>>();
                List<Galmelio.Transact.Invoices.Infos.InvoiceItem> models = new List<Galmelio.Transact.Invoices.Infos.InvoiceItem>();
                IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
                IOrderManager ordManager = DependencyConfig.Resolve<IOrderManager>();
                // The header is loaded first because its InvoiceTypeId, ShipFromAddressId and
                // LobId drive the stock source, the pending-quantity rule and the batch setting
                // for every row.
                SelectResponse<Galmelio.Transact.Invoices.Infos.Invoice> InvoiceInfo = await GetInvoiceAsync(request, invoiceid);
                SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceItem>> itemList;
                if (isreturn == true){
                    itemList = await this.GetReturnItemsAsync(request, invoiceid);
                    }
                else
                {
                    // The item filter is ANDed onto whatever filter the caller already placed on
                    // the request, and it is written back before the query runs. An itemid of 0
                    // means no item restriction.
                    Exp filter = request.Filter();
                    if (itemid != 0) { 
                        filter &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.ItemId.ToString(), itemid);
                        request.Filter(filter);
                    }
                    itemList = await this.GetInvoiceItemsAsync(request, invoiceid);
                }
                // This counter is declared outside the row loop and is never reset. Tax allocation
                // Index values therefore run 1, 2, 3… across the whole result, not per row.
                int index = 0;
                foreach (Galmelio.Transact.Invoices.Infos.InvoiceItem item in itemList.Result)
                {
                    decimal availQty = 0;
                    SelectResponse<Galmelio.Transact.Inventory.Infos.ItemAvailability> itemqty = null;
                    if (isreturn == false)
                    {
                        // For invoice type ids 6 and 7, stock is looked up at the branch from the
                        // user's "branchid" setting. For all other types it is looked up at the
                        // invoice's ship-from address. The final false argument is passed the same
                        // way in both calls.
                        if (InvoiceInfo.Result.InvoiceTypeId == 6 || InvoiceInfo.Result.InvoiceTypeId == 7)
                            itemqty = await itemManager.GetItemAvailabilityAsync(request, item.ItemId, Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue), false);
                        else
                            itemqty = await itemManager.GetItemAvailabilityAsync(request, item.ItemId, InvoiceInfo.Result.ShipFromAddressId, false);
                        if (itemqty.Result != null) { availQty = itemqty.Result.Quantity; }
                    }
                    else
                    {
                        // A return row has no stock lookup, so its available quantity is simply
                        // the quantity on the row.
                        availQty = item.Quantity;
                    }
                    decimal packs = 0;
                    decimal availPacks = 0;
                    // Packs are only computed when PackCount × PackSize is non-zero. This avoids a
                    // division by zero, and both values stay 0 otherwise.
                    if (item.PackCount * item.PackSize != 0)
                    { 
                        // Example: 120 units available with PackCount 2 and PackSize 6 gives 120 /
                        // 12 = 10 available packs.
                        availPacks = availQty / (item.PackCount * item.PackSize);
                        
                        // Evaluated left to right as Quantity / PackSize × PackCount, then rounded
                        // to a whole number with halves away from zero. Example: Quantity 24,
                        // PackSize 6, PackCount 2 gives 24 / 6 × 2 = 8.
                        packs = Math.Round(item.Quantity / item.PackSize * item.PackCount, 0, MidpointRounding.AwayFromZero);
                    }
                    decimal OrderItemPendingQty = 0;
                    // A row linked to an order item shows how much of that order line is not yet
                    // invoiced. Example: ordered 10, invoiced 4 gives 6. The value stays 0 when
                    // the order item is missing.
                    if (item.OrderItemId != 0)
                    {
                        SelectResponse<Galmelio.Transact.Orders.Infos.OrderItem> orderItem = await ordManager.GetOrderItemAsync(request, item.OrderItemId);
                        if (orderItem.Result != null) OrderItemPendingQty = RoundHelper.AwayFromZero(request, orderItem.Result.Quantity - orderItem.Result.InvoicedQty);
                    }
                    // When the row is tied to both a DC item and an order item, the DC figure
                    // replaces the order-based pending quantity. Sales, type 4 and type 6 invoices
                    // subtract the row quantity from the DC's outbound delivered quantity. Every
                    // other type uses the inbound delivered quantity.
                    if(item.DcItemId != 0 && item.OrderItemId != 0)
                    {
                        IDcManager dcmanager = DependencyConfig.Resolve<IDcManager>();
                        SelectResponse<Galmelio.Transact.Inventory.Infos.DcItem> dcitem = await dcmanager.GetDcItemAsync(request, item.DcItemId);
                        if(InvoiceInfo.Result.InvoiceTypeId == (long)Galmelio.Transact.Invoices.Enums.InvoiceType.Sales || InvoiceInfo.Result.InvoiceTypeId == 4 || InvoiceInfo.Result.InvoiceTypeId == 6)
                        OrderItemPendingQty = RoundHelper.AwayFromZero(request, dcitem.Result.Out_DeliveredQty- item.Quantity);
                        else
                            OrderItemPendingQty = RoundHelper.AwayFromZero(request, dcitem.Result.In_DeliveredQty- item.Quantity);
                    }
                    // Tax allocations are fetched per invoice item, so each row's adjustment list
                    // contains only its own tax codes.
                    SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceTaxAlloc>> itemAllocs = await this.GetInvoiceTaxAllocByInvoiceItemIdAsync(request, item.InvoiceItemId);
                    List<Galmelio.Transact.Invoices.Infos.InvoiceTaxAllocation> invItemTaxAdjustments = new List<Galmelio.Transact.Invoices.Infos.InvoiceTaxAllocation>();
                    string taxCodes = "";
                    {
                        // Joins every tax code id of the row with a trailing separator, for
                        // example codes 3 and 5 give "3|5|". The same string is copied onto each
                        // allocation of that row.
                        foreach (Galmelio.Transact.Invoices.Infos.InvoiceTaxAlloc obj in itemAllocs.Result)
                            taxCodes += obj.TaxCodeId + "|";
                    }
                    if (itemAllocs.Result!=null)
                    {
                        foreach (Galmelio.Transact.Invoices.Infos.InvoiceTaxAlloc alloc in itemAllocs.Result)
                        {
                            index++;
                            // Each allocation is copied into a flat record that also carries the
                            // row's ItemId and the combined tax code string. This lets a caller
                            // group adjustments without going back to the parent row.
                            Galmelio.Transact.Invoices.Infos.InvoiceTaxAllocation obj = new Galmelio.Transact.Invoices.Infos.InvoiceTaxAllocation
                            {
                                Index = index,
                                InvoiceItemId = alloc.InvoiceItemId,
                                ItemId = item.ItemId,
                                InvoiceTaxAllocId = alloc.InvoiceTaxAllocId,
                                TaxCodeId = alloc.TaxCodeId,
                                TaxAdjustment = alloc.Adjustment,
                                AssesableAdjustment = alloc.AssesableAdjustment,
                                LedgerId = alloc.LedgerId,
                                TaxCodes = taxCodes
                            };
                            invItemTaxAdjustments.Add(obj);
                        }
                    }
                    // A new object is built rather than returning the queried row. Only the listed
                    // properties, plus the computed availability, packs, pending quantity and
                    // allocations, reach the caller. The SKU is copied into ItemSKU.
                    Galmelio.Transact.Invoices.Infos.InvoiceItem model = new Galmelio.Transact.Invoices.Infos.InvoiceItem()
                    {
                        InvoiceItemId = item.InvoiceItemId,
                        InvoiceId = item.InvoiceId,
                        ItemSKU = item.SKU,
                        Description = item.Description,
                        ItemId= item.ItemId,
                        ItemName = item.ItemName,
                        UnitName = item.UnitName,
                        Quantity = item.Quantity,
                        Packs= packs,                        
                        OrderItemId = item.OrderItemId,
                        UnitPrice = item.UnitPrice,
                        RowTotal = item.RowTotal,
                        RowDiscount= item.RowDiscount,
                        PackCount = item.PackCount,
                        PackSize = item.PackSize,
                        TaxGroupId = item.TaxGroupId,
                        TaxGroupName = item.TaxGroupName,
                        RefNo = item.RefNo,
                        AvailableQty = availQty,
                        AvailablePacks = availPacks,
                        DiscountAmount = item.DiscountAmount,
                        DiscountPercent= item.DiscountPercent,
                        OverAllDiscount= item.OverAllDiscount,
                        ExciseAmount =item.ExciseAmount,
                        LedgerId = item.LedgerId,
                        LedgerName = item.LedgerName,
                        DiscountGroupId= item.DiscountGroupId,
                        DiscountGroupName = item.DiscountGroupName,
                        OrderItemPendingQty = OrderItemPendingQty,
                        IsFoc = item.IsFoc,
                        MrpId = item.MrpId,

                        TaxAdjustment = item.TaxAdjustment,
                        AssesableAdjustment = item.AssesableAdjustment,
                        InvItemTaxAdjustments = invItemTaxAdjustments,
                        InventoryTypeId = item.InventoryTypeId,

                        DcItemId = item.DcItemId,
                        BatchId = item.BatchId,

                        AlternateUnitId = item.AlternateUnitId,
                        DefaultSize = item.DefaultSize,
                        ParentBOMItemId = item.ParentBOMItemId,
                        TaxAmount = item.TaxAmount,
                        IsMultipleUOMs = item.IsMultipleUOMs,
                        IsManualUOM = item.IsManualUOM,
                        ConversionQuantity = item.ConversionQuantity,
                        AlternateUnitName = item.AlternateUnitName,
                        OfferItemId = item.OfferItemId,
                        IsItemLock= item.IsItemLock,
                    };
                    // Unit-of-measure options are attached only for items flagged for multiple
                    // UOMs, and only when the schema lookup for the row's base unit returns at
                    // least one entry. Otherwise MultipleUOMs is left unset.
                    if (item.IsMultipleUOMs == true)
                    {
                        SelectResponse<List<UOMSchemaDetails>> MultipleUOMsInfo = await itemManager.GetUOMSchemaDetailsByDefaultUnitIdAsync(request, item.UnitId);

                        if (MultipleUOMsInfo.Result.Count > 0)
                        {
                            model.MultipleUOMs = MultipleUOMsInfo.Result;
                        }
                    }
                    // The item master supplies the starting batch and MRP flags. The LOB setting
                    // below can then keep or clear them.
                    SelectResponse<Galmelio.Transact.Inventory.Infos.Item> itemInfo = await itemManager.GetItemAsync(request, item.ItemId);
                    bool EnableMrp = itemInfo.Result.EnableMRP;
                    bool EnableBatch = itemInfo.Result.EnableBatchNo;
                    // Sales settings are the default. Type ids 2 and 4 and credit notes switch to
                    // the purchase batch setting. The branch passed to the setting lookup is the
                    // ship-from address in both cases.
                    var SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
                    Galmelio.Transact.Orders.Enums.OrderType type = Galmelio.Transact.Orders.Enums.OrderType.Sales;
                    var BranchId = InvoiceInfo.Result.ShipFromAddressId;

                    var LobEnableMRP = false;

                    IOrderManager ordermanager = DependencyConfig.Resolve<IOrderManager>();
                    if (InvoiceInfo.Result.InvoiceTypeId == 2 || InvoiceInfo.Result.InvoiceTypeId == 4 || InvoiceInfo.Result.InvoiceType == Galmelio.Transact.Invoices.Enums.InvoiceType.CreditNote)
                    {
                        SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";
                        type = Galmelio.Transact.Orders.Enums.OrderType.Purchase;

                        BranchId = InvoiceInfo.Result.ShipFromAddressId;

                    }

                    

                    // Batch tracking on the item takes precedence over MRP. When the LOB setting
                    // value is exactly "Batch/MRP", batch stays on and MRP is turned off. Any
                    // other value, or no setting at all, turns both off.
                    if (EnableBatch)
                    {
                        SelectResponse<Galmelio.Transact.Orders.Infos.OrderSettings> batchsetting = await ordermanager.GetSettingByLobIdAsync(request, SettingName, InvoiceInfo.Result.LobId, BranchId);

                        if(batchsetting.Result != null)
                        {
                            if (batchsetting.Result.SettingValue == "Batch/MRP") { LobEnableMRP = true; }
                            else { LobEnableMRP = false; }

                            if(LobEnableMRP == true)
                            {
                                EnableBatch = true;
                                EnableMrp = false;
                            }
                            else
                            {
                                EnableBatch = false;
                                EnableMrp = false;
                            }                            
                        }
                        else
                        {
                            EnableBatch = false;
                            EnableMrp = false;
                        }
                    }
                    else if (EnableMrp)
                    {
                        // Reached only when the item has MRP but not batch tracking. MRP survives
                        // only when the setting value is exactly "MRP". Any other value or a
                        // missing setting turns both flags off.
                        SelectResponse<Galmelio.Transact.Orders.Infos.OrderSettings> mrpsetting = await ordermanager.GetSettingByLobIdAsync(request, SettingName, InvoiceInfo.Result.LobId, BranchId);

                        if(mrpsetting.Result != null)
                        {
                            if (mrpsetting.Result.SettingValue == "MRP") { LobEnableMRP = true; }
                            else { LobEnableMRP = false; }

                            if(LobEnableMRP == true)
                            {
                                EnableBatch = false;
                                EnableMrp = true;
                            }
                            else
                            {
                                EnableBatch = false;
                                EnableMrp = false;
                            }
                        }
                        else
                        {
                            EnableBatch = false;
                            EnableMrp = false;
                        }
                    }
                    else
                    {
                        // An item with neither flag enabled never triggers a setting lookup, and
                        // both flags end false.
                        EnableBatch = false;
                        EnableMrp = false;
                    }


                    // A locked row always reports batch and MRP as disabled, whatever the item and
                    // setting allowed.
                    if(model.IsItemLock == true)
                    {
                        EnableBatch = false;
                        EnableMrp = false;
                    }

                    model.EnableMRP = EnableMrp;
                    model.EnableBatch = EnableBatch;

                    models.Add(model);

                    itemqty = null;
                }
                response.Result = models;
                return response;
            }
            catch (Exception ex)
            {
                // Any failure in the header, row or per-row lookups leaves this method through the
                // rethrow, so callers receive either the full list or an exception.
                throw ex;
            }

        }

        /// <summary>
        /// Maps the invoice type to a journal type system name and returns its id. Types not
        /// covered by the switch fall back to the purchases journal. Returns 0 when no journal type
        /// with that name exists.
        /// </summary>
        public async Task<int> GetJournalTypeIdAsync(SelectRequest request, Galmelio.Transact.Invoices.Requests.Invoice invoice)
        {
            string journaltypename = JournalTypes.Purchases.ToString();
            switch ((InvoiceType)invoice.InvoiceTypeId)
            {
                case InvoiceType.Purchase:
                    journaltypename = JournalTypes.Purchases.ToString();
                    break;
                case InvoiceType.Sales:
                    journaltypename = JournalTypes.Sales.ToString();
                    break;
                case InvoiceType.SalesReturn:
                    journaltypename = JournalTypes.SalesReturn.ToString();
                    break;
                case InvoiceType.PurchaseReturn:
                    journaltypename = JournalTypes.PurchaseReturn.ToString();
                    break;
                case InvoiceType.CreditNote:
                    journaltypename = JournalTypes.CreditNote.ToString();
                    break;
                case InvoiceType.DebitNote:
                    journaltypename = JournalTypes.DebitNote.ToString();
                    break;
            }

            // The lookup uses the same request, so the journal type filter is placed on it during
            // this call.
            SelectResponse<JournalType> jtype = await this.GetJournalTypeAsync(request, journaltypename.ToString());
            if (jtype.Result == null) return 0;
            return jtype.Result.JournalTypeId;
        }
        /// <summary>
        /// Finds the single journal type whose SystemName equals the given string. The filter is
        /// set on the passed request before the query runs.
        /// </summary>
        public async Task<SelectResponse<JournalType>> GetJournalTypeAsync(SelectRequest request, string systemName)
        {
            request.Filter(Exp.Eq(JournalType.Property.SystemName.ToString(), systemName));
            return await this.GetSingleAsync<JournalType>(request);
        }
        /// <summary>
        /// Returns every invoice term matching whatever filter and paging the request already
        /// carries.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceTerm>>> GetInvoiceTermAsync(SelectRequest request)
        {
            return await this.GetListAsync<Galmelio.Transact.Invoices.Infos.InvoiceTerm>(request);
        }
        /// <summary>
        /// Restricts the request to one InvoiceTermId and returns that single term, or a response
        /// with no result when none matches.
        /// </summary>
        public async Task<SelectResponse<Galmelio.Transact.Invoices.Infos.InvoiceTerm>> GetInvoiceTermAsync(SelectRequest request, long InvoiceTermId)
        {
            Exp e = Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceTerm.Property.InvoiceTermId.ToString(), InvoiceTermId);
            request.Filter(e);

            return await this.GetSingleAsync<Galmelio.Transact.Invoices.Infos.InvoiceTerm>(request);
        }

        /// <summary>
        /// Stores a DC id on one invoice row in the invoices table. No check is made that either id
        /// exists, and the response is a success message with no result object.
        /// </summary>
        [ActionMethod(UniqueName = "galmelio_transact_invoice_Updateconnecteddc", ApiName = "update connected dc", ModuleName = "invoices", AppName = "transact", PackageName = "galmelio", MethodName = "Updateconnecteddc", ParamName1 = "dcid", ParamName2 = "invoiceid", Description = "Updateconnecteddc")]
        public async Task<ActionResponse<Galmelio.Transact.Inventory.Infos.Dc>> UpdateConnectedDcAsync(ActionRequest request, long Dcid, long invoiceId)
        {

            // Joins or starts a request transaction so the update runs inside it.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("dcid", Dcid);
                Exp e = Exp.Eq(Galmelio.Transact.Invoices.Infos.Invoice.Property.InvoiceId.ToString(), invoiceId);

                // Only the dcid column is set, and only on the row whose InvoiceId matches the
                // given invoice id.
                Update p = new Update("Galmeliotransact_invoices").Values(dict).Where(e);

                await _repository.ExecuteAsync(request, p);

                // Commits only when this method opened the transaction. When a caller already had
                // one open, committing is left to that caller, so this update can be rolled back
                // with the caller's other work.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                return ActionResponse<Galmelio.Transact.Inventory.Infos.Dc>.CreateSuccessResponse("Invoice Updated Successfully.", null);
            }
        }
    }
}
