/*
 * Has the same shape as CouponIncentive: a coupon plan id with value, points, percentage, lucky
 * coupon value, two discounts with their tag strings and a consumed value. It reads from
 * GalmelioPaybacks_CouponIncentives and sorts by highest CouponIncentiveId first.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{

    public class CouponIncentives : BaseInfo, IInfo
    {
        public long CouponIncentiveId { get; set; }
        public long CouponPlanId { get; set; }
        public decimal Value { get; set; }
        public decimal Points { get; set; }
        public decimal Percentage { get; set; }
        public decimal LuckyCouponValue { get; set; }
        public decimal AdditionalDiscount { get; set; }
        public decimal SpecialDiscount { get; set; }
        public string AdditionalDiscountTag { get; set; }
        public string SpecialDiscountTag { get; set; }
        public decimal ConsumedValue { get; set; }
        /// <summary>
        /// The table name is mixed case here but lowercase in CouponIncentive, so whether both
        /// reach one table depends on how the database treats the case of names.
        /// </summary>
        public string __TableName => "GalmelioPaybacks_CouponIncentives";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CouponIncentiveId", SortOrder.Descending));
            return sl;
        }
        /// <summary>
        /// ConsumedValue is the one data property without a member here.
        /// </summary>
        public enum Property
        {
            CouponIncentiveId,
            CouponPlanId,
            Value,
            Points,
            Percentage,
            LuckyCouponValue,
            AdditionalDiscount,
            SpecialDiscount,
            AdditionalDiscountTag,
            SpecialDiscountTag
        }
    }
}
