/*
 * Describes one coupon row and how to read it. GetQuery selects a fixed column list from the
 * coupons table and its two joined tables. GetDefaultSort orders the results by coupon date, and
 * Property names the columns callers may use in query expressions. Every column string is
 * qualified with a literal table name, so the strings, the name in __TableName and the join
 * conditions must all agree. Many properties have no column in that list, and several listed
 * columns have no property.
 */
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    /// <summary>
    /// Coupon record on the coupons table; GetQuery adds the stage name and an item label from
    /// joined tables.
    /// </summary>
    public class Coupon : BaseInfo, IInfo
    {
        /// <summary>
        /// GetQuery selects no column for these fields: this one, IsSecondCoupon, SerailNumber,
        /// TagId, the consumed amounts, SerialNo, IsLoyalty, the generation and voucher ids,
        /// SecurityCode, Mrp, CouponIndex, the per-role point fields, Custom1 to Custom5 and the
        /// three Multi flags. A row read through that query gives them no value, so they keep their
        /// defaults.
        /// </summary>
        public long ActiveCouponId { get; set; }
        public long CouponId { get; set; }
        public string CouponName { get; set; }
        public string CouponNo { get; set; }
        public long AppliedContactId { get; set; }
        public bool IsSecondCoupon { get; set; }
        public string SerailNumber { get; set; }
        public long ItemId { get; set; }
        /// <summary>
        /// Filled by the concat alias in GetQuery rather than from a coupons column: for sku AB12
        /// and item name Bolt it reads AB12 - Bolt.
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
        public DateTime ValidityDate { get; set; }
        public string SerialNo { get; set; }
        public string DiscountContactTags { get; set; }
        public string SpDiscountContactTags { get; set; }
        public DateTime CouponDate { get; set; }
        public long Planid { get; set; }
        public decimal Basevalue { get; set; }
        public decimal IncentiveValue { get; set; }
        public decimal LuckyCouponValue { get; set; }
        public decimal DiscountValue { get; set; }
        public string AppliedCountries { get; set; }
        public decimal LoyaltyPoints { get; set; }
        public bool LoyaltyScanned { get; set; }
        public bool IsLoyalty { get; set; }
        public long StageId { get; set; }
        public long CouponGenerationId { get; set; }
        public long GenerationId { get; set; }
        public long VoucherId { get; set; }
        public long VoucherSerieId { get; set; }
        public string SecurityCode { get; set; }
        public decimal Mrp { get; set; }
        public long CouponIndex { get; set; }
        public decimal BizLoyaltyPoints { get; set; }
        public decimal RetailerPoints { get; set; }
        public decimal MechanicPoints { get; set; }
        public decimal ConsumerPoints { get; set; }
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }
        public string Custom3 { get; set; }
        public string Custom4 { get; set; }
        public string Custom5 { get; set; }
        public bool Multiql { get; set; }
        public bool MultiFTC { get; set; }
        public bool Multiscratch { get; set; }
        /// <summary>
        /// One of two fields read from a joined table rather than from the coupons table; the other
        /// is ItemName.
        /// </summary>
        public string StageName { get; set; }
        /// <summary>
        /// GetQuery passes this name to Select as the base table, while every column string spells
        /// the table out literally. Renaming it here alone would leave the columns pointing at a
        /// table no longer in the query.
        /// </summary>
        public string __TableName => "galmeliopaybacks_coupons";

        /// <summary>
        /// Newest coupons first, ordered by coupon date.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            // The column name is given in lower case, as in GetQuery's list. Rows that share a
            // coupon date come back in no fixed order.
            sl.Add(new Sort("coupondate", SortOrder.Descending));
            return sl;
        }
        /// <summary>
        /// Builds the select in three steps: the column list, then the stage join, then the item
        /// join. Besides refid4, columns such as redeemedby, planname, isscannedcoupon, createdby,
        /// statusid and payoutdate are selected without a property of the same name on this class.
        /// </summary>
        public override Select GetQuery()
        {
            // Each entry is a raw SQL column expression; any alias set here must match a property
            // name for the value to reach that property.
            var property = new[]  {
                "galmeliopaybacks_coupons.couponid",
                "galmeliopaybacks_coupons.couponno",
                "galmeliopaybacks_coupons.couponvalue",
                "galmeliopaybacks_coupons.couponpoints",
                "galmeliopaybacks_coupons.itemid",
                "concat(galmeliotransact_items.sku, ' - ', galmeliotransact_items.itemname) AS            itemname",
                "galmeliopaybacks_coupons.isredeemed",
                "galmeliopaybacks_coupons.stageid",
                "galmeliopaybacks_coupons.appliedcontactid",
                "galmeliopaybacks_coupons.redeemedby",
                "galmeliopaybacks_coupons.planid",
                "galmeliopaybacks_coupons.planname",
                "galmeliopaybacks_coupons.validitydate",
                "galmeliopaybacks_coupons.isscannedcoupon",
                "galmeliopaybacks_coupons.couponname",
                "galmeliopaybacks_coupons.ref1",
                "galmeliopaybacks_coupons.refid1",
                "galmeliopaybacks_coupons.ref2",
                "galmeliopaybacks_coupons.refid2",
                "galmeliopaybacks_coupons.ref3",
                "galmeliopaybacks_coupons.refid3",
                "galmeliopaybacks_coupons.ref4",
                "galmeliopaybacks_coupons.refid4",
                "galmeliopaybacks_coupons.coupondate",
                "galmeliopaybacks_coupons.createdby",
                "galmeliopaybacks_coupons.statusid",
                "galmeliopaybacks_coupons.payoutdate",
                "galmeliopaybacks_coupons.basevalue",
                "galmeliopaybacks_coupons.incentivevalue",
                "galmeliopaybacks_coupons.luckycouponvalue",
                "galmeliopaybacks_coupons.discountvalue",
                "galmeliopaybacks_coupons.discountcontacttags",
                "galmeliopaybacks_coupons.spdiscountcontacttags",
                "galmeliopaybacks_coupons.loyaltypoints",
                "galmeliopaybacks_coupons.loyaltyscanned",
                "galmeliopaybacks_coupons.appliedcountries",
                "galmeliopaybacks_coupons.loyaltypoints",
                "unibase_stages.stagename"};

            // The stage join is outer, so a coupon with no stage still appears with an empty stage
            // name. The items join is inner, so a coupon whose item id matches no item row is left
            // out of this query.
            return new Select(__TableName)
                  .Columns(property)
                  .LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliopaybacks_coupons.stageid", "unibase_stages.stageid"))
                  .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_items.itemid", "galmeliopaybacks_coupons.itemid"));
        }


        /// <summary>
        /// Names usable as query columns; several of these have no matching property on the class.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// Values are numbered from zero in declaration order, so inserting or reordering
            /// entries changes the number behind every later name.
            /// </summary>
            ActiveCouponId,
            CouponId,
            TagId,
            ItemId,
            CouponNo,
            CouponPoints,
            CouponValue,
            ConsumedValue,
            CouponSerialNumberId,
            ConsumedPoints,
            CouponName,
            AppliedContactId,
            RefId1,
            Ref1,
            RefId3,
            ValidityDate,
            SerialNo,
            CouponDate,
            IsRedeemed,
            CouponPackageId,
            CouponGenerationId
        }
    }
}
