/*
 * Carries the data for a coupon submission as a BaseRequest: customer, coupon, stage and
 * submission details.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Requests
{
    public class CouponSubmission:BaseRequest
    {
        public string Cin { get; set; }
        /// <summary>
        /// Is a long, while Coupon.CouponValue is decimal, so copying across needs an explicit cast
        /// that drops the fraction; for example, 12.75 becomes 12.
        /// </summary>
        public long CouponValue { get; set; }
        public string CouponName { get; set; }
        public string CouponNo { get; set; }
        public decimal TotalCouponValue { get; set; }
        public string CountryCode { get; set; }
        public string CustomerName { get; set; }
        public string CustomerTagName { get; set; }
        public string SubmissionNo { get; set; }
        public string StageName { get; set; }
        public DateTime SubmissionDate { get; set; }
        public long CouponId { get; set; }
        public long StageId { get; set; }
        public long CouponSubmissionId { get; set; }
    }
}
