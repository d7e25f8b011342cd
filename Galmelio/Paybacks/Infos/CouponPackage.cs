/*
 * Maps a row of galmeliopaybacks_couponpackages with a package number, item, quantity, packed flag
 * and coupon number, listed with the highest CouponPackageId first.
 */
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    public class CouponPackage : BaseInfo, IInfo
    {
        public long CouponPackageId { get; set; }
        public string PackageNumber { get; set; }
        public long ItemId { get; set; }
        public int PackageQuantity { get; set; }
        public bool IsPacked { get; set; }
        public string CouponNo { get; set; }
        public string __TableName => "galmeliopaybacks_couponpackages";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CouponPackageId", SortOrder.Descending));
            return sl;
        }
        /// <summary>
        /// Names three of the six data properties; ItemId, PackageQuantity and CouponNo have no
        /// member.
        /// </summary>
        public enum Property
        {
            CouponPackageId,
            PackageNumber,
            IsPacked
        }
    }
}
