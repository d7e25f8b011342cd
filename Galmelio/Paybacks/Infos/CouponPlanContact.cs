/*
 * Links a coupon plan to a contact and a tag. GetQuery starts from
 * galmeliopaybacks_couponplancontacts rather than the vw_ name in __TableName, and joins tags,
 * contacts and coupon plans so each row carries the tag, contact and plan names beside their ids.
 * Rows list by CouponPlanId, highest first.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Paybacks.Infos
{
    public class CouponPlanContact : BaseInfo, IInfo
    {
        public long PlanContactId { get; set; }
        public long CouponPlanId { get; set; }
        public string PlanName { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public long TagId { get; set; }
        public string TagName { get; set; }
        public string __TableName => "vw_galmeliopaybacks_couponplancontacts";

        public override Select GetQuery()
        {
            // Every column is prefixed with its table because tagid, contactid and couponplanid
            // exist in both the link table and a joined table, and a bare name would be ambiguous.
            var property = new[]
            {
                "galmeliopaybacks_couponplancontacts.plancontactid",
                "galmeliopaybacks_couponplancontacts.couponplanid",
                "galmeliopaybacks_couponplancontacts.tagid",
                "galmeliopaybacks_couponplancontacts.contactid",
                "galmeliocrm_contacts.contactname",
                "galmeliopaybacks_couponplancontacts.versionguid",
                "galmeliopaybacks_couponplancontacts.createddate",
                "galmeliopaybacks_couponplans.planname",
                "unibasecmn_tags.tagname"};

            // Left outer joins keep a link row whose tag, contact or plan has no match. For
            // example, a row with tagid 5 and no tag 5 comes back with a null tagname and its
            // other columns filled.
            return new Select("galmeliopaybacks_couponplancontacts")
                  .Columns(property)
                  .LeftOuterJoin("unibasecmn_tags", Exp.EqColumns("galmeliopaybacks_couponplancontacts.tagid", "unibasecmn_tags.tagid"))
                  .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliopaybacks_couponplancontacts.contactid", "galmeliocrm_contacts.contactid"))
                  .LeftOuterJoin("galmeliopaybacks_couponplans", Exp.EqColumns("galmeliopaybacks_couponplans.couponplanid", "galmeliopaybacks_couponplancontacts.couponplanid"));
        }

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CouponPlanId", SortOrder.Descending));
            return sl;
        }

        /// <summary>
        /// Only CouponPlanId, TagId and ContactName have Property members.
        /// </summary>
        public enum Property
        {
            CouponPlanId,
            TagId,
            ContactName,
        }
    }
}
