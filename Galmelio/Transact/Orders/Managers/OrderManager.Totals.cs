/*
 * Computes the priced totals of an order from its lines and also updates related cart and purchase
 * plan rows. Each line gets a base quantity, an amount, a discount and tax from tax groups fetched
 * through the tax manager, and the result is an Infos.OrderItem breakdown; the running sums become
 * an OrderTotals model once the loop ends. Tax groups and their percentage lists are cached in
 * local collections for the call, so lines that share a group look it up only once by id. The
 * incoming Order is changed along the way: its prices are rounded, exchange prices are made
 * negative, tax group ids and tax totals are filled, and OnlyTotals is set. The purchase plan
 * block runs last and reads those changed lines. When it runs, its totals replace the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Linq.Expressions;


using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Dependency;


using Newtonsoft.Json;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Data.Expressions;

using Galmelio.Transact.Orders.Entities;

using System.Web;


using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Taxes.Managers;
using System.Threading.Tasks;
using Galmelio.Transact.Taxes.Requests;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Invoices.Enums;
using Unibase.Platform.Helpers;

using Order = Galmelio.Transact.Orders.Requests.Order;
namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        #region Order Based APIs
        /// <summary>
        /// The Order's flags pick the formulas below: IsTaxInclusive, IsPiecePrice,
        /// IsCompositePrice, IsCalculateTax, InventoryApplyType and OrderTypeId. Besides returning
        /// totals, the method may write cart and purchase plan rows.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethod(
            ApiName = "gettotals",
            AppName = "transact",
            Description = @"gettotals",
            UniqueName = "galmelio_transact_orders_gettotals",
            MethodName = "gettotals",
            ModuleName = "orders",
            PackageName = "galmelio")]
        public async Task<ActionResponse<OrderTotals>> GetTotalsAsync(ActionRequest arequest, Order obj)
        {
            // The tax manager is resolved on each call and supplies tax groups and their
            // percentages.
            ITaxManager _taxManager = DependencyConfig.Resolve<ITaxManager>();

            // srequest is passed to every RoundHelper call that takes it and to the tax and cart
            // reads.
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            // The running totals hold unrounded line values and are rounded once when the model is
            // built. AssessableAmount is the exception, since it sums line values that are already
            // rounded.
            decimal AssessableAmount = default(decimal);
            decimal TotalAmount = default(decimal);
            decimal TotalQty = default(decimal);
            decimal TotalPacks = default(decimal);
            decimal TotalPieces = default(decimal);
            decimal TotalAmountWithDiscount = default(decimal);
            decimal TotalDiscountAmount = default(decimal);
            decimal TotalScrapDiscountAmount = default(decimal);
            decimal TotalTaxAmount = default(decimal);
            // taxGroups holds TaxGroup objects fetched during this call so later lines can find a
            // group by id; taxGroupPercents does the same for percentage lists keyed by group id.
            List<TaxGroup> taxGroups = new List<TaxGroup>();
            List<Infos.OrderItem> orderItems = new List<Infos.OrderItem>();
            // Maps each item id to the tax group of its first priced line; later lines of the same
            // item do not overwrite it.
            Dictionary<long, long> ItemWiseTaxGroupData = new Dictionary<long, long>();
            Dictionary<long, List<TaxGroupPercent>> taxGroupPercents = new Dictionary<long, List<TaxGroupPercent>>();

            // Each order line adds one OrderItem to orderItems. A line without quantity still gets
            // one, with only its gross and row totals set from zero amounts.
            for (int i = 0; i < obj.OrderItems.Count; i++)
            {
                var orderItem = new Infos.OrderItem();
                var Item = obj.OrderItems[i];
                decimal PackCount = Item.PackCount;
                decimal PackSize = Item.PackSize;
                decimal Quantity = Item.Quantity;

                // Prices are rounded on the incoming item itself, so the purchase plan block later
                // sees the rounded prices.
                Item.UnitPrice = RoundHelper.AwayFromZero(srequest, Item.UnitPrice);
                Item.UnitPriceWithOutTax = RoundHelper.AwayFromZero(srequest, Item.UnitPriceWithOutTax);

                // A pack count or size that converts to zero becomes 1, so the divisions and
                // products below never use zero. Convert.ToInt64 rounds, so a value such as 0.4 is
                // also replaced.
                if (Convert.ToInt64(PackCount) == 0) PackCount = 1;
                if (Convert.ToInt64(PackSize) == 0) PackSize = 1;

                decimal Packs = Item.Packs;
                decimal Pieces = Item.Pieces;



                if (string.IsNullOrEmpty(Pieces.ToString())) Pieces = 0;

                // When only a quantity is given, packs and pieces are derived from it. For
                // example, Quantity 24, PackCount 2 and PackSize 6 give Packs 24 / 12 = 2 and
                // Pieces (24 - 24) / 6 = 0.
                if (Packs == 0 && Pieces == 0 && Quantity > 0)
                {
                    Packs = RoundHelper.AwayFromZero(srequest, (Quantity / (PackCount * PackSize)));
                    Pieces = RoundHelper.AwayFromZero((Quantity - (Packs * PackCount * PackSize)) / PackSize, 0);
                }

                // A positive ConversionQuantity replaces the item's Quantity. The local Quantity
                // keeps the original value, and it is that value the priced-line test below uses.
                if (Item.ConversionQuantity > 0)
                {
                    Item.Quantity = Item.ConversionQuantity;
                }

				// BaseQty is the quantity being priced. It is the item's quantity when nonzero,
				// otherwise packs alone for InventoryApplyType 2, pack count times packs for piece
				// pricing, or the full unit count. For example, PackCount 2, PackSize 6, Packs 3
				// and Pieces 4 give 2*6*3 + 4*6 = 60.
				decimal BaseQty = 0;
                if (Item.Quantity != 0)
                {
                    BaseQty = Item.Quantity;
                }
                else
                {
                    if (obj.InventoryApplyType == 2)
                    {
                        BaseQty = Packs;
                    }
                    else
                    {
                        if (obj.IsPiecePrice)
                        {
                            BaseQty = (PackCount * Packs);
                        }
                        else
                        {
                            BaseQty = (PackCount * PackSize * Packs) + (Pieces * PackSize);
                        }
                    }
                }

                BaseQty = RoundHelper.AwayFromZero(srequest, BaseQty);

                // A zero pre-tax price falls back to UnitPrice, so the amounts below are then
                // computed from UnitPrice.
                if (Item.UnitPriceWithOutTax == 0)
                {
                    Item.UnitPriceWithOutTax = Item.UnitPrice;
                }

                #region Fill Order Item Object

                // Packs and Pieces are copied from the item, not from the locally derived values;
                // Quantity already reflects any conversion quantity.
                orderItem.ItemId = Item.ItemId;
                orderItem.SKU = Item.SKU;
                orderItem.Packs = Item.Packs;
                orderItem.Pieces = Item.Pieces;
                orderItem.Quantity = Item.Quantity;
                orderItem.UnitPrice = Item.UnitPrice;
                #endregion

                // Only lines with packs, pieces or an original quantity get amounts, discount and
                // tax; the others keep zero amounts.
                if ((Packs > 0 || Pieces > 0) || Quantity > 0)
                {
                    decimal Amount;
                    // Outside the composite piece-price case, the amount is BaseQty times the
                    // pre-tax unit price, for example 60 × 2.50 = 150.
                    if (obj.IsCompositePrice == true && obj.IsPiecePrice == true)
                    {
                        Amount = (Item.UnitPriceWithOutTax * Convert.ToDecimal(BaseQty)) + Convert.ToDecimal(Item.TaxRate);
                        if (Convert.ToDecimal(BaseQty) == 0) Amount = 0;
                    }
                    else
                        Amount = Convert.ToDecimal(BaseQty) * Convert.ToDecimal(Item.UnitPriceWithOutTax);

                    decimal discAmt = 0;

                    // The discount is recomputed from the item's value and percent unless the item
                    // is locked and carries one, in which case the stored RowDiscount is used
                    // after rounding. The value is per unit, the percent applies to the whole
                    // amount, and both add: Amount 150, DiscountValue 0.5, BaseQty 60 and 10% give
                    // 30 + 15 = 45.
                    if (Item.IsItemLock == false || (Item.DiscountValue == 0 && Item.DiscountPercent == 0))
                    {
                        if (Item.DiscountValue != 0)
                        {
                            discAmt = (Item.DiscountValue * Convert.ToDecimal(BaseQty));
                        }

                        if (Item.DiscountPercent != 0)
                        {
                            decimal discPercent = Item.DiscountPercent;
                            discAmt = discAmt + Convert.ToDecimal((Amount * (discPercent) / 100));
                        }

                    }
                    else
                    {
                        discAmt = RoundHelper.AwayFromZero(srequest, Item.RowDiscount);
                    }

                    decimal amountwithDiscount = Convert.ToDecimal(Amount) - Convert.ToDecimal(discAmt);

                    // Ordinary lines feed TotalDiscountAmount and the line's RowDiscount;
                    // ExchangeDC lines skip this and are counted as scrap below.
                    if (!Item.ExchangeDC)
                    {
                        TotalDiscountAmount = TotalDiscountAmount + (Convert.ToDecimal(Amount) - Convert.ToDecimal(amountwithDiscount));
                        orderItem.RowDiscount = RoundHelper.AwayFromZero((Convert.ToDecimal(Amount) - Convert.ToDecimal(amountwithDiscount)));
                    }

                    // An exchange line accumulates its absolute amount less discount as scrap
                    // discount. Its UnitPrice on the incoming item is made negative, so its total
                    // amount below comes out negative: BaseQty 2 at 50 gives -100.
                    if (Item.ExchangeDC)
                    {
                        amountwithDiscount = Math.Abs(Convert.ToDecimal(Amount)) - Convert.ToDecimal(discAmt);
                        TotalScrapDiscountAmount = TotalScrapDiscountAmount + Math.Abs(Convert.ToDecimal(amountwithDiscount));
                        orderItem.ScrapDiscountAmount = RoundHelper.AwayFromZero(Math.Abs(Convert.ToDecimal(amountwithDiscount)));

                        if (Item.UnitPrice > 0)
                        {
                            Item.UnitPrice = -Item.UnitPrice;
                        }

                    }


                    if (Convert.ToDecimal(Pieces) > 0 && Convert.ToDecimal(Item.Packs) > 0)
                    {
                        Packs = Convert.ToDecimal((PackCount * PackSize) / Convert.ToDecimal(Item.Packs) + Convert.ToDecimal(Pieces));
                    }

                    // ttl_amnt is the line amount before discount; TotalAmount sums these and is
                    // reduced by discounts only after the loop.
                    decimal ttl_amnt = Convert.ToDecimal(BaseQty) * Convert.ToDecimal(Item.UnitPriceWithOutTax);

                    if (Item.ExchangeDC)
                    {
                        ttl_amnt = Convert.ToDecimal(BaseQty) * Convert.ToDecimal(Item.UnitPrice);
                    }

                    TotalAmount += Convert.ToDecimal(ttl_amnt);
                    orderItem.TotalAmount = RoundHelper.AwayFromZero(Convert.ToDecimal(ttl_amnt));

                    // TotalAmountWithDiscount sums the discounted amount of every priced line,
                    // exchange lines included.
                    TotalAmountWithDiscount = TotalAmountWithDiscount + Convert.ToDecimal(amountwithDiscount);
                    TotalQty = TotalQty + Convert.ToDecimal(BaseQty);
                    TotalPacks = TotalPacks + Convert.ToDecimal(Packs);
                    TotalPieces = TotalPieces + Convert.ToDecimal(Pieces);

                    // Order type 2 looks up tax as an issue return, and every other type as an
                    // issue.
                    var invoiceApplyType = InvoiceApplyType.Issue;
                    if (obj.OrderTypeId == 2) invoiceApplyType = InvoiceApplyType.IssueReturn;

                    TaxGroup taxInfo = null;
                    // With no group on the item and tax calculation on, the group is resolved from
                    // item, branch, billing address and CFormNoRequired, then appended to
                    // taxGroups. Otherwise the item's group id is looked up in taxGroups first and
                    // fetched by id only when absent.
                    if (Item.TaxGroupId == 0 && obj.IsCalculateTax == true)
                    {
                        var taxResult = await _taxManager.GetTaxGroupAsync(srequest, invoiceApplyType, Item.ItemId, obj.BranchId, obj.BillingAddressId, obj.CFormNoRequired);
                        if (taxResult.Result != null)
                        {
                            taxInfo = taxResult.Result;
                            taxGroups.Add(taxInfo);
                        }
                    }
                    else
                    {
                        var txInfo = taxGroups.Where(t => t.TaxGroupId == Item.TaxGroupId).FirstOrDefault();
                        if (txInfo == null)
                        {
                            var taxResult = await _taxManager.GetTaxGroupAsync(srequest, Item.TaxGroupId);
                            if (taxResult.Result != null)
                            {
                                taxInfo = taxResult.Result;
                                taxGroups.Add(taxInfo);
                            }
                        }
                        else
                        {
                            taxInfo = txInfo;
                        }
                    }

                    if (taxInfo != null && !ItemWiseTaxGroupData.ContainsKey(Item.ItemId))
                    {
                        ItemWiseTaxGroupData.Add(Item.ItemId, taxInfo.TaxGroupId);
                    }

                    decimal taxAmount = default(decimal);
                    string strTaxPercents = "";

                    // AbleAmount is the amount less the line discount, before any exchange
                    // adjustment.
                    var AbleAmount = Amount - discAmt;

                    // The array starts as 20 null entries, so the inclusive loop below skips every
                    // entry when no tax group was found.
                    string[] taxpercentarray = new string[20];

                    if (taxInfo != null)
                    {
                        // The resolved group id is written back to the incoming item, where the
                        // purchase plan block reads it.
                        Item.TaxGroupId = taxInfo.TaxGroupId;

                        List<TaxGroupPercent> taxPercentList = null;
                        if (taxGroupPercents.ContainsKey(Item.TaxGroupId))
                        {
                            taxPercentList = taxGroupPercents[Item.TaxGroupId];
                        }
                        else
                        {
                            var taxPercentListResult = await _taxManager.GetTaxPercentagesAsync(srequest, taxInfo.TaxGroupId, obj.BranchId);
                            if (taxPercentListResult.Result != null)
                            {
                                taxPercentList = taxPercentListResult.Result;
                                taxGroupPercents.Add(Item.TaxGroupId, taxPercentList);
                            }
                        }


                        // Each percentage of AbleAmount is added to the tax, and a
                        // "LedgerId:Percentage," pair is recorded for it. For example, 135 at 9%
                        // and 9% gives 12.15 + 12.15 = 24.30.
                        if (AbleAmount != 0)
                        {
                            for (int tPercent = 0; tPercent < taxPercentList.Count; tPercent++)
                            {
                                var tPercentInfo = taxPercentList[tPercent];
                                decimal tax = ((AbleAmount * (tPercentInfo.Percentage)) / 100);
                                taxAmount += tax;

                                strTaxPercents = strTaxPercents + Convert.ToString(tPercentInfo.LedgerId) + ':'
                                                                + Convert.ToString(tPercentInfo.Percentage) + ',';
                            }
                        }

                        // Item.TaxTotal keeps this figure even for tax-inclusive orders, because
                        // the inclusive block below changes only the local taxAmount.
                        Item.TaxTotal = taxAmount;

                        var taxPercents = strTaxPercents;

                        // The trailing comma leaves an empty last entry, which the inclusive loop
                        // skips.
                        if (taxPercentList != null)
                            taxpercentarray = taxPercents.ToString().Split(",");

                        taxPercentList = null;
                    }

                    // For tax-inclusive orders the discounted amount is treated as containing the
                    // summed rates, and the assessable part is backed out. For example, 118 with
                    // rates 9 and 9 gives 118 × 100 / 118 = 100, with tax 18 as the rounded
                    // difference.
                    if (obj.IsTaxInclusive)
                    {
                        taxAmount = 0;
                        var taxRate = default(decimal);

                        for (int j = 0; j < taxpercentarray.Length; j++)
                        {

                            var taxPercent = taxpercentarray[j];


                            if (string.IsNullOrEmpty(taxPercent))
                            {
                                continue;
                            }
                            // Each entry has the form "LedgerId:Percentage", so index 1 is the
                            // rate.
                            string[] tax = taxPercent.Split(":");
                            taxRate = taxRate + Convert.ToDecimal(tax[1]);


                        }
                        decimal assessableAmount = Convert.ToDecimal(Convert.ToDecimal(amountwithDiscount) * 100 / (100 + Convert.ToDecimal(taxRate)));

                        // The order's assessable sum adds the rounded line values, so it matches
                        // the sum of the line figures.
                        AssessableAmount = AssessableAmount + RoundHelper.AwayFromZero(srequest, assessableAmount);

                        #region Modified the method for product's taxes calculation("using 129001 RoundHelper")

                        orderItem.AssessableAmount = RoundHelper.AwayFromZero(srequest, assessableAmount);
                        taxAmount = taxAmount + RoundHelper.AwayFromZero(srequest, Convert.ToDecimal(amountwithDiscount) - Convert.ToDecimal(assessableAmount));

                        #endregion
                    }

                    // Exchange lines add no tax to the totals, and their TaxTotal on orderItem
                    // keeps its default.
                    if (!Item.ExchangeDC)
                    {
                        TotalTaxAmount = TotalTaxAmount + taxAmount;
                        orderItem.TaxTotal = RoundHelper.AwayFromZero(taxAmount);
                    }
                    taxInfo = null;
                }

                // Inclusive gross is assessable plus discount plus scrap; exclusive gross is the
                // line total plus scrap. On an exchange line whose pre-tax price equals its
                // original price, a total of -100 and scrap of 100 give gross 0.
                if (obj.IsTaxInclusive)
                {
                    orderItem.GrossAmount = RoundHelper.AwayFromZero(orderItem.AssessableAmount + orderItem.RowDiscount + orderItem.ScrapDiscountAmount);
                }
                else
                {
                    orderItem.GrossAmount = RoundHelper.AwayFromZero(orderItem.TotalAmount + orderItem.ScrapDiscountAmount);
                }

                // Exchange lines show the negated scrap amount as their row total; all other lines
                // show the gross amount.
                if (orderItem.ScrapDiscountAmount != 0)
                {
                    orderItem.RowTotal = RoundHelper.AwayFromZero(srequest, -(orderItem.ScrapDiscountAmount));
                }
                else
                {
                    orderItem.RowTotal = RoundHelper.AwayFromZero(srequest, orderItem.GrossAmount);
                }

                orderItems.Add(orderItem);
            }

            // The order-level base is the summed assessable amount for inclusive orders and the
            // summed line amounts otherwise, with the total discount subtracted in both cases.
            decimal asblAmount;
            if (obj.IsTaxInclusive)
            {
                asblAmount = AssessableAmount - TotalDiscountAmount;
            }
            else
            {
                asblAmount = TotalAmount - TotalDiscountAmount;
            }

            // Exclusive net is amount − discount + tax. The inclusive start value, amount −
            // discount, is replaced further down.
            decimal NetTotal = TotalAmount - TotalDiscountAmount + TotalTaxAmount;
            if (obj.IsTaxInclusive)
            {
                NetTotal = TotalAmount - TotalDiscountAmount;
            }

            decimal GrossAmount;
            if (obj.IsTaxInclusive)
            {
                GrossAmount = AssessableAmount + TotalDiscountAmount + TotalScrapDiscountAmount;
            }
            else
            {
                GrossAmount = TotalAmount + TotalScrapDiscountAmount;
            }

            // With scrap present, the assessable total adds the scrap back. Otherwise inclusive
            // orders add the discount back, giving AssessableAmount again, and exclusive orders
            // keep amount less discount.
            decimal AssessableTotal;

            if (TotalScrapDiscountAmount != 0)
            {
                AssessableTotal = asblAmount + TotalScrapDiscountAmount;
            }
            else if (obj.IsTaxInclusive)
            {
                AssessableTotal = asblAmount + TotalDiscountAmount;
            }
            else
            {
                AssessableTotal = asblAmount;
            }


            // TotalAmount becomes the discounted total only here, after GrossAmount and NetTotal
            // have used the undiscounted sum.
            if (TotalScrapDiscountAmount != 0)
            {
                TotalAmount = TotalAmount - TotalDiscountAmount + TotalScrapDiscountAmount;
            }
            else
            {
                TotalAmount = TotalAmount - TotalDiscountAmount;
            }

            //Difference Amount added to the net total for tax inclusive calculation("using 129001 RoundHelper")
            if (obj.IsTaxInclusive)
            {
                // The inclusive net is rebuilt from the rounded line assessable amounts plus tax
                // plus scrap, so rounding differences between lines and totals land in NetTotal.
                var _netTotal = AssessableAmount + TotalTaxAmount + TotalScrapDiscountAmount;

                if (NetTotal != _netTotal)
                {
                    NetTotal = _netTotal;
                }
            }

            #region Model Creation 

            // Every figure is rounded per the request here; ItemWiseTaxGroups and OrderItems are
            // passed as built.
            var model = new OrderTotals()
            {
                TotalAmount = RoundHelper.AwayFromZero(srequest, TotalAmount),
                TotalQuantity = RoundHelper.AwayFromZero(srequest, TotalQty),
                TotalAmountWithDiscount = RoundHelper.AwayFromZero(srequest, TotalAmountWithDiscount),
                TotalPacks = RoundHelper.AwayFromZero(srequest, TotalPacks),
                TotalPieces = RoundHelper.AwayFromZero(srequest, TotalPieces),
                GrossAmount = RoundHelper.AwayFromZero(srequest, GrossAmount),
                TotalDiscount = RoundHelper.AwayFromZero(srequest, TotalDiscountAmount),
                TotalScrapDiscountAmount = RoundHelper.AwayFromZero(srequest, TotalScrapDiscountAmount),
                AssessableAmount = RoundHelper.AwayFromZero(srequest, AssessableTotal),
                TotalTax = RoundHelper.AwayFromZero(srequest, TotalTaxAmount),
                NetTotal = RoundHelper.AwayFromZero(srequest, NetTotal),
                ItemWiseTaxGroups = ItemWiseTaxGroupData,
                OrderItems = orderItems
            };

            #endregion
            #region modifiy cart item & wishlist item
            // A new entity is used for a new cart row, and it is replaced by the stored row when
            // one exists for the contact, item and LobId.
            CartItemEntity entity = new CartItemEntity();

            // With a ModifiedItem, a nonzero ItemId and no RefItemIds, the cart row is saved or
            // deleted. Without a ModifiedItem, a cart order deletes the stored cart row for
            // obj.ItemId.
            if (obj.ModifiedItem != null)
            {

                if (obj.ItemId != 0)
                {
                    if (string.IsNullOrEmpty(obj.ModifiedItem.RefItemIds))
                    {
                        long CartItemId = 0;
                        bool IsNewEntity = true;

                        var ModifiedItem = obj.ModifiedItem;

                        var CartItemInfo = await GetCartItemAsync(srequest, obj.ContactId, ModifiedItem.ItemId, obj.LobId);

                        if (CartItemInfo.Result != null)
                        {
                            CartItemId = CartItemInfo.Result.CartItemId;
                            IsNewEntity = false;
                            entity = await _repository.GetAsync<CartItemEntity>(srequest, CartItemId);

                        }

                        decimal Quantity = ModifiedItem.Quantity;
                        decimal Packs = ModifiedItem.Packs;
                        decimal Pieces = ModifiedItem.Pieces;
                        decimal DiscountValue = ModifiedItem.DiscountValue;
                        decimal DiscountPercent = ModifiedItem.DiscountPercent;

                        // Zero quantity on a non-wishlist item deletes the cart row; CartItemId is
                        // still 0 when none was found.
                        if (Quantity == 0 && ModifiedItem.IsWishList == false)
                        {
                            await _repository.DeleteAsync<CartItemEntity>(arequest, CartItemId);
                        }
                        else
                        {
                            entity.ItemId = ModifiedItem.ItemId;
                            entity.ContactId = obj.ContactId;
                            entity.LobId = obj.LobId;

                            entity.Quantity = Quantity;
                            entity.Packs = Packs;
                            entity.Pieces = Pieces;
                            entity.DiscountValue = DiscountValue;
                            entity.DiscountPercent = DiscountPercent;
                            entity.UnitPrice = ModifiedItem.UnitPrice;
                            entity.IsWishList = ModifiedItem.IsWishList;
                            if (ModifiedItem.ProductId != 0)
                            {
                                entity.ProductId = ModifiedItem.ProductId;
                            }
                            // These flags tell the repository whether to insert a new row or
                            // update the row with this id.
                            entity.__IsNewEntity = IsNewEntity;
                            entity.__Id = CartItemId;

                            await _repository.SaveAsync<CartItemEntity>(arequest, entity);
                        }


                    }

                }
            }
            else
            {
                if (obj.ItemId != 0)
                {

                    if (obj.IsCart)
                    {

                        var CartItemInfo = await GetCartItemAsync(srequest, obj.ContactId, obj.ItemId, obj.LobId);


                        if (CartItemInfo.Result != null)
                        {
                            await _repository.DeleteAsync<CartItemEntity>(arequest, CartItemInfo.Result.CartItemId);
                        }
                    }
                }
            }

            #endregion

            #region Update Purchase plan items

            // The matching order line's confirmed figures are written to the purchase plan item's
            // row. When no line matches, only the select-all flag and an unconfirmed flag are
            // written.
            if (obj.PurchasePlanModifiedItemId != 0)
            {
                bool IsConfirmed = false;
                var _values = new Dictionary<string, object>();
                var Itm = obj.OrderItems.Find(x => x.ItemId == obj.PurchasePlanModifiedItemId);
                if (Itm != null)
                {
                    IsConfirmed = true;

                    // For example, UnitPrice 10, Quantity 5, 10% and DiscountValue 1 give gross
                    // 50, discount 5 + 5 = 10 and assessable 40. Tax group and TaxTotal come from
                    // the item as changed by the loop.
                    var RowGrossAmount = RoundHelper.AwayFromZero(srequest, RoundHelper.AwayFromZero(srequest, Itm.UnitPrice) * Itm.Quantity);
                    var DiscountAmount = RoundHelper.AwayFromZero(srequest, (RowGrossAmount * Itm.DiscountPercent) / 100 + (Itm.DiscountValue * Itm.Quantity));
                    var AccessableAmount = RoundHelper.AwayFromZero(srequest, (Itm.UnitPrice * Itm.Quantity) - DiscountAmount);

                    _values = new Dictionary<string, object>
                    {
                        { "confirmedqty", Itm.Quantity},
                        { "confirmedpacks", Itm.Packs},
                        { "confirmedpieces", Itm.Pieces},
                        { "confirmedunitprice", Itm.UnitPrice},
                        { "confirmeddiscountamount", DiscountAmount},
                        { "confirmeddiscountvalue", Itm.DiscountValue},
                        { "confirmeddiscountpercent", Itm.DiscountPercent},
                        { "taxgroupid", Itm.TaxGroupId},
                        { "taxtotal", Itm.TaxTotal},
                        { "rowgrossamount", RowGrossAmount},
                        { "rowdiscount", DiscountAmount},
                        { "rowaccessableamount", AccessableAmount },
                        { "isselectall", obj.IsSelectAll },
                        { "isconfirmed", IsConfirmed }
                    };
                }
                else
                    _values = new Dictionary<string, object>
                    {
                        { "isselectall", obj.IsSelectAll },
                        { "isconfirmed", IsConfirmed }
                    };

                // The row is matched by both estimate id and item id.
                var exp = Exp.Eq("estimateid", obj.EstimateId) & Exp.Eq("itemid", obj.PurchasePlanModifiedItemId);
                var result = new Update("galmeliotransact_purchaseplanitems")
                        .Values(_values)
                        .Where(exp);
                var res = await _repository.ExecuteAsync(arequest, result);

                // OnlyTotals is set on the incoming order before the purchase plan totals are
                // requested. Those totals replace the model but keep the order items computed
                // here.
                obj.OnlyTotals = true;

                var PurPlanTotals = await GetPurchasePlanTotalsAsync(arequest, obj);

                if (PurPlanTotals.Result != null)
                {
                    model = PurPlanTotals.Result;
                    model.OrderItems = orderItems;
                }

            }

            #endregion

            return new ActionResponse<OrderTotals>() { Result = model };
        }
        #endregion
    }
}
