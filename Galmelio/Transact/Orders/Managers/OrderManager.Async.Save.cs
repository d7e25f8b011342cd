/*
 * Saves a batch of requested items onto one existing order within a single transaction, filling in
 * missing item ids or SKUs, prices and row totals before each row is written. The method looks up
 * items, BOM links and the order's rows once, then handles each item in turn. It prices the item,
 * totals it through GetTotalsAsync, then writes it as a new row, overwrites an existing row or
 * adds onto a matching one, and with ApplyBOM writes BOM children as zero-priced child rows.
 * Afterwards it may refresh free-of-charge items, recomputes order totals, may reset order status
 * and clears the organization's cart items. Only a transaction started by this call is rolled back
 * or committed here.
 */
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Entities;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Taxes.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Entities;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager
    {
        #region Method
        /// <summary>
        /// Returns the saved rows, re-read from storage, in request order. The first failing item
        /// ends the call with an error response coded "1", and rows saved before it are rolled back
        /// only when this call opened the transaction. IsFromAddOrderItems routes every row through
        /// SaveAsync and takes the id from its result. ApplyOffer gates the free-of-charge refresh,
        /// ApplyBOM gates BOM expansion, and IsDirectSave gates the status reset.
        /// </summary>
        public async Task<ActionResponse<List<OrderItem>>> SaveOrderItemsAsync(ActionRequest request, List<Requests.OrderItem> obj, bool IsDirectSave, long OrderId, bool IsIntegration, bool IsFromAddOrderItems, bool ApplyOffer, bool ApplyBOM)
        {
            // Managers are resolved from the container on each call rather than held as fields.
            var _taxManager = DependencyConfig.Resolve<ITaxManager>();
            var _pricelistManager = DependencyConfig.Resolve<IPriceListManager>();
            var _itemManager = DependencyConfig.Resolve<IItemManager>();

            // Holds the entity for the current item and is reassigned on every pass of the item
            // loop.
            OrderItemEntity entity = null;
            SelectResponse<OrderItem> OrderItemInfo = new SelectResponse<OrderItem>();

            // Comma-separated id list for the batch lookups below. Items with ItemIds 5, 0 and 9
            // give "5,9", and the item with id 0 is then resolved by SKU.
            string ItemIds = "";
            string SKUs = "";
            obj.ForEach(itm =>
            {
                if (itm.ItemId != 0)
                    ItemIds += (ItemIds == "" ? "" : ",") + itm.ItemId;
            });
            obj.ForEach(itm =>
            {
                if (!string.IsNullOrEmpty(itm.SKU))
                    SKUs += (SKUs == "" ? "" : ",") + itm.SKU;
            });

            // to avoid TransactionException "An execption has occured while already executing query", making execution with existing transaction object           
            using var requestTrans = await request.BeginTransactionAsync();

            List<OrderItem> actionres = new List<OrderItem>();
            // Reads use this select request, while writes pass the original request so they run in
            // the transaction opened above.
            SelectRequest srequest = SelectRequest.FromRequest(request);

            var ordInfo = await GetOrderAsync(srequest, OrderId);

            // A missing order stops the call before any item is touched.
            if (ordInfo.Result == null)
            {
                if (requestTrans.StartedLocal)
                    await request.RollbackTransactionAsync();        // if local started, do rollback
                return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", "Order not found.");
            }

            var Groupeditmes = obj.GroupBy(o => new { o.ParentItemId, o.SourceName });

            // When every item is new and the order has a source reference, the items are merged
            // first. ItemIds and SKUs were built before this step, so the batch lookups still use
            // the pre-merge lists.
            if (!obj.Where(o => o.OrderItemId != 0).Any() && ordInfo.Result.RefSourceId != 0)
            {
                obj = await _mergeOrderItemsAsync(obj);
            }

            // The price code is chosen for the organization, falling back to OrgContactId when
            // OrganizationId is zero.
            var ContactId = ordInfo.Result.OrganizationId;
            if (ContactId == 0) ContactId = ordInfo.Result.OrgContactId;
            var priceCodeInfo = await _pricelistManager.GetDefaultPriceCodeAsync(srequest, ContactId, ordInfo.Result.LobId);
            decimal ordTotalAmount = ordInfo.Result.TotalAmount;
            decimal ordTaxAmount = ordInfo.Result.TaxAmount;
            decimal ordDiscountAmount = ordInfo.Result.DiscountAmount;

            // OrderTypeId goes through its string form into the OrderType enum. Enum.Parse of a
            // numeric string gives the enum value with that number.
            var inventoryApplyType = await GetInventoryApplyTypeAsync(srequest, ordInfo.Result.LobId, (OrderType)Enum.Parse(typeof(OrderType), ordInfo.Result.OrderTypeId.ToString()), ordInfo.Result.BranchId);

            // BOM links are fetched only for ids in ItemIds, so children are found only for items
            // that arrived with a nonzero ItemId.
            var BOMItemsInfo = await _itemManager.GetItemsBoMByParentItemIdsAsync(srequest, ItemIds);

            var ItemsInfo_SKUs = await _itemManager.GetItemsbySKUsAsync(srequest, SKUs);

            var ItemsInfo_ItemIds = await _itemManager.GetItemsAsync(srequest, ItemIds);

            // Snapshot of the order's rows taken before the loop. The existing-item check further
            // down therefore does not see rows inserted during this call.
            var OrderItemsInfo = await _GetOrderItemsAsync(srequest, OrderId);

            string Errormsg = string.Empty;

            // Non-BOM items get whichever of ItemId or SKU is missing from the batch results,
            // while BOM items are left as given. Any item still lacking a SKU sets the error,
            // which is checked only after all items are visited.
            obj.ForEach(itm =>
            {
                if (!itm.IsBoMItem)
                {
                    if (itm.ItemId == 0)
                    {
                        itm.ItemId = ItemsInfo_SKUs.Result.Find(c => c.SKU == itm.SKU).ItemId;
                    }
                    else if (string.IsNullOrEmpty(itm.SKU))
                    {
                        itm.SKU = ItemsInfo_ItemIds.Result.Find(c => c.ItemId == itm.ItemId).SKU;
                    }
                }
                if (string.IsNullOrEmpty(itm.SKU))
                {
                    Errormsg = "Provide SKU for Items.";
                }
            });

            if (!string.IsNullOrEmpty(Errormsg))
            {
                if (requestTrans.StartedLocal)
                    await request.RollbackTransactionAsync();        // if local started, do rollback
                return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", Errormsg);
            }

            int oitm = 0;
            while (oitm < obj.Count)
            {
                var orditm = obj[oitm];
                orditm.OrderId = OrderId;

                // Pricing runs for non-points orders when the price is zero or the tax group is
                // zero, but only the price is filled here. The default price code is tried first.
                // If it yields nothing, UnitPrice is still zero and the latest list price is tried
                // next.
                if ((orditm.UnitPrice == decimal.Zero || orditm.TaxGroupId == 0) && !ordInfo.Result.IsPointsOrder)
                {
                    // Get default pricelist
                    if (orditm.UnitPrice == decimal.Zero)
                    {
                        if (priceCodeInfo != null)
                        {
                            if (priceCodeInfo.Result != null)
                            {
                                var priceDetail = await _pricelistManager.GetDefaultPriceDetailsAsync(srequest, orditm.ItemId.ToString(), 0, priceCodeInfo.Result.PriceCodeId, ordInfo.Result.OrderTypeId);
                                if (priceDetail.Result != null && priceDetail.Result.Count > 0)
                                {
                                    orditm.UnitPrice = Convert.ToDecimal(priceDetail.Result[0].UnitPrice);
                                    orditm.PriceListId = Convert.ToInt64(priceDetail.Result[0].PriceListId);
                                }
                            }
                        }
                    }
                    // Get custom pricelist
                    if (orditm.UnitPrice == decimal.Zero)
                    {
                        var priceValue = await _pricelistManager.GetLatestPricesAsync(srequest, orditm.ItemId.ToString(), ordInfo.Result.LobId, 0, ordInfo.Result.OrderTypeId);
                        if (priceValue.Result != null && priceValue.Result.Count > 0)
                        {
                            orditm.UnitPrice = Convert.ToDecimal(priceValue.Result[0].ListPrice);
                            orditm.PriceListId = Convert.ToInt64(priceValue.Result[0].PriceListId);
                        }
                    }
                }
                // Get Tax Date
                if ((orditm.RowTotal == decimal.Zero || orditm.TaxTotal == decimal.Zero))
                {
                    bool CalculateTax = true;
                    var orderSettingInfo = await GetOrderSettingsAsync(srequest, ordInfo.Result.OrderId);
                    if (ordInfo.Result.IsPointsOrder)
                    {
                        CalculateTax = false;
                    }
                    else
                    {
                        if (orderSettingInfo.Result != null)
                        {
                            CalculateTax = orderSettingInfo.Result.CalculateTax;
                        }
                    }

                    int PriceTypeId = orditm.PriceTypeId;
                    bool IsCompositePrice = false;
                    bool IsPiecePrice = false;

                    // Composite and Both take the first branch, so only IsCompositePrice is set
                    // for them. Piece sets IsPiecePrice.
                    if (PriceTypeId == (int)PriceType.Composite || PriceTypeId == (int)PriceType.Both)
                    {
                        IsCompositePrice = true;
                    }
                    else if (PriceTypeId == (int)PriceType.Piece || PriceTypeId == (int)PriceType.Both)
                    {
                        IsPiecePrice = true;
                    }

                    // A one-item order request makes GetTotalsAsync compute totals for this row
                    // alone.
                    List<Requests.OrderItem> OrderItemsReq = new List<Requests.OrderItem>();
                    OrderItemsReq.Add(orditm);
                    var OrderReq = new Requests.Order
                    {
                        IsCompositePrice = IsCompositePrice,
                        IsPiecePrice = IsPiecePrice,
                        IsTaxInclusive = ordInfo.Result.IsTaxInclusive,
                        IsCalculateTax = CalculateTax,
                        OrderTypeId = ordInfo.Result.OrderTypeId,
                        BranchId = ordInfo.Result.BranchId,
                        BillingAddressId = ordInfo.Result.BillingAddressId,
                        InventoryApplyType = (int)inventoryApplyType.Result,
                        OrderItems = OrderItemsReq
                    };

                    var Totals = await GetTotalsAsync(request, OrderReq);

                    // Row total and discount are taken only for items without a SourceName, while
                    // TaxTotal is always taken. A nonzero scrap discount of 40 gives RowTotal −40
                    // in place of the gross amount.
                    if (String.IsNullOrEmpty(orditm.SourceName))
                    {
                        if (Totals.Result.TotalScrapDiscountAmount != decimal.Zero)
                        {
                            orditm.RowTotal = RoundHelper.AwayFromZero(request, -Totals.Result.TotalScrapDiscountAmount);
                        }
                        else
                        {
                            orditm.RowTotal = RoundHelper.AwayFromZero(request, Totals.Result.GrossAmount);
                        }
                        orditm.RowDiscount = RoundHelper.AwayFromZero(request, Totals.Result.TotalDiscount);
                    }

                    orditm.TaxTotal = Totals.Result.TotalTax;
                }

                orditm.UnitPrice = RoundHelper.AwayFromZero(request, orditm.UnitPrice);
                orditm.UnitPriceWithOutTax = RoundHelper.AwayFromZero(request, orditm.UnitPriceWithOutTax);

                // Here validating order item qty is properly updated even if there are RefOrdItems
                if (orditm.OrderItemId != 0)
                {
                    entity = await _repository.GetAsync<OrderItemEntity>(srequest, orditm.OrderItemId);
                }

                // A new row gets the next index after the order's current row count, so with 3
                // rows it gets index 4. It is marked Intiated when any of quantity, packs or
                // pieces is nonzero.
                if (orditm.OrderItemId == 0 || entity == null)
                {
                    int OrderItemsCount = await GetOrderItemsCountAsync(srequest, OrderId);
                    entity = new OrderItemEntity();
                    if ((orditm.Quantity != decimal.Zero || orditm.Packs != decimal.Zero) || orditm.Pieces != decimal.Zero)
                    {
                        orditm.OrderItemStatusId = (int)OrderItemStatus.Intiated;
                    }
                    entity.OrderId = orditm.OrderId;
                    entity.ItemId = orditm.ItemId;
                    entity.OrderItemStatusId = orditm.OrderItemStatusId;
                    entity.RefNo = orditm.RefNo;
                    entity.__IsNewEntity = true;
                    entity.OrderItemIndex = OrderItemsCount + 1;
                }
                else
                {
                    // An existing row can't drop below its delivered or invoiced quantity. With
                    // DcQty 5, InvoicedQty 3 and a new quantity of 4, the message reports 5. With
                    // a new quantity of 2, it reports 3.
                    entity = await _repository.GetAsync<OrderItemEntity>(srequest, orditm.OrderItemId);
                    if (orditm.Quantity < entity.DcQty || orditm.Quantity < entity.InvoicedQty)
                    {
                        decimal orderQuantity = entity.DcQty;
                        if (orditm.Quantity < entity.InvoicedQty)
                            orderQuantity = entity.InvoicedQty;
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();        // if local started, do rollback
                        return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", "Quantity can't be less than " + orderQuantity + " (DC Qty) for item with SKU '" + orditm.SKU + "'");
                    }
                }
                SelectResponse<OrderItem> orderItems;
                // A matching row is sought for merging. Normal stock journal rows match on price
                // and discount. Other journal types match on journal type and quantity.
                if (orditm.StockJournalType == (int)StockJournalType.Normal)
                {
                    orderItems = await _GetOrderItemAsync(srequest, orditm.OrderId, orditm.ItemId, orditm.ExchangeDC, orditm.UnitPrice, orditm.DiscountValue, orditm.DiscountPercent);
                }
                else
                {
                    orderItems = await _GetOrderItemAsync(srequest, orditm.OrderId, orditm.ItemId, orditm.ExchangeDC, orditm.StockJournalType, orditm.Quantity);
                }

                // For items that already have an OrderItemId, Condition is always true, so the row
                // is overwritten. For new items it is true only when the item was absent from the
                // pre-loop snapshot and either no matching row was found or the item is FOC.
                var existingFocItem = OrderItemsInfo.Result.Where(m => m.ItemId == orditm.ItemId).FirstOrDefault();
                var Condition = (existingFocItem == null && (!(orderItems.Result != null && orditm.OrderItemId == 0) || orditm.IsFoc));

                if (orditm.OrderItemId != 0)
                    Condition = (!(orderItems.Result != null && orditm.OrderItemId == 0) || orditm.IsFoc);

                // A zero ConversionQuantity defaults to Quantity, so it is set before any branch
                // copies it.
                orditm.ConversionQuantity = orditm.ConversionQuantity == decimal.Zero ? orditm.Quantity : orditm.ConversionQuantity;
                // update : when saving ebill data, if FOC amount is coming along with free qty, we will not merge those two items
                if (Condition)
                {
                    entity.Quantity = orditm.Quantity;
                    entity.ConversionQuantity = orditm.ConversionQuantity;
                    entity.TaxGroupId = orditm.TaxGroupId;
                    entity.RowTotal = !orditm.IsBoMItem ? orditm.RowTotal : 0;
                    entity.ExciseAmount = orditm.ExciseAmount;
                    entity.IsEstConfirmed = orditm.IsEstConfirmed;
                    entity.TaxTotal = !orditm.IsBoMItem ? orditm.TaxTotal : 0;
                    entity.DeliveryDays = orditm.DeliveryDays;
                    entity.UnitPrice = !orditm.IsBoMItem ? orditm.UnitPrice : 0;
                    entity.ExpectedPrice = orditm.ExpectedPrice;
                    entity.PriceListId = orditm.PriceListId;
                    entity.ExchangeDC = orditm.ExchangeDC;
                    entity.HideOnInvoice = orditm.HideOnInvoice;
                    entity.ParentId = orditm.ParentId;
                    entity.DiscountGroupId = orditm.DiscountGroupId;
                    entity.RowDiscount = !orditm.IsBoMItem ? orditm.RowDiscount : 0;
                    entity.remoteid = orditm.RemoteId;
                    entity.Packs = orditm.Packs;
                    entity.Pieces = orditm.Pieces;
                    entity.IsAfterTax = orditm.IsAfterTax;
                    entity.OptOutAmount = orditm.OptOutAmount;
                    entity.Description = orditm.Description;
                    entity.DiscountPercent = !orditm.IsBoMItem ? orditm.DiscountPercent : 0;
                    entity.DiscountValue = !orditm.IsBoMItem ? orditm.DiscountValue : 0;
                    entity.RowOptOut = orditm.RowOptOut;
                    entity.IsFoc = orditm.IsFoc;
                }
                else if (orderItems.Result.OrderItemId != 0 && orditm.IsFoc)
                {
                    entity = await _repository.GetAsync<OrderItemEntity>(srequest, orderItems.Result.OrderItemId);
                    entity.IsFoc = orditm.IsFoc;
                    entity.Quantity = orditm.Quantity;
                    entity.ConversionQuantity = orditm.ConversionQuantity;
                    entity.RowTotal = orditm.RowTotal;
                    entity.TaxTotal = orditm.TaxTotal;
                    entity.RowDiscount = orditm.RowDiscount;
                    entity.Packs = orditm.Packs;
                    entity.Pieces = orditm.Pieces;
                    entity.Description = orditm.Description;
                    entity.DiscountPercent = orditm.DiscountPercent;
                    entity.DiscountValue = orditm.DiscountValue;
                    entity.RowOptOut = orditm.RowOptOut;
                    entity.UnitPrice = orditm.UnitPrice;
                }
                else
                {
                    // The item is merged into the matched row. Quantities and totals are added, so
                    // qty 2 and RowTotal 200 plus qty 3 and RowTotal 300 give 5 and 500. Price,
                    // discount and description are replaced. Any new entity built above is dropped
                    // here.
                    long OrderItemId = orderItems.Result.OrderItemId;
                    entity = await _repository.GetAsync<OrderItemEntity>(srequest, OrderItemId);
                    entity.IsFoc = orditm.IsFoc;
                    entity.Quantity += orditm.Quantity;
                    entity.ConversionQuantity += orditm.ConversionQuantity;
                    entity.RowTotal += orditm.RowTotal;
                    entity.TaxTotal += orditm.TaxTotal;
                    entity.RowDiscount += orditm.RowDiscount;
                    entity.Packs += orditm.Packs;
                    entity.Pieces += orditm.Pieces;
                    entity.Description = orditm.Description;
                    entity.DiscountPercent = orditm.DiscountPercent;
                    entity.DiscountValue = orditm.DiscountValue;
                    entity.RowOptOut = orditm.RowOptOut;
                    entity.UnitPrice = orditm.UnitPrice;
                }
                // These fields are set on whichever entity the branches above selected.
                entity.IsFlexibleQty = orditm.IsFlexibleQty;
                entity.StockJournalMrpId = orditm.MrpId;
                entity.StockJournalType = orditm.StockJournalType;
                entity.ConfirmedQty = orditm.ConfirmedQty;
                entity.PriceTypeId = orditm.PriceTypeId;
                entity.ActualQty = orditm.Quantity;
                string RefOrderItemIds = orditm.RefOrderItemIds;
                // Each referenced id is matched against the ParentItemId of rows already saved in
                // this call, and a match replaces the whole value with that row's id. With "12,15"
                // and a saved row whose ParentItemId is 15 and id is 88, the result is "88", and
                // later matches overwrite earlier ones. long.Parse throws on non-numeric entries.
                if (!string.IsNullOrEmpty(orditm.RefOrderItemIds))
                {
                    var RefOrdItms = orditm.RefOrderItemIds.Split(",").Where(m => !String.IsNullOrWhiteSpace(m)).ToArray();
                    var RefOrdItm_Ids = RefOrdItms.Select(long.Parse).ToArray();

                    foreach (var RefOrdItm in RefOrdItms)
                    {
                        var RefItm = actionres.Find(s => s.ParentItemId == Convert.ToInt64(RefOrdItm));
                        if (RefItm != null)
                            RefOrderItemIds = RefItm.OrderItemId.ToString();
                    }
                }
                else
                {
                    RefOrderItemIds = orditm.RefOrderItemIds;
                }
                entity.CategoryName = orditm.CategoryName;
                entity.RefOrderItemId = orditm.RefOrderItemId;
                entity.RefOrderItemIds = RefOrderItemIds;
                entity.RefItemIds = orditm.RefItemIds;
                entity.AlternateUnitId = orditm.AlternateUnitId;
                entity.DefaultSize = orditm.DefaultSize;
                entity.InstalledAppId = ordInfo.Result.InstalledAppId;
                entity.IsItemLock = orditm.IsItemLock;

                // Item master data for the negative-value check. ItemId was resolved from the SKU
                // earlier for non-BOM items, so the ItemId branch covers those.
                Item itemInfo = new Item();
                if (orditm.ItemId != 0)
                {
                    itemInfo = ItemsInfo_ItemIds.Result.Find(m => (m.ItemId == orditm.ItemId));
                }
                else
                {
                    itemInfo = ItemsInfo_SKUs.Result.Find(m => (m.SKU == orditm.SKU));
                }

                // Exchange DC rows are exempt. Otherwise a negative net value, such as RowTotal
                // 100 less RowDiscount 120, is rejected when the order has no SourceName or the
                // item's inventory type is not Barred.
                if (!entity.ExchangeDC && ((entity.RowTotal - entity.RowDiscount) < decimal.Zero) && (String.IsNullOrEmpty(ordInfo.Result.SourceName) || itemInfo.InventoryTypeId != (long)TrackInventory.Barred))
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();        // if local started, do rollback
                    return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", "Order Item with SKU '" + orditm.SKU + "' Value Cannot be Negative.");
                }

                var OrdItemId = 0L;
                // The non-short-circuit | evaluates both sides. Rows that already have an id, and
                // every row in an add-items call, go through SaveAsync. Other rows go through
                // InsertorUpdateOrderItemAsync, which returns the id. A zero id fails the whole
                // call.
                if (entity.__Id != 0 | IsFromAddOrderItems)
                {
                    OrdItemId = entity.__Id;
                    var OrderItemEntity = await _repository.SaveAsync<OrderItemEntity>(request, entity);
                    if (IsFromAddOrderItems)
                    {
                        OrdItemId = OrderItemEntity.Result.__Id;
                    }
                }
                else
                {
                    OrdItemId = await InsertorUpdateOrderItemAsync(request, entity);
                }
                if (OrdItemId != 0)
                {
                    // Get newly created OrderItem
                    var orderItmInfo = await GetOrderItemAsync(srequest, OrdItemId);
                    actionres.Add(orderItmInfo.Result);
                }
                else
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();        // if local started, do rollback
                    return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", "Order item with SKU '" + orditm.SKU + "' not saved.");
                }
                // For points orders and when ApplyBOM is false, no BOM children are written. Each
                // child's quantity is its BOM quantity times the parent quantity, so 2 per unit
                // with 3 parents gives 6. Children are linked through ParentId and written at zero
                // price and totals.
                if (!ordInfo.Result.IsPointsOrder && ApplyBOM)
                {
                    var BOMItems = BOMItemsInfo.Result.FindAll(c => c.ParentItemId == orditm.ItemId);
                    long BOM_OrderItemId = 0;
                    bool IsNewEntity = true;
                    if (BOMItems.Count > 0)
                    {
                        var BOM_entity = new OrderItemEntity();
                        for (int i = 0; i < BOMItems.Count; i++)
                        {
                            var BOMItem = BOMItems[i];
                            // An existing child row under this parent is updated in place.
                            // Otherwise the child gets the next row index.
                            var BOM_OrderItem = await GetOrderItemByParentIdAndItemIdAsync(srequest, OrdItemId, BOMItem.ChildItemId);
                            if (BOM_OrderItem.Result != null)
                            {
                                BOM_OrderItemId = BOM_OrderItem.Result.OrderItemId;
                                IsNewEntity = false;
                            }
                            else
                            {
                                int OrderItemsCount = await GetOrderItemsCountAsync(srequest, OrderId);
                                BOM_entity.OrderItemIndex = OrderItemsCount + 1;
                            }
                            var BOMQty = BOMItem.Quantity * orditm.Quantity;
                            BOM_entity.ParentId = OrdItemId;
                            BOM_entity.ItemId = BOMItem.ChildItemId;
                            BOM_entity.Quantity = BOMQty;
                            BOM_entity.ConversionQuantity = 0;
                            BOM_entity.UnitPrice = 0;
                            BOM_entity.DiscountPercent = 0;
                            BOM_entity.DiscountValue = 0;
                            BOM_entity.TaxTotal = 0;
                            BOM_entity.TaxGroupId = orditm.TaxGroupId;
                            BOM_entity.IsFlexibleQty = BOMItem.IsFlexibleQty;
                            BOM_entity.RowTotal = 0;
                            BOM_entity.RowDiscount = 0;
                            BOM_entity.OrderId = entity.OrderId;
                            BOM_entity.IsEstConfirmed = false;
                            BOM_entity.__Id = BOM_OrderItemId;
                            BOM_entity.__IsNewEntity = IsNewEntity;
                            var Bom_OrderItem_res = await InsertorUpdateOrderItemAsync(request, BOM_entity);
                        }
                    }
                }
                oitm++;
            }
            // Rows are re-read after all saves so the free-of-charge refresh sees them.
            var ordItmInfo = await _GetOrderItemsAsync(srequest, OrderId);
            var oldOrderInfo = ordInfo.Result;

            // The & evaluates both sides. The refresh runs only when at least one requested item
            // is non-FOC, is not an SJ stock journal entry, and has an AlternateUnitId other than
            // 5840.
            if (!ordInfo.Result.IsPointsOrder & ApplyOffer)
            {
                List<Requests.OrderItem> nonFocItems = obj.FindAll(c => !c.IsFoc && c.StockJournalType != (int)StockJournalType.SJ && c.AlternateUnitId != 5840);
                if (nonFocItems.Count != 0)
                {
                    await _RefreshFocItemsAsync(request, ordInfo.Result, ordItmInfo.Result);
                }
            }
            // Rows are read again because the refresh may have changed them before totals are
            // recomputed. A failed recomputation rolls back and returns its message.
            ordItmInfo = await _GetOrderItemsAsync(srequest, OrderId);
            ActionResponse<Order> refreshResult = await RefreshTotalsAsync(request, ordInfo.Result, ordItmInfo.Result);

            if (refreshResult.Status == ResponseStatus.Failure)
            {
                if (requestTrans.StartedLocal)
                    await request.RollbackTransactionAsync();        // if local started, do rollback
                return ActionResponse<List<OrderItem>>.CreateErrorResponse("1", refreshResult.Message);
            }

            // Reset Order Status (NEW empty AUTO po) because, on adding items order total amount has updated
            var newOrderInfo = await GetOrderAsync(srequest, OrderId);
            if (newOrderInfo.Result != null)
            {
                // The comparison is against the order snapshot taken before any item was saved.
                // The status update runs only for direct saves on non-points orders whose
                // reference status is not Delivered or which have a source reference.
                if (newOrderInfo.Result.TotalAmount != oldOrderInfo.TotalAmount)
                {
                    if (IsDirectSave && (ordInfo.Result.RefStatusId != (int)OrderStatus.Delivered || ordInfo.Result.RefSourceId > 0) && !ordInfo.Result.IsPointsOrder)
                    {
                        await _UpdateOrderStatusOnAddedItemAsync(request, ordInfo.Result, ordItmInfo.Result);
                    }
                }
            }
            if (!ordInfo.Result.IsPointsOrder)
            {

                // Cart cleanup is skipped when no doc type is registered for the cart table.
                // Otherwise each cart item for the order's organization and LOB is deleted one at
                // a time.
                var _doctypeManager = DependencyConfig.Resolve<IDocTypeManager>();

                var DocTypeInfo = await _doctypeManager.GetDocTypeByTableAsync(srequest, "galmeliotransact_cartitems");

                if (DocTypeInfo.Result != null)
                {
                    // delete existing cartitems, when order item saved, if exist by getting organization DocTypeInfoId and orderLobId
                    var CartItemInfo = await GetCartItemsAsync(srequest, ordInfo.Result.OrganizationId, ordInfo.Result.LobId);

                    if (CartItemInfo.Result != null)
                    {
                        for (int i = 0; i < CartItemInfo.Result.Count; i++)
                        {
                            await _repository.DeleteAsync<CartItemEntity>(request, CartItemInfo.Result[i].CartItemId);
                        }
                    }
                }
            }

            // When the transaction came from the caller, committing is left to the caller.
            if (requestTrans.StartedLocal)
                await request.CommitTransactionAsync();

            return ActionResponse<List<OrderItem>>.CreateSuccessResponse("Order Item Saved Successfully", actionres);
        }

        #endregion
    }
}
