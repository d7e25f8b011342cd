/*
 * Recomputes an order's stored totals (total, tax, discount and scrap discount) and writes them to
 * the order's row inside a request transaction. In refresh mode it copies each item into a
 * request-shaped item, deriving packs and pieces from quantity when both are zero, and gets
 * tax-aware totals from GetTotalsAsync. It skips that step when the order is a points order or the
 * order settings turn tax off. Otherwise it sums the amounts already stored on the items. For
 * points orders, the change in total is then sent to the scheme manager as loyalty points and
 * logged as a wallet transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using System.Data.Common;

using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Helpers;

using Unibase.Helpers.NumberHelper;

using Galmelio.Paybacks.Infos;
using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.PriceLists.Managers;

using Order = Galmelio.Transact.Orders.Infos.Order;
using OrderItem = Galmelio.Transact.Orders.Infos.OrderItem;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager 
    {
        /// <summary>
        /// Returns a success response whose Order carries only the OrderId. When IsRefresh is true
        /// but tax is not calculated, no totals are collected, so nothing is saved and no points
        /// are touched.
        /// </summary>
        public async Task<ActionResponse<Order>> RefreshTotalsAsync(ActionRequest request, Order orderInfo, List<OrderItem> orderItemsInfo, bool IsRefresh = true)
        {
            // Commit and rollback below run only when StartedLocal is true. A caller that already
            // opened a transaction keeps control of it.
            using (RequestTransaction startedLocal = await request.BeginTransactionAsync())
            {
                var selectRequest = SelectRequest.FromRequest(request);

                long OrderId = orderInfo.OrderId;
                decimal totalAmount = 0;
                decimal taxTotal = 0;
                decimal discountTotal = 0;
                decimal scrapDiscountAmount = 0;

                Dictionary<string, object> entityPropValues = new Dictionary<string, object>();


                if (IsRefresh)
                {
                    #region Calculate tax if org has CalculateTax
                    // Defaults to calculating tax, so an order whose settings result is null still
                    // gets tax-aware totals. Points orders are always excluded, whatever the
                    // settings say.
                    bool isCalculateTax = true;

                    var orderSettings = await GetOrderSettingsAsync(selectRequest, OrderId);

                    if(orderInfo.IsPointsOrder){
                        isCalculateTax = false;
                    }
                    else if(orderSettings.Result != null)
                    {
                        isCalculateTax = orderSettings.Result.CalculateTax;
                    }

                    if (isCalculateTax)
                    {
                        // Neither flag is changed later in this method, so the totals request
                        // always sends false for both.
                        bool isCompositePrice = false, isPiecePrice = false;

                        var orderItemList = new List<Galmelio.Transact.Orders.Requests.OrderItem>();

                        for (int i = 0; i < orderItemsInfo.Count; i++)
                        {
                            var orderitem = orderItemsInfo[i];
                            var packs = orderitem.Packs;
                            var pieces = orderitem.Pieces;

                            // Only runs when the item has no pack split. For example, Quantity 25,
                            // PackCount 2 and PackSize 5 give 25 / 10 = 2.5 before rounding.
                            // Pieces is the quantity left after the rounded packs, divided by
                            // PackSize and rounded to 0 decimals: if packs rounds to 2, pieces is
                            // (25 - 20) / 5 = 1.
                            if(packs == 0 && pieces == 0)
                            { 
                                packs = RoundHelper.AwayFromZero(selectRequest, orderitem.Quantity / (orderitem.PackCount * orderitem.PackSize));

                                pieces = ((orderitem.Quantity - (packs * orderitem.PackCount * orderitem.PackSize)) / orderitem.PackSize).AwayFromZero(0);
                            }

                            Galmelio.Transact.Orders.Requests.OrderItem itemInfo = new Galmelio.Transact.Orders.Requests.OrderItem()
                            {
                                PackCount = orderitem.PackCount,
                                PackSize = orderitem.PackSize,
                                Packs = packs,
                                Pieces = pieces,
                                UnitPrice = orderitem.UnitPrice,
                                UnitPriceWithOutTax = orderitem.UnitPrice,
                                DiscountValue = orderitem.DiscountValue,
                                DiscountPercent = orderitem.DiscountPercent,
                                ExchangeDC = orderitem.ExchangeDC,
                                Quantity = orderitem.Quantity,
                                ItemId = orderitem.ItemId,
                                TaxGroupId = orderitem.TaxGroupId
                            };

                            orderItemList.Add(itemInfo);
                        }
                        // The numeric OrderTypeId is turned into the OrderType enum through its
                        // string form. The apply type is then looked up by line of business, order
                        // type and branch, and passed on as an int.
                        var inventoryApplyType = await GetInventoryApplyTypeAsync(selectRequest, orderInfo.LobId, Enum.Parse<OrderType>(orderInfo.OrderTypeId.ToString()), orderInfo.BranchId);

                        var NewOrderReq = new Galmelio.Transact.Orders.Requests.Order()
                        {
                            IsCompositePrice = isCompositePrice,
                            IsPiecePrice = isPiecePrice,
                            IsTaxInclusive = orderInfo.IsTaxInclusive,
                            IsCalculateTax = isCalculateTax,
                            OrderTypeId = orderInfo.OrderTypeId,
                            BranchId = orderInfo.BranchId,
                            BillingAddressId = orderInfo.BillingAddressId,
                            InventoryApplyType = (int)inventoryApplyType.Result,
                            OrderItems = orderItemList
                        };

                        // Totals come from the rebuilt request items, not from the amounts stored
                        // on the order items.
                        var orderTotals = await GetTotalsAsync(request, NewOrderReq);

                        if (orderInfo != null)
                        {
                            // The stored total is gross minus scrap discount, e.g. gross 1000 and
                            // scrap 50 give 950. Tax and discount are stored as separate columns
                            // and are not subtracted here.
                            totalAmount = RoundHelper.AwayFromZero(selectRequest, orderTotals.Result.GrossAmount - orderTotals.Result.TotalScrapDiscountAmount);
                            entityPropValues.Add("TotalAmount", totalAmount);
                            entityPropValues.Add("TaxAmount", RoundHelper.AwayFromZero(selectRequest, orderTotals.Result.TotalTax));
                            entityPropValues.Add("DiscountAmount", RoundHelper.AwayFromZero(selectRequest, orderTotals.Result.TotalDiscount));
                            entityPropValues.Add("ScrapDiscountAmount", RoundHelper.AwayFromZero(selectRequest, orderTotals.Result.TotalScrapDiscountAmount));
                        }
                    }
                    #endregion
                }
                else
                {
                    #region ForeachTotal
                    
                    // Each line is priced at OriginalPrice when it is non-zero, otherwise at
                    // UnitPrice. For example, OriginalPrice 0, UnitPrice 12.5 and Quantity 4 add
                    // 50. Every term is rounded before it is added, and the sums are rounded again
                    // with the request's rounding below.
                    orderItemsInfo.ForEach(delegate(OrderItem orderItemDetail)
                    {
                        totalAmount += (((orderItemDetail.OriginalPrice != 0) ? orderItemDetail.OriginalPrice : orderItemDetail.UnitPrice) * orderItemDetail.Quantity).AwayFromZero();
                        taxTotal += (orderItemDetail.TaxAmount).AwayFromZero();
                        discountTotal += (orderItemDetail.DiscountAmount).AwayFromZero();
                        scrapDiscountAmount += (orderItemDetail.ScrapDiscountAmount).AwayFromZero();
                    });
                    totalAmount = RoundHelper.AwayFromZero(selectRequest, totalAmount);

                    entityPropValues.Add("TotalAmount", totalAmount);
                    entityPropValues.Add("TaxAmount", RoundHelper.AwayFromZero(selectRequest, taxTotal));
                    entityPropValues.Add("DiscountAmount", RoundHelper.AwayFromZero(selectRequest, discountTotal));
                    entityPropValues.Add("ScrapDiscountAmount", RoundHelper.AwayFromZero(selectRequest, scrapDiscountAmount));
                    #endregion
                }

                // The dictionary is empty only in refresh mode with tax off. In that case the row
                // is left unchanged.
                if (entityPropValues.Count > 0)
                {
                    // Updates the existing orders row keyed by orderid, since IsNewEntity is
                    // false, and keeps the change in the audit trail.
                    var options = new EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_orders", PkColumn = "orderid", IsExcludeFromAudit = false, Id = OrderId };
                    await _repository.SaveAsync(request, options, entityPropValues);
                }

                #region Paybacks
                // Only the id is returned, not the refreshed totals.
                var order = new Order() { OrderId = OrderId };
                if (orderInfo.IsPointsOrder && entityPropValues.Count > 0)
                { 
                    // Points are the previously stored TotalAmount minus the new total. Old 500
                    // and new 450 give 50, which is positive, so type 1 is sent. Old 500 and new
                    // 520 give -20, and a difference of 0 also falls to type 2.
                    var points = orderInfo.TotalAmount - totalAmount;
                    var point = 2;
                    if (points > 0)
                    {
                        point = 1;
                    }

                    // The scheme manager is resolved from the dependency container on each call,
                    // not injected into this class.
                    var schemeManager = Unibase.Dependency.DependencyConfig.Resolve<ISchemeManager>();

                    var response = await schemeManager.UpdateLoyaltyPointsAsync(request, orderInfo.OrganizationId, points, point);

                    // On a scheme error the local transaction is rolled back, undoing the totals
                    // update above, and the call returns error code "1" with the scheme's message.
                    if (response.Status == ResponseStatus.Error)
                    {
                        if (startedLocal.StartedLocal == true)
                            await request.RollbackTransactionAsync();

                        return ActionResponse<Order>.CreateErrorResponse("1", response.Message);
                    }

                    // A wallet entry is written only when the scheme returns a loyalty point
                    // record. It uses the same signed points and type, links the order and
                    // LoyaltyPointId, and leaves coupon, stock and item fields at zero or empty.
                    if (response.Result != null)
                    {
                        var loyaltyWalletTransaction = new LoyaltyWalletTransactions
                        {
                            ContactId = orderInfo.OrganizationId,
                            Points = points,
                            CouponId = 0,
                            CouponNo = "",
                            SerialNo = "0",
                            StockId = 0,
                            ItemId = 0,
                            ItemName = "",
                            TransactiontypeId = point,
                            LoyaltyPointId = response.Result.LoyaltyPointId,
                            OrderId = OrderId,
                        };

                        var transactionresponse = await schemeManager.SaveLoyaltyWalletTransactionsAsync(request, loyaltyWalletTransaction);
                    }
                }
                #endregion

                // Reached after the save and any loyalty updates have succeeded, so all of them
                // are committed together.
                if (startedLocal.StartedLocal == true)
                {
                    await request.CommitTransactionAsync();
                }

                return ActionResponse<Order>.CreateSuccessResponse("Order Total Refreshed Successfully", order);
            }
        }
    }
}
