/*
 * Describes a coupon plan row with no query override, so it relies on the base query. The default
 * sort is by plan id, and only CouponPlanId and TagId are exposed as query-column names.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    /// <summary>
    /// Coupon plan with a validity window, a coupon cap and an expiry date.
    /// </summary>
    public class CouponPlan : BaseInfo, IInfo
    {
        public long CouponPlanId { get; set; }
        public string PlanName { get; set; }
        public long SchemeId { get; set; }
        public long TagId { get; set; }
        /// <summary>
        /// FromDate, ToDate and CouponExpiryDate are non-nullable DateTime values; any that is
        /// never assigned stays at DateTime.MinValue.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long ItemId { get; set; }
        public decimal CouponMaxLimit { get; set; }
        public DateTime CouponExpiryDate { get; set; }
        public string __TableName => "GalmelioPaybacks_CouponPlans";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            // Highest plan id first.
            sl.Add(new Sort("CouponPlanId", SortOrder.Descending));
            return sl;
        }

        public enum Property
        {
            CouponPlanId,
            TagId,
        }
    }
}
