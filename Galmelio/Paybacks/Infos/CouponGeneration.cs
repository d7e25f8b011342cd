/*
 * Describes a coupon generation batch and builds its read query. GetQuery selects from the base
 * generations table, not from the view named in __TableName. It takes the request number and item
 * id from the request, the stage name, short code and colour from the stage, and the creator's
 * user name from the users table. GetDefaultSort orders by generation id, and Property lists the
 * query-column names.
 */
using Galmelio.Paybacks.Enums;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    /// <summary>
    /// Coupon generation batch record, built from the generations table joined to its request,
    /// stage and creating user.
    /// </summary>
    public class CouponGeneration : BaseInfo, IInfo
    {
        public long CouponGenerationId { get; set; }
        public string GenerationNo { get; set; }
        public long CouponRequestId { get; set; }
        public decimal GeneratedQuantity { get; set; }
        /// <summary>
        /// Filled by the createdbyname alias on the users join. When createdby matches no user, the
        /// outer join leaves it empty.
        /// </summary>
        public string CreatedbyName { get; set; }
        public long InstalledAppId { get; set; }
        public long StageId { get; set; }
        public long ItemId { get; set; }
        /// <summary>
        /// GetQuery selects no column for this, so a row read through it leaves the value at zero.
        /// </summary>
        public long QuantityReceived { get; set; }
        public long SeriesId { get; set; }
        public string Description { get; set; }
        public string __TableName => "vw_galmeliopaybacks_coupongenerationinfo";
        /// <summary>
        /// Several selected columns have no property here, including requestno, stagecolorcode,
        /// shortcode, stagename, versionguid and the audit dates. They are still part of the result
        /// set.
        /// </summary>
        public override Select GetQuery()
        {
            // The item id comes from the request, not the generation, so it is empty when the
            // request is missing.
            var propery = new[]
            {
                "galmeliopaybacks_coupongenerations.coupongenerationid",
                "galmeliopaybacks_coupongenerations.generationno",
            "galmeliopaybacks_coupongenerations.generatedquantity",
                "galmeliopaybacks_coupongenerations.seriesid",
                "galmeliopaybacks_coupongenerations.couponrequestid",
                "galmeliopaybacks_couponrequests.requestno",
                "galmeliopaybacks_coupongenerations.description",
                "unibase_stages.colorcode AS stagecolorcode",
                "galmeliopaybacks_coupongenerations.stageid",
                "unibase_stages.shortcode",
                "unibase_stages.stagename",
                "galmeliopaybacks_coupongenerations.versionguid",
                "unibasecmn_users.username AS createdbyname",
                "galmeliopaybacks_coupongenerations.createdby",
                "galmeliopaybacks_coupongenerations.lastupdatedby",
                "galmeliopaybacks_coupongenerations.lastupdateddate",
                "galmeliopaybacks_coupongenerations.createddate",
                "galmeliopaybacks_coupongenerations.tenantid",
                "galmeliopaybacks_coupongenerations.statusid",
                "galmeliopaybacks_couponrequests.itemid",
                "galmeliopaybacks_coupongenerations.installedappid"
            };

            // All joins are outer, so a generation row is returned even when its stage, request or
            // user is absent.
            return new Select("galmeliopaybacks_coupongenerations")
                .Columns(propery)
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliopaybacks_coupongenerations.stageid", "unibase_stages.stageid"))
                .LeftOuterJoin("galmeliopaybacks_couponrequests", Exp.EqColumns("galmeliopaybacks_couponrequests.couponrequestid", "galmeliopaybacks_coupongenerations.couponrequestid"))
                .LeftOuterJoin("unibasecmn_users", Exp.EqColumns("galmeliopaybacks_coupongenerations.createdby", "unibasecmn_users.userid"));
        }
        /// <summary>
        /// Highest generation id first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            sl.Add(new Sort("CouponGenerationId", SortOrder.Descending));
            return sl;
        }

        public enum Property
        {
            CouponGenerationId,
            GeneratedQuantity,
            CouponRequestId,
            ItemId,
            /// <summary>
            /// VersionGuid has no property on this class, though GetQuery selects the versionguid
            /// column it names.
            /// </summary>
            VersionGuid,
        }
    }
}
