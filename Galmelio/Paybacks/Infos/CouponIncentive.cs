/*
 * Maps an incentive row of galmeliopaybacks_couponincentives tied to a coupon plan id. It holds a
 * value, points, a percentage, a lucky coupon value, additional and special discounts with their
 * tag strings, and a consumed value, sorted highest id first. CouponIncentives has identical
 * properties and differs only in its name and in the letter case of its table name.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{

    public class CouponIncentive : BaseInfo, IInfo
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
        public string __TableName => "galmeliopaybacks_couponincentives";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            // The sort column is written in mixed case while the table name is lowercase.
            sl.Add(new Sort("CouponIncentiveId", SortOrder.Descending));
            return sl;
        }
        /// <summary>
        /// Lists ten of the eleven data properties; ConsumedValue has no member.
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
