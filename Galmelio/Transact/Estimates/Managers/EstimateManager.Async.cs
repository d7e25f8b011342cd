/*
 * Saves a batch of estimate item requests into one estimate inside a single request transaction.
 * For each item it fills in a missing item id from the SKU and a zero unit price from price lists.
 * It prices the row through GetTotalsAsync on a one-item request and recomputes tax from the tax
 * group's percentages. It then writes a new row, overwrites the row being edited, or adds into a
 * matching existing row, and writes or updates bill-of-materials child rows. After the loop it
 * refreshes free-of-charge items when needed and recalculates the estimate totals before
 * committing. A quantity check or a failed save rolls back and returns an error response instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Galmelio.Transact.Estimates.Enums;
using Galmelio.Transact.Estimates.Entities;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Infos;

using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.PriceLists.Enums;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Inventory.Infos;


namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {

        /// <summary>
        /// Items are handled one at a time in list order, and each is saved before the next starts,
        /// so later items can see rows written by earlier ones. This affects the lookups for
        /// matching rows, the item index counts and the reference id remapping. IsDirectSave only
        /// controls whether the estimate status update runs after each item.
        /// </summary>
        public async Task<ActionResponse<List<EstimateItem>>> SaveEstimateItemsAsync(ActionRequest request, List<Galmelio.Transact.Estimates.Requests.EstimateItem> obj, bool IsDirectSave, long EstimateId)
        {
            // Collects each saved row, read back from storage, in save order. It is both the
            // success payload and the lookup table used to remap reference ids for later items in
            // the same batch.
            List<EstimateItem> actionRes = new List<EstimateItem>();
            bool isNew = false;
            EstimateItemEntity entity;
            // Rollback and commit are only called when this call opened the transaction
            // (StartedLocal). When a caller already owns an outer transaction, that caller decides
            // the outcome.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
              
                SelectRequest rrequest = SelectRequest.FromRequest(request);
                ITaxManager taxManager = DependencyConfig.Resolve<ITaxManager>();
                IPriceListManager pricelistManager = DependencyConfig.Resolve<IPriceListManager>();
                IOrderManager orderManager = DependencyConfig.Resolve<IOrderManager>();
                IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
                // The estimate is loaded once and its Result is read throughout without a null
                // check. Branch, billing address, line of business, type, tax-inclusive flag and
                // installed app id all come from this snapshot.
                SelectResponse<Estimate> estimateInfo = await GetEstimateAsync(rrequest, EstimateId);

                bool isRefreshTotal = false;

                decimal estTotalAmount = estimateInfo.Result.TotalAmount;
                decimal estTaxAmount = estimateInfo.Result.TaxAmount;
                decimal estDiscountAmount = estimateInfo.Result.DiscountAmount;

                bool isExcise = false;
                bool CalculateTax = true;
                // CalculateTax stays true unless settings exist for the estimate and turn it off.
                // It is passed to the totals request and also gates the tax group lookup by item.
                SelectResponse<OrderSettings> orderSettingInfo = await GetSettingsAsync(rrequest, estimateInfo.Result.EstimateId);

                if (orderSettingInfo.Result != null)
                {
                    CalculateTax = orderSettingInfo.Result.CalculateTax;
                }
                
                foreach (Galmelio.Transact.Estimates.Requests.EstimateItem item in obj)
                {
                    // An item sent with only an SKU gets its id resolved here. If no item matches
                    // the SKU, ItemId stays 0 and the price, tax and BoM lookups below run for
                    // item 0.
                    if (item.ItemId == 0 && !string.IsNullOrEmpty(item.SKU)) 
                    {
                        SelectResponse<Galmelio.Transact.Inventory.Infos.Item> _ItemInfo = await itemManager.GetItemBySKUAsync(rrequest, item.SKU);
                        
                        if (_ItemInfo.Result != null) 
                        { 
                            item.ItemId = _ItemInfo.Result.ItemId; 
                        }
                    }
                    List<Galmelio.Transact.Estimates.Requests.EstimateItem> BOMOrderItems_List = new List<Galmelio.Transact.Estimates.Requests.EstimateItem>();

                    item.EstimateId = EstimateId;
                    long PriceTypeId = item.PriceTypeId;
                    bool IsCompositePrice = false;
                    bool IsPiecePrice = false;
                    // PriceTypeId 2 or 4 marks composite pricing and 3 marks piece pricing. Any
                    // other value leaves both flags false in the totals request.
                    if (PriceTypeId == 2 || PriceTypeId == 4) { IsCompositePrice = true; }
                    else if (PriceTypeId == 3 || PriceTypeId == 4) { IsPiecePrice = true; }
                    // Price lookups only run when the unit price is zero or no tax group was sent.
                    // A caller-supplied non-zero price with a tax group skips this block entirely.
                    if (item.UnitPrice == decimal.Zero || item.TaxGroupId == 0)
                    {
                        if (estimateInfo.Result.EstimateModeId == (int)Galmelio.Transact.Invoices.Enums.InvoiceMode.Excise) isExcise = true;

                        if (item.UnitPrice == decimal.Zero)
                        {
                            // The default price code is looked up for the organization, falling
                            // back to OrgContactId when OrganizationId is 0, scoped by line of
                            // business. Only the first detail row is used for price and price
                            // list.
                            long contactId = estimateInfo.Result.OrganizationId;
                            if (contactId == 0) contactId = estimateInfo.Result.OrgContactId;
                            SelectResponse<Galmelio.Transact.PriceLists.Infos.PriceCode> priceCodeInfo = await pricelistManager.GetDefaultPriceCodeAsync(rrequest,contactId,estimateInfo.Result.LobId);
                            if (priceCodeInfo != null) { 
                                if (priceCodeInfo.Result != null)
                                {
                                    SelectResponse<List<Galmelio.Transact.PriceLists.Infos.DefaultPrice>> priceDetail = await pricelistManager.GetDefaultPriceDetailsAsync(rrequest, item.ItemId.ToString(), 0L, priceCodeInfo.Result.PriceCodeId, estimateInfo.Result.EstimateTypeId);
                                    if (priceDetail.Result != null && priceDetail.Result.Count > 0)
                                    {
                                        item.UnitPrice = Convert.ToDecimal(priceDetail.Result[0].UnitPrice);
                                        item.PriceListId = Convert.ToInt64(priceDetail.Result[0].PriceListId);
                                    }
                                }
                            }
                        }
                        // Latest prices are fetched whenever this block runs. They are applied
                        // only if the default price code gave no price, again taking just the
                        // first row's list price and price list.
                        SelectResponse<List<Galmelio.Transact.PriceLists.Infos.PriceValue>> priceValue = await pricelistManager.GetLatestPricesAsync(rrequest, item.ItemId.ToString(), estimateInfo.Result.LobId, 0L, estimateInfo.Result.EstimateTypeId);
                        if (item.UnitPrice == 0)
                        {
                            if (priceValue.Result != null && priceValue.Result.Count > 0)
                            {
                                item.UnitPrice = Convert.ToDecimal(priceValue.Result[0].ListPrice);
                                item.PriceListId = Convert.ToInt64(priceValue.Result[0].PriceListId);
                            }
                        }
                    }

                    // Totals are computed for this single item alone, using the estimate's
                    // tax-inclusive flag, order type, branch and billing address, so the result is
                    // the row's own gross, discount and tax.
                    List<Galmelio.Transact.Estimates.Requests.EstimateItem> EstimateItemsReq = new List<Galmelio.Transact.Estimates.Requests.EstimateItem> { item };

                    SelectResponse<InventoryApplyType> InventoryApplyType = await orderManager.GetInventoryApplyTypeAsync(rrequest, estimateInfo.Result.LobId, (OrderType)Enum.Parse(typeof(OrderType), estimateInfo.Result.EstimateTypeId.ToString()), estimateInfo.Result.BranchId);
                    Galmelio.Transact.Estimates.Requests.Estimate EstReq = new Galmelio.Transact.Estimates.Requests.Estimate()
                    {
                        IsCompositePrice = IsCompositePrice,
                        IsPiecePrice = IsPiecePrice,
                        IsTaxInclusive = estimateInfo.Result.IsTaxInclusive,
                        IsCalculateTax = CalculateTax,
                        OrderTypeId = estimateInfo.Result.EstimateTypeId,
                        BranchId = estimateInfo.Result.BranchId,
                        BillingAddressId = estimateInfo.Result.BillingAddressId,
                        InventoryApplyType = (int)InventoryApplyType.Result,
                        EstimateItems = EstimateItemsReq
                    };

                    ActionResponse<OrderTotals> Totals = await GetTotalsAsync(request, EstReq);

                    // When the totals report a scrap discount, the row total is its negated value;
                    // otherwise it is the gross amount. For example, a scrap discount of -150
                    // gives a row total of 150 after rounding.
                    if (Totals.Result.TotalScrapDiscountAmount != 0)
                    {
                        item.RowTotal = (RoundHelper.AwayFromZero(rrequest, -Totals.Result.TotalScrapDiscountAmount));
                    }
                    else
                    {
                        item.RowTotal = (RoundHelper.AwayFromZero(rrequest, Totals.Result.GrossAmount));
                    }

                    item.TaxTotal = Totals.Result.TotalTax;
                    decimal rowDiscount = Totals.Result.TotalDiscount;

                    // The count is re-read for every item because earlier items in the batch are
                    // already saved. Successive new rows therefore get indexes count+1, count+2
                    // and so on.
                    int _itemsCount = await GetEstimateItemsCountAsync(rrequest, EstimateId);
                    entity = new EstimateItemEntity();
                    // EstimateItemId 0 means a new row: a fresh entity is flagged new and keeps
                    // its estimate, item, status and ref no. A non-zero id loads the stored row
                    // instead.
                    if (item.EstimateItemId == 0)
                    {
                        isNew = true;
                        entity.EstimateId = EstimateId;
                        entity.ItemId = item.ItemId;
                        entity.EstimateItemStatusId = item.EstimateItemStatusId;
                        entity.RefNo = item.RefNo;
                        isRefreshTotal = true;
                        entity.__IsNewEntity = true;
                        entity.EstimateItemIndex = _itemsCount + 1;
                    }
                    else
                    {
                        isNew = false;
                        entity.__IsNewEntity = false;
                        entity = await _repository.GetAsync<EstimateItemEntity>(rrequest, item.EstimateItemId);
                        SelectResponse<Galmelio.Transact.Estimates.Infos.EstimateItem> oldInfo = await GetEstimateItemAsync(rrequest, item.EstimateItemId);
                        // A change in rounded discount, row total, tax or quantity against the
                        // stored row sets isRefreshTotal. Differences that vanish after rounding
                        // are ignored.
                        if (RoundHelper.AwayFromZero(rrequest, entity.RowDiscount) != RoundHelper.AwayFromZero(rrequest, rowDiscount) || RoundHelper.AwayFromZero(rrequest, entity.RowTotal) != RoundHelper.AwayFromZero(rrequest, item.RowTotal) || RoundHelper.AwayFromZero(rrequest, entity.TaxTotal) != RoundHelper.AwayFromZero(rrequest, item.TaxTotal)
                         || RoundHelper.AwayFromZero(rrequest, entity.Quantity) != RoundHelper.AwayFromZero(rrequest, item.Quantity)) isRefreshTotal = true;

                        if (!string.IsNullOrEmpty(item.SourceName))
                        {
                            SelectRequest sRequest = SelectRequest.FromRequest(request);
                            if (estimateInfo != null)
                            {
                                SelectResponse<Galmelio.Transact.Estimates.Infos.EstimateItem> ordItemInfo = await _GetEstimateItemAsync(sRequest, estimateInfo.Result.EstimateId, entity.ItemId, false, item.UnitPrice, item.DiscountValue, item.DiscountPercent);
                                if (ordItemInfo != null) isRefreshTotal = true;
                            }
                        }

                        // An edited row cannot drop below what was already delivered or invoiced.
                        // The error reports the larger of the two that was breached: with DcQty 5,
                        // InvoicedQty 8 and a new quantity of 6, the message gives 8.
                        if (item.Quantity < entity.DcQty || item.Quantity < entity.InvoicedQty)
                        {
                            decimal orderQuantity = entity.DcQty;
                            if (item.Quantity < entity.InvoicedQty) orderQuantity = entity.InvoicedQty;

                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<List<EstimateItem>>.CreateErrorResponse("1", "Quantiy can't less than " + orderQuantity);
                        }
                    }

                    SelectResponse<Galmelio.Transact.Estimates.Infos.EstimateItem> itemInfo;
                    // Finds an existing row in this estimate for the same item. With no stock
                    // journal type it matches on price and discounts; otherwise the overload
                    // taking stock journal type and quantity is used.
                    if (item.StockJournalType == 0)
                    {
                        itemInfo = await _GetEstimateItemAsync(rrequest, EstimateId, item.ItemId, item.ExchangeDC, item.UnitPrice, item.DiscountValue, item.DiscountPercent);
                    }
                    else
                    {
                        itemInfo = await _GetEstimateItemAsync(rrequest, EstimateId, item.ItemId, item.ExchangeDC, item.StockJournalType, item.Quantity);
                    }

                    SelectResponse<List<Galmelio.Transact.Estimates.Infos.EstimateItem>> EstimateItemsInfo = await _GetEstimateItemAsync(rrequest, EstimateId);
                    // Despite its name, this looks for a non-free row with the same item, ref no,
                    // ref order no and both reference id strings. Such a row is where a new item
                    // gets merged.
                    Galmelio.Transact.Estimates.Infos.EstimateItem existingFocItem = EstimateItemsInfo.Result.Where(r => !r.IsFoc && r.ItemId == item.ItemId && r.RefNo == item.RefNo && r.RefOrderNo == item.RefOrderNo && r.RefEstimateItemIds == item.RefEstimateItemIds && r.RefItemIds == item.RefItemIds).FirstOrDefault();
                    // For a new item, Condition is true only when no matching non-free row exists
                    // and the item either has no matching row from the lookup or is
                    // free-of-charge. For an edited item, the inner test needs EstimateItemId 0
                    // and so is false, making Condition always true: edited rows are always
                    // overwritten, never merged.
                    bool Condition = existingFocItem == null && (!(itemInfo.Result != null && item.EstimateItemId == 0) || item.IsFoc);
                    if (item.EstimateItemId != 0) Condition = !(itemInfo.Result != null && item.EstimateItemId == 0) || item.IsFoc;

                    // A zero conversion quantity defaults to the entered quantity, so quantity 12
                    // with conversion 0 stores 12.
                    item.ConversionQuantity = (item.ConversionQuantity == 0 ? item.Quantity : item.ConversionQuantity);

                    InvoiceApplyType invoiceApplyType = InvoiceApplyType.Sales;
                    // Service estimates look up tax groups under the service apply type; every
                    // other estimate type uses sales.
                    if (estimateInfo.Result.EstimateTypeId == (int)OrderType.Service) invoiceApplyType = InvoiceApplyType.Service;

                    SelectResponse<TaxGroup> taxInfo = null;

                    // Tax is recomputed only for a positive row total. Zero or negative rows keep
                    // the TotalTax from the totals call.
                    if (item.RowTotal > 0)
                    {
                        // Without a tax group and with tax calculation on, the group is chosen
                        // from the item, branch and billing address. Otherwise it is loaded by the
                        // sent TaxGroupId.
                        if (item.TaxGroupId == 0 & CalculateTax)
                        {
                            taxInfo = await taxManager.GetTaxGroupAsync(rrequest, invoiceApplyType, item.ItemId, estimateInfo.Result.BranchId, estimateInfo.Result.BillingAddressId, false);
                        }
                        else
                        {
                            taxInfo = await taxManager.GetTaxGroupAsync(rrequest, item.TaxGroupId);
                        }

                        decimal taxAmount = 0;
                        // The taxable base is the row total less a per-unit discount value times
                        // quantity, or else less a percent discount; the value takes precedence.
                        // For example, a row of 1000 with value 5 and quantity 10 gives 950, and
                        // with 10% instead gives 900.
                        decimal assebleAmount = item.RowTotal;
                        if (item.DiscountValue != 0) { assebleAmount = RoundHelper.AwayFromZero(rrequest, item.RowTotal - (item.DiscountValue * item.Quantity)); }
                        else if (item.DiscountPercent != 0) { decimal discount = RoundHelper.AwayFromZero(rrequest, (item.RowTotal) * Convert.ToDecimal(item.DiscountPercent) / 100); assebleAmount = RoundHelper.AwayFromZero(rrequest, item.RowTotal - discount); }

                        // Opt-out is taken off after the discount, so 900 with a row opt-out of 50
                        // leaves 850.
                        if (item.RowOptOut > 0) { assebleAmount -= item.RowOptOut; }

                        if (taxInfo != null)
                        {
                            if (taxInfo.Result != null)
                            {
                                item.TaxGroupId = taxInfo.Result.TaxGroupId;

                                // Tax percentages are fetched for the branch in the caller's
                                // identity setting "branchid", not the estimate's BranchId.
                                long branchid = Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue);
                                SelectResponse<List<TaxGroupPercent>> taxPercentList = await taxManager.GetTaxPercentagesAsync(rrequest, taxInfo.Result.TaxGroupId, branchid);
                                if (assebleAmount != decimal.Zero)
                                {
                                    // Each component is rounded on its own before summing. With a
                                    // base of 850 and two 9% components, the tax is the sum of two
                                    // separately rounded 76.5 values.
                                    foreach (TaxGroupPercent percen in taxPercentList.Result)
                                    {
                                        decimal tax = (assebleAmount) * percen.Percentage / 100;
                                        taxAmount += RoundHelper.AwayFromZero(rrequest, tax);
                                    }
                                }
                                // Runs only when a tax group was found, and then replaces the
                                // totals-derived tax. A zero taxable base yields a tax of 0.
                                item.TaxTotal = taxAmount;
                            }
                        }
                    }
                    // Overwrite path for new rows and edited rows. Items flagged as
                    // bill-of-materials items store zero price, total, tax, discount value,
                    // percent and row discount.
                    if (Condition)
                    {
                        entity.Quantity = item.Quantity;
                        entity.TaxGroupId = item.TaxGroupId;
                        entity.RowTotal = (!item.IsBoMItem ? item.RowTotal : 0);
                        entity.ExciseAmount = item.ExciseAmount;
                        entity.IsEstConfirmed = item.IsEstConfirmed;
                        entity.TaxTotal = (!item.IsBoMItem ? item.TaxTotal : 0);
                        entity.DeliveryDays = item.DeliveryDays;
                        entity.UnitPrice = (!item.IsBoMItem ? item.UnitPrice : 0);
                        entity.ExpectedPrice = item.ExpectedPrice;
                        entity.PriceListId = item.PriceListId;
                        entity.ExchangeDC = item.ExchangeDC;
                        entity.HideOnInvoice = item.HideOnInvoice;
                        entity.ParentId = item.ParentId;
                        entity.DiscountGroupId = item.DiscountGroupId;
                        entity.RowDiscount = (!item.IsBoMItem ? rowDiscount : 0);
                        entity.remoteid = item.RemoteId;
                        entity.Packs = item.Packs;
                        entity.Pieces = item.Pieces;
                        entity.IsAfterTax = item.IsAfterTax;
                        entity.OptOutAmount = item.OptOutAmount;
                        entity.Description = item.Description;
                        entity.DiscountPercent = (!item.IsBoMItem ? item.DiscountPercent : 0);
                        entity.DiscountValue = (!item.IsBoMItem ? item.DiscountValue : 0);
                        entity.RowOptOut = item.RowOptOut;
                        entity.IsFoc = item.IsFoc;
                        entity.ConversionQuantity = item.ConversionQuantity;
                        entity.AlternateUnitId = item.alternateunitid;
                    }
                    else if (itemInfo.Result != null && itemInfo.Result.EstimateItemId != 0 && item.IsFoc)
                    {
                        entity = await _repository.GetAsync<EstimateItemEntity>(rrequest, itemInfo.Result.EstimateItemId);
                        entity.IsFoc = item.IsFoc;
                        entity.Quantity += item.Quantity;
                        entity.RowTotal += item.RowTotal;
                        entity.TaxTotal += item.TaxTotal;
                        entity.RowDiscount += rowDiscount;
                        entity.Packs += item.Packs;
                        entity.Pieces += item.Pieces;
                        entity.Description = item.Description;
                        entity.DiscountPercent = item.DiscountPercent;
                        entity.DiscountValue = item.DiscountValue;
                        entity.RowOptOut = item.RowOptOut;
                        entity.UnitPrice = item.UnitPrice;
                        entity.ConversionQuantity = item.ConversionQuantity;
                        entity.AlternateUnitId = item.alternateunitid;
                    }
                    else
                    {
                        // Remaining merge path: the row from the lookup is preferred, else the
                        // matching non-free row found earlier. Amounts are added to it the same
                        // way as the free-of-charge merge.
                        long EstimateItemId = itemInfo.Result != null ? itemInfo.Result.EstimateItemId : existingFocItem.EstimateItemId;
                        entity = await _repository.GetAsync<EstimateItemEntity>(rrequest, EstimateItemId);
                        
                        entity.IsFoc = item.IsFoc;
                        entity.Quantity += item.Quantity;
                        entity.RowTotal += item.RowTotal;
                        entity.TaxTotal += item.TaxTotal;
                        entity.RowDiscount += rowDiscount;
                        entity.Packs += item.Packs;
                        entity.Pieces += item.Pieces;
                        entity.Description = item.Description;
                        entity.DiscountPercent = item.DiscountPercent;
                        entity.DiscountValue = item.DiscountValue;
                        entity.RowOptOut = item.RowOptOut;
                        entity.UnitPrice = item.UnitPrice;
                        entity.ConversionQuantity = item.ConversionQuantity;
                        entity.AlternateUnitId = item.alternateunitid;
                    }
                    entity.IsFlexibleQty = item.IsFlexibleQty;
                    entity.StockJournalMrpId = item.MrpId;
                    entity.StockJournalType = item.StockJournalType;
                    entity.PriceTypeId = item.PriceTypeId;
                    string RefEstimateItemIds = item.RefEstimateItemIds;
                    // When no reference ids are sent, the sent value is kept as it is.
                    if (!string.IsNullOrEmpty(item.RefEstimateItemIds))
                    {
                        // Empty segments are dropped, and each remaining id must parse as a long
                        // or long.Parse throws.
                        string[] RefOrdItms = item.RefEstimateItemIds.Split(",").Where(x => x != "").ToArray();
                        long[] RefOrdItm_Ids = RefOrdItms.Select(long.Parse).ToArray();
                        for (int r = 0; r < RefOrdItms.Length; r++)
                        {
                            // Each reference id is matched against rows already saved in this
                            // batch by their RefItemIds. A later match replaces an earlier one, so
                            // one id is kept: "12,15", where the row with RefItemIds "15" was
                            // saved as 340, becomes "340". With no match, the sent string is kept.
                            var RefItm = actionRes.Find(ir => ir.RefItemIds == RefOrdItm_Ids[r].ToString());
                            if (RefItm != null) RefEstimateItemIds = RefItm.EstimateItemId.ToString();
                        }
                    }
                    else
                    {
                        RefEstimateItemIds = item.RefEstimateItemIds;
                    }
                    entity.IndentItemId = item.IndentItemId;
                    entity.RefEstimateItemIds = RefEstimateItemIds;
                    entity.RefItemIds = item.RefItemIds;
                    entity.DefaultSize = item.DefaultSize;
                    entity.InstalledAppId = estimateInfo.Result.InstalledAppId;
                    entity.CategoryName = item.CategoryName;
                    // The row counts as saved only if the entity has a non-zero id afterwards. It
                    // is then read back through GetEstimateItemAsync so the response carries the
                    // stored view.
                    ActionResponse<EstimateItemEntity> EstimateItemEntity = await _repository.SaveAsync<EstimateItemEntity>(request, entity);
                    if (entity.__Id != 0)
                    {
                        SelectResponse<Galmelio.Transact.Estimates.Infos.EstimateItem> estimateItmInfo = await GetEstimateItemAsync(rrequest, entity.__Id);
                        actionRes.Add(estimateItmInfo.Result);
                    }
                    else
                    {
                        // A save without an id aborts the whole batch, so rows saved for earlier
                        // items are also rolled back when this call owns the transaction.
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<List<EstimateItem>>.CreateErrorResponse("1", "Item with SKU " + item.SKU + " not saved.");
                    }

                    #region Bill of Materials

                    // Bill-of-materials children of the item are fetched and Result is read
                    // without a null check. Child rows are linked to the just-saved row through
                    // ParentId.
                    SelectResponse<List<ItemBoM>> BOMItems = await itemManager.GetItemBoMByParentItemIdAsync(rrequest, item.ItemId);
                    long BOM_EstimateItemId = 0;
                    bool IsNewEntity = true;
                    if (BOMItems.Result.Count > 0)
                    {
                        // One child entity is reused for all children. Its id and new-entity flag
                        // are set again for each child.
                        EstimateItemEntity BOM_entity = new EstimateItemEntity();
                        foreach (ItemBoM BOMItem in BOMItems.Result)
                        {
                            // Each new child gets the current row count plus one as its index. An
                            // existing child keeps its stored index.
                            int _itemsIndex = await GetEstimateItemsCountAsync(rrequest, EstimateId);
                            int estimateItemIndex = _itemsIndex + 1;
                            BOM_EstimateItemId = 0;
                            IsNewEntity = true;
                            // An existing child row is found by parent row id and child item id.
                            // If found, its id is reused and it is updated instead of inserted.
                            SelectResponse<Galmelio.Transact.Estimates.Infos.EstimateItem> BOM_EstimateItem = await GetEstimateItemByParentIdAndItemIdAsync(rrequest, entity.__Id, BOMItem.ChildItemId);

                            if (BOM_EstimateItem.Result != null)
                            {
                                BOM_EstimateItemId = BOM_EstimateItem.Result.EstimateItemId;
                                IsNewEntity = false;
                                estimateItemIndex = BOM_EstimateItem.Result.EstimateItemIndex;
                            }

                            // Child quantity scales with the parent, so 2 per unit on a parent
                            // quantity of 5 gives 10. Child rows carry no price, discount, tax or
                            // total and share the parent's tax group and unit.
                            decimal BOMQty = BOMItem.Quantity * item.Quantity;

                            BOM_entity.ParentId = entity.__Id;
                            BOM_entity.ItemId = BOMItem.ChildItemId;
                            BOM_entity.Quantity = BOMQty;
                            BOM_entity.ConversionQuantity = item.ConversionQuantity;
                            BOM_entity.AlternateUnitId = item.alternateunitid;
                            BOM_entity.UnitPrice = 0;
                            BOM_entity.DiscountPercent = 0;
                            BOM_entity.DiscountValue = 0;
                            BOM_entity.TaxTotal = 0;
                            BOM_entity.TaxGroupId = item.TaxGroupId;
                            BOM_entity.IsFlexibleQty = BOMItem.IsFlexibleQty;
                            BOM_entity.RowTotal = 0;
                            BOM_entity.RowDiscount = 0;
                            BOM_entity.EstimateId = entity.EstimateId;
                            BOM_entity.EstimateItemIndex = estimateItemIndex;

                            // The shared entity gets its id and new-entity flag set here for every
                            // child. Leaving either from the previous child would make the
                            // repository treat this child as that earlier row.
                            BOM_entity.__Id = BOM_EstimateItemId;
                            BOM_entity.__IsNewEntity = IsNewEntity;

                            EstimateItemEntity = await _repository.SaveAsync<EstimateItemEntity>(request, BOM_entity);
                        }
                    }
                    #endregion Bill of Materials

                    if (item.UnitPrice < 0) isRefreshTotal = false;

                    if (!string.IsNullOrEmpty(item.SourceName))
                    {
                        if (item.UnitPrice < 0) isRefreshTotal = true;
                    }

                    // With IsDirectSave, the estimate status update runs once per item, right
                    // after that item and its children are saved.
                    if (IsDirectSave)
                    {
                        await _UpdateEstimateStatusOnAddedItemAsync(request, estimateInfo.Result.EstimateId);
                    }

                    
                }
                // Free-of-charge rows are refreshed once, after all items, when any sent item is
                // non-free and has a non-null SKU; an empty SKU string still counts.
                var nonFocItems = obj.FindAll(p => !p.IsFoc && p.SKU != null);
                if (nonFocItems.Count != 0)
                {
                    await _RefreshFocItemsAsync(request, estimateInfo.Result.EstimateId);
                }


                // Estimate totals are recalculated once from all stored rows after every item and
                // child is saved.
                ActionResponse<Estimate> refreshResult = await RefreshTotalsAsync(request, estimateInfo.Result.EstimateId, false);

                

                IDocTypeManager _doctypeManager = DependencyConfig.Resolve<IDocTypeManager>();
                // Commits only a transaction this call opened. The response lists the read-back
                // parent rows only, not bill-of-materials children.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<List<EstimateItem>>.CreateSuccessResponse("Item saved successfully", actionRes);
            }
        }
    }
}
