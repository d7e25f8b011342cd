/*
 * Describes one active payback coupon as a flat set of properties and supplies the query that
 * loads such rows. GetQuery reads the active coupons table, inner-joins the items table on item id
 * and left-joins the stages table on stage id. Coupons whose item id has no item row are therefore
 * dropped, while coupons without a matching stage still come back. GetDefaultSort orders results
 * by CouponId, newest id first.
 */
using System;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    /// <summary>
    /// Holds one row of active-coupon data; the info contracts it implements come from BaseInfo and
    /// IInfo.
    /// </summary>
    public class ActiveCoupon : BaseInfo, IInfo
    {		  

        public long ActiveCouponId { get; set; }   
        public long CouponId { get; set; }
        public string CouponName { get; set; }
        public string CouponNo { get; set; }
        public long AppliedContactId { get; set; }

        public bool IsSecondCoupon { get; set; }

		public string SerailNumber { get; set; }

		public long ItemId { get; set; }
		/// <summary>
		/// The query's itemname column is the item SKU and item name joined by " - ", so SKU "A12"
		/// with name "Pen" gives "A12 - Pen".
		/// </summary>
		public string ItemName { get; set; }

		public long RefId1 { get; set; }
		public long RefId2 { get; set; }
		public long RefId3 { get; set; }
		public long TagId { get; set; }
		public string Ref1 { get; set; }
		public string Ref2 { get; set; }
		public string Ref3 { get; set; }
		public string Ref4 { get; set; }

		public decimal ConsumedPoints { get; set; }
		public decimal ConsumedValue { get; set; }
		public decimal CouponPoints { get; set; }
		public decimal CouponValue { get; set; }
		public bool IsRedeemed { get; set; }

		public System.DateTime ValidityDate { get; set; }
		public string SerialNo { get; set; }
		public string DiscountContactTags { get; set; }
		public string SpDiscountContactTags { get; set; }
		public System.DateTime CouponDate { get; set; }

		public long Planid { get; set; }

		public decimal Basevalue { get;set; }
		public decimal IncentiveValue { get; set; }
		public decimal LuckyCouponValue { get; set; }
		public decimal DiscountValue { get; set; }
		public decimal LoyaltyPoints { get; set; }

		public string appliedcountries { get; set; }

		public bool LoyaltyScanned { get; set; }

		public bool IsLoyalty { get; set; }
		public long StageId { get; set; }
		/// <summary>
		/// Comes from the stages table through a left join, so it can be empty when the coupon has
		/// no matching stage.
		/// </summary>
		public string StageName { get; set; }


		/// <summary>
		/// Each member has an explicit number, so reordering or inserting members does not shift
		/// the existing values.
		/// </summary>
		public enum Property
        {
            ActiveCouponId=0,
            CouponId=1,
            TagId=2,
            ItemId=3,
			CouponNo= 4,
            CouponPoints= 5,
            CouponValue = 6,
            ConsumedValue = 7,
            CouponSerialNumberId= 8,
            ConsumedPoints= 9,
            CouponName= 10,
            AppliedContactId= 11,
            RefId1 = 12,
            Ref1= 13,
            RefId3 = 14,
            ValidityDate= 15,
            SerialNo = 16,
            CouponDate= 17,
            IsRedeemed = 18

        }      

        /// <summary>
        /// Names the active-coupon info view, which is separate from the base table that GetQuery
        /// selects from.
        /// </summary>
        public string __TableName
		{
			get { return "vw_galmeliopaybacks_coupons_activeinfo"; }
		}
		/// <summary>
		/// A new list is built on each call, so callers can change it without affecting later
		/// calls.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList();
			sortList.Add(new Sort("CouponId", SortOrder.Descending));
			return sortList;
		}

		public override Select GetQuery()
		{
			// Most columns come straight from the active coupons table; itemname and stagename are
			// the only columns taken from the joined tables.
			string[] columns = new string[]
			{
						   "galmeliopaybacks_coupons_active.couponid",
						   "galmeliopaybacks_coupons_active.couponno",
						   "galmeliopaybacks_coupons_active.couponvalue",
						   "galmeliopaybacks_coupons_active.couponpoints",
						   "galmeliopaybacks_coupons_active.itemid",
						   "concat(galmeliotransact_items.sku, ' - ', galmeliotransact_items.itemname) AS            itemname",
						   "galmeliopaybacks_coupons_active.isredeemed",
						   "galmeliopaybacks_coupons_active.stageid",
						   "galmeliopaybacks_coupons_active.appliedcontactid",
						   "galmeliopaybacks_coupons_active.redeemedby",
						   "galmeliopaybacks_coupons_active.planid",
						   "galmeliopaybacks_coupons_active.planname",
						   "galmeliopaybacks_coupons_active.validitydate",
						   "galmeliopaybacks_coupons_active.isscannedcoupon",
						   "galmeliopaybacks_coupons_active.couponname",
						   "galmeliopaybacks_coupons_active.ref1",
						   "galmeliopaybacks_coupons_active.refid1",
						   "galmeliopaybacks_coupons_active.ref2",
						   "galmeliopaybacks_coupons_active.refid2",
						   "galmeliopaybacks_coupons_active.ref3",
						   "galmeliopaybacks_coupons_active.refid3",
						   "galmeliopaybacks_coupons_active.ref4",
						   "galmeliopaybacks_coupons_active.refid4",
						   "galmeliopaybacks_coupons_active.coupondate",
						   "galmeliopaybacks_coupons_active.createdby",
						   "galmeliopaybacks_coupons_active.statusid",
						   "galmeliopaybacks_coupons_active.payoutdate",
						   "galmeliopaybacks_coupons_active.basevalue",
						   "galmeliopaybacks_coupons_active.incentivevalue",
						   "galmeliopaybacks_coupons_active.luckycouponvalue",
						   "galmeliopaybacks_coupons_active.discountvalue",
						   "galmeliopaybacks_coupons_active.discountcontacttags",
						   "galmeliopaybacks_coupons_active.spdiscountcontacttags",
						   "galmeliopaybacks_coupons_active.loyaltypoints",
						   "galmeliopaybacks_coupons_active.loyaltyscanned",
						   "galmeliopaybacks_coupons_active.appliedcountries",
						   "galmeliopaybacks_coupons_active.loyaltypoints",
                           "unibase_stages.stagename"
			};

			// The stages join is a left outer join, so a missing stage only leaves stagename
			// empty. The items join is an inner join, so a coupon with no item row is left out
			// entirely.
			return new Select("galmeliopaybacks_coupons_active")
						.Columns(columns)
						.LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliopaybacks_coupons_active.stageid", "unibase_stages.stageid"))
						.InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_items.itemid", "galmeliopaybacks_coupons_active.itemid"));
		}
	}
}
