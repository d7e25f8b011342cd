/*
 * Carries the request data for a cart: CartDetails holds the CartItem lines plus pricing flags,
 * and each CartItem holds one line's quantity, price, discount and tax values; neither class
 * computes anything, so the code that fills them must keep these values consistent.
 */
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Requests
{
    public class CartDetails : BaseRequest
    {
        /// <summary>
        /// The constructor does not create this list, so it stays null until a caller assigns it.
        /// </summary>
        public List<CartItem> CartItems { get; set; }
        public bool IsCompositePrice { get; set; }
        public bool IsPiecePrice { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsEnablePieces { get; set; }
        public bool IsBomAvail { get; set; }

        public CartDetails()
        {

        }
    }

    public class CartItem
    {
        public decimal PackCount{ get; set; }
        public decimal PackSize { get; set; }
        public bool IsBomItem { get; set; }
        public decimal Packs { get; set; }
        public decimal Pieces { get; set; }
        public decimal BaseQty { get; set; }
        /// <summary>
        /// Typed decimal, unlike TaxGroupId, which is long.
        /// </summary>
        public decimal ItemId { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitPriceWithOutTax { get; set; }
        public decimal TaxRate { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountAmount { get; set; }
        public bool ExchangeDC { get; set; }
        public string StrTaxPercents { get; set; }
        public long TaxGroupId { get; set; }
        public string TaxGroupName { get; set; }
        public decimal TaxAmount { get; set; }
        /// <summary>
        /// All decimals start at zero, bools at false and strings at null.
        /// </summary>
        public CartItem()
        {

        }
    }
}
