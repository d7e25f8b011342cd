/*
 * Carries one loyalty wallet transaction as a BaseRequest: a decimal Points amount, ids for its
 * coupon, contact, loyalty point, stock, transaction type, item and order, and coupon, serial and
 * item text.
 */
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Requests
{
    public class LoyaltyWalletTransactions : BaseRequest
    {
        public long CouponId { get; set; }
        public long ContactId { get; set; }
        public long LoyaltyPointId { get; set; }
        public decimal Points { get; set; }
        public long StockId { get; set; }
        public long TransactiontypeId { get; set; }
        public long ItemId { get; set; }
        public string CouponNo { get; set; }
        public string SerialNo { get; set; }
        public string ItemName { get; set; }
        public long OrderId { get; set; }
    }
}
