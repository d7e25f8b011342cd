/*
 * Holds one coupon's record as read from vw_galmeliopaybacks_couponmasterinfo. It carries the
 * coupon's number and name, submission id and number, applied contact, item, SKU and division, and
 * its value with lucky, additional and special amounts. It also holds redemption, authenticity,
 * plant and guard flags, the analysis status, a duplicate count and the last assignee. The default
 * listing puts the highest CouponId first.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    public class CouponMaster : BaseInfo, IInfo
    {
        public long CouponId { get; set; }
        public string CouponName { get; set; }
        public string CouponNo { get; set; }
        public long AppliedContactId { get; set; }
        public long CouponSubmissionId { get; set; }
        public string SubmissionNo { get; set; }
        public string Sku { get; set; }
        /// <summary>
        /// Division is a number while ItemDivisionType is text; both are kept side by side.
        /// </summary>
        public int Division { get; set; }
        public string ItemDivisionType { get; set; }
        public long ItemId { get; set; }
        public long TagId { get; set; }
        public decimal CouponValue { get; set; }
        public decimal LuckyCouponValue { get; set; }
        public decimal AdditionalDiscount { get; set; }
        public decimal SpecialDiscount { get; set; }
        public bool IsRedeemed { get; set; }
        public bool RegisteredAtPlant { get; set; }
        public bool AuthenticCoupon { get; set; }
        public bool VerifiedBySecurityGuard { get; set; }
        /// <summary>
        /// The status is held twice, as the text AnalysisStatus and as the int AnalysisStatusId. An
        /// int can be cast straight to the CouponAnalysisStatus enum, whose values run from 1 to
        /// 30.
        /// </summary>
        public string AnalysisStatus { get; set; }
        public int DuplicateSubmissionCount { get; set; }
        public int AnalysisStatusId { get; set; }
        public long RedeemedBy { get; set; }
        public long LastAssignedTo { get; set; }
        public string LastAssignedToName { get; set; }
        public bool IsSecondCoupon { get; set; }
        public string __TableName => "vw_galmeliopaybacks_couponmasterinfo";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CouponId", SortOrder.Descending));
            return sl;
        }

        /// <summary>
        /// Only CouponId and CouponNo have Property members.
        /// </summary>
        public enum Property
        {
            CouponId,
            CouponNo,
        }
    }
}
