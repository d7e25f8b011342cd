/*
 * Describes one coupon line of a transaction log from
 * vw_GalmelioPaybacks_CouponTransactionLogItemsinfo. It ties a log id to its submission, coupon,
 * item and wallet, along with the coupon value, a scanned flag and two point totals, listed with
 * the highest item id first.
 */
using Galmelio.Paybacks.Infos;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
namespace Galmelio.Paybacks.Infos
{
    public class CouponTransactionLogItem : BaseInfo, IInfo
    {
        public long CouponTransactionLogItemId { get; set; }
        public long CouponTransactionLogId { get; set; }
        public long CouponSubmissionId { get; set; }
        public long CouponId { get; set; }
        public long ItemId { get; set; }
        public string CouponName { get; set; }
        public string ItemName { get; set; }
        public string Sku { get; set; }
        public string ItemDivisionType { get; set; }
        public string CouponNo { get; set; }
        public long WalletId { get; set; }
        public long RedeemedBy { get; set; }
        public decimal CouponValue { get; set; }
        /// <summary>
        /// Notes is an int here, not text.
        /// </summary>
        public int Notes { get; set; }
        public bool IsScannedCoupon { get; set; }
        public decimal Total_Coupon_Points_Marketing__c { get; set; }
        public decimal Total_Coupon_Points_Manufacturing__c { get; set; }
        public string __TableName => "vw_GalmelioPaybacks_CouponTransactionLogItemsinfo";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CouponTransactionLogItemId", SortOrder.Descending));
            return sl;
        }

        /// <summary>
        /// Has eight members, all ids, names or the coupon number; none of the values, flags or
        /// point totals has a member.
        /// </summary>
        public enum Property
        {
            CouponTransactionLogItemId,
            CouponTransactionLogId,
            CouponName,
            CouponNo,
            CouponId,
            ItemId,
            ItemName,
            CouponSubmissionId
        }
    }
}
