/*
 * Carries one coupon's data as a BaseRequest. It holds the coupon's own id, number and name, plus
 * ids linking it to its package, generation, request, submission, serial number, item, tag and
 * applying contact. Points and value are kept both as issued and as consumed, and the flags record
 * redemption, scanning and second-coupon state.
 */
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Requests
{
    public class Coupon:BaseRequest
    {
       public long CouponId { get; set; }
        public string CouponName { get; set; }
        public string CouponNo { get; set; }
        public long AppliedContactId { get; set; }
        public long CouponSubmissionId { get; set; }
        public string CouponSubmissionNo { get; set; }
        public long CouponTransactionLogId { get; set; }
        public long CouponPackageId { get; set; }
        public long CouponGenerationId { get; set; }
        public long CouponRequestId { get; set; }
        public long ItemId { get; set; }
        public long TagId { get; set; }
        public long CouponSerialNumberId { get; set; }
        public decimal ConsumedPoints { get; set; }
        public decimal ConsumedValue { get; set; }
        public decimal CouponPoints { get; set; }
        public decimal CouponValue { get; set; }
        public bool IsRedeemed { get; set; }
        public bool IsSecondCoupon { get; set; }
        public bool IsScannedCoupon { get; set; }
        public string ExternalCouponNumber { get; set; }
    }
}
