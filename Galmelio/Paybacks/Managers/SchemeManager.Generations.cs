using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Paybacks.Infos;

namespace Galmelio.Paybacks.Managers
{
    /// <summary>
    /// Members ReSaveCouponGeneration (SchemeManager.LoyaltyWalletAndAudits.cs) calls that no copy holds: the generation
    /// batch and its coupons, and the stage lookup it names _dataManager.
    /// </summary>
    internal partial class SchemeManager
    {
        private IStageManager _dataManager => DependencyConfig.Resolve<IStageManager>();

        public async Task<SelectResponse<CouponGeneration>> GetCouponGenSingleAsync(SelectRequest request, Exp filter)
        {
            Exp exp = request.Filter();
            exp = exp & filter;
            request.Filter(exp);
            return await GetSingleAsync<CouponGeneration>(request);
        }

        /// <summary>
        /// Every column of the batch's coupons (the Info's own query leaves out the generation
        /// fields), with the stage name of each.
        /// </summary>
        public async Task<SelectResponse<List<Coupon>>> GetCouponAllGenIdAsync(SelectRequest request, Exp filter)
        {
            Exp exp = request.Filter();
            exp = exp & filter;
            request.Filter(exp);
            Select select = new Select("galmeliopaybacks_coupons")
                .Columns("galmeliopaybacks_coupons.*", "unibase_stages.stagename")
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliopaybacks_coupons.stageid", "unibase_stages.stageid"))
                .Where(exp);
            var dt = await GetDataTableAsync(request, select);
            var coupons = RowMapper.MapAll<Coupon>(dt);
            return SelectResponse<List<Coupon>>.CreateSuccessResponse("success", coupons, coupons.Count);
        }
    }
}
