/*
 * Builds coupon, coupon-generation and active-coupon queries for the paybacks scheme, runs a
 * submission-refresh procedure, and hands out unused random series rows. Each lookup ANDs its own
 * equality tests onto the filter already on the caller's SelectRequest, writes that filter back,
 * and then fetches one row or a list through the base manager. Coupon validation checks a list of
 * active coupons in a fixed order and returns the first error it finds. The random-series reader
 * holds a process-wide lock while it reads rows and then marks them used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Infos;
using Galmelio.Paybacks.Infos;

namespace Galmelio.Paybacks.Managers
{
    internal partial class SchemeManager : BaseManager, ISchemeManager
    {
        /// <summary>
        /// Static, so one permit is shared by every SchemeManager in the process.
        /// GetRandomSeriesAsync holds it across its read and its update.
        /// </summary>
        private static readonly SemaphoreSlim _randomSeriesLock = new SemaphoreSlim(1, 1);
        public async Task<SelectResponse<Coupon>> GetCouponAsync(SelectRequest request, string CouponNo)
        {
            // This getter and the ones below it change the caller's request. Reusing the same
            // request adds each new condition to the old ones, so a second call with another
            // CouponNo would need both numbers to match.
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(Coupon.Property.CouponNo.ToString(), CouponNo);

            request.Filter(exp);
            return await GetSingleAsync<Coupon>(request);
        }

        public async Task<SelectResponse<ActiveCoupon>> GetActiveCouponAsync(SelectRequest request, string SerailNo, long TagId)
        {
            Exp exp = request.Filter();
            // The serial number is matched against Ref1 and the tag id against RefId3.
            exp = exp & Exp.Eq(ActiveCoupon.Property.Ref1.ToString(), SerailNo);
            exp = exp & Exp.Eq(ActiveCoupon.Property.RefId3.ToString(), TagId);

            request.Filter(exp);
            return await GetSingleAsync<ActiveCoupon>(request);
        }

        public async Task<SelectResponse<List<ActiveCoupon>>> GetActiveCouponSerialNoAsync(SelectRequest request, string SerailNo)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(ActiveCoupon.Property.Ref1.ToString(), SerailNo);

            request.Filter(exp);
            return await GetListAsync<ActiveCoupon>(request);
        }

        public async Task<SelectResponse<List<Coupon>>> GetCouponSerialNoAsync(SelectRequest request, string SerailNo)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(Coupon.Property.Ref1.ToString(), SerailNo);

            request.Filter(exp);
            return await GetListAsync<Coupon>(request);
        }

        [SelectMethod(ApiName = "get coupon number", ParamName1 = "couponno", AppName = "paybacks", Description = "get coupon by couponnumber", UniqueName = "galmelio_paybacks_coupons_getradeemcoupon", MethodName = "getradeemcoupon", ModuleName = "coupons", PackageName = "galmelio")]
        public async Task<SelectResponse<Coupon>> GetRadeemCouponAsync(SelectRequest request, string CouponNumber)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(Coupon.Property.CouponNo.ToString(), CouponNumber);
            exp = exp & Exp.Eq(Coupon.Property.IsRedeemed.ToString(), false);
            exp = exp & Exp.Eq(Coupon.Property.AppliedContactId.ToString(), 0);

            request.Filter(exp);

            return await GetSingleAsync<Coupon>(request);
        }

        [SelectMethod(ApiName = "get coupongenerations by couponrequestid", AppName = "paybacks", Description = "get coupongenerations by couponrequestid", UniqueName = "galmelio_paybacks_coupons_getcoupongenerations", MethodName = "getcoupongenerations", ModuleName = "coupons", PackageName = "galmelio", ParamName1 = "couponrequestid")]
        public async Task<SelectResponse<List<CouponGeneration>>> GetCouponGenerationsAsync(SelectRequest request, long CouponRequestId)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(CouponGeneration.Property.CouponRequestId.ToString(), CouponRequestId);
            request.Filter(exp);
            return await GetListAsync<CouponGeneration>(request);
        }

        [SelectMethod(ApiName = "get coupongeneration", AppName = "paybacks", Description = "get coupongenerations by coupongenerationid", UniqueName = "galmelio_paybacks_coupons_getcoupongenerationsbycoupongenerationid", MethodName = "getcoupongenerations", ModuleName = "coupons", PackageName = "galmelio", ParamName1 = "coupongenerationid")]
        public async Task<SelectResponse<CouponGeneration>> GetCouponGenerationAsync(SelectRequest request, long CouponGenerationId)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(CouponGeneration.Property.CouponGenerationId.ToString(), CouponGenerationId);
            request.Filter(exp);

            return await GetSingleAsync<CouponGeneration>(request);
        }

        public async Task<SelectResponse<CouponGeneration>> GetCouponGenerationbyVersionguidAsync(SelectRequest request, string VersionGuid)
        {
            // Finds the generation by its VersionGuid value instead of its numeric id.
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(CouponGeneration.Property.VersionGuid.ToString(), VersionGuid);
            request.Filter(exp);

            return await GetSingleAsync<CouponGeneration>(request);
        }

        public async Task<SelectResponse<List<ActiveCoupon>>> GetActiveCouponsByCouponNoAsync(SelectRequest request, string CouponNo)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(ActiveCoupon.Property.CouponNo.ToString(), CouponNo);

            request.Filter(exp);
            return await GetListAsync<ActiveCoupon>(request);
        }

        public async Task<SelectResponse<Coupon>> GetCouponByCouponNoAsync(SelectRequest request, string CouponNo)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(Coupon.Property.CouponNo.ToString(), CouponNo);
            request.Filter(exp);
            return await GetSingleAsync<Coupon>(request);
        }

        public async Task<SelectResponse<ActiveCoupon>> GetActiveCouponByCouponNoAsync(SelectRequest request, string CouponNo)
        {
            Exp exp = request.Filter();
            exp = exp & Exp.Eq(ActiveCoupon.Property.CouponNo.ToString(), CouponNo);

            request.Filter(exp);
            return await GetSingleAsync<ActiveCoupon>(request);
        }

        /// <summary>
        /// Checks run in this order and the first failure wins: expiry, a Redeemed stage, a draft
        /// or In-Active stage, an empty list, then any stage other than UnRedeemed. For example, an
        /// expired coupon whose stage is Redeemed reports "Coupon Expired". A valid-dated coupon
        /// whose stage is Redeemed reports "Coupon Already Redeemed".
        /// </summary>
        private async Task<ActionResponse> _validatecouponAsync(List<ActiveCoupon> actcpninfo)
        {
            // The comparison uses only the UTC calendar date. A coupon valid until today still
            // passes, and one dated yesterday fails.
            var validdatecpn = actcpninfo.Where(x => x.ValidityDate.Date < DateTime.UtcNow.Date).FirstOrDefault();

            if (validdatecpn != null)
            {
                return ActionResponse.CreateErrorResponse("417", "Coupon Expired");
            }

            var invalidcpn = actcpninfo.Where(x => x.StageName != "UnRedeemed").ToList();

            var unredeemedcpn = actcpninfo.Where(x => x.StageName == "Redeemed").ToList();

            if (unredeemedcpn.Count != 0) return ActionResponse.CreateErrorResponse("417", "Coupon Already Redeemed");

            // StageId 0 is treated the same as the In-Active stage name. Either one rejects the
            // whole list.
            var draftcpn = actcpninfo.Where(x => x.StageId == 0 || x.StageName == "In-Active").ToList();

            if (draftcpn != null)
            {
                if (draftcpn.Count > 0) return ActionResponse.CreateErrorResponse("417", "UnAuthenticate Coupon");
            }

            // An empty list matches none of the checks above, so it reaches this check and is
            // reported as invalid.
            if (actcpninfo.Count == 0) return ActionResponse.CreateErrorResponse("417", "Invalid/duplicate coupon");

            // A list passes only if every entry has stage name UnRedeemed exactly, since the
            // comparison is case-sensitive.
            if (invalidcpn.Count > 0)
            {
                return ActionResponse.CreateErrorResponse("417", "Invalid/duplicate coupon");
            }

            var redeemdcpn = invalidcpn.Where(x => x.IsRedeemed && x.AppliedContactId != 0).FirstOrDefault();
            if (redeemdcpn != null)
                if (redeemdcpn.IsRedeemed && redeemdcpn.AppliedContactId != 0) return ActionResponse.CreateErrorResponse("417", "Coupon Already Redeemed");

            return ActionResponse.CreateSuccessResponse("success");
        }

        /// <summary>
        /// Wraps a single coupon in a list so it goes through the same ordered checks as a batch.
        /// </summary>
        private async Task<ActionResponse> validatecouponAsync(ActiveCoupon actcpninfo)
        {
            return await this._validatecouponAsync(new List<ActiveCoupon>() { actcpninfo });
        }

        /// <summary>
        /// Runs the refresh procedure with one parameter, defaultparam, and returns the procedure's
        /// ActionResponse unchanged.
        /// </summary>
        public async Task<ActionResponse> RefreshCouponSubmissionAsync(ActionRequest request)
        {
            List<Parameter> parameters = new List<Parameter>();
            string procedure = "sp_sprl_paybacks_refreshSubmission";

            parameters.Add(new Parameter("defaultparam", ""));

            ActionResponse result = await _repository.ExecuteProcedureAsync(request, procedure, parameters);
            return result;
        }

        /// <summary>
        /// Returns up to Count unused series rows, highest RandomSeriesId first, and flags the same
        /// rows as used.
        /// </summary>
        private async Task<DataTable> GetRandomSeriesAsync(SelectRequest request, int Count)
        {
            // The update runs under a new ActionRequest that carries only the caller's identity.
            ActionRequest arequest = new ActionRequest { Identity = request.Identity };

            // Selects rows whose seriesstatus is not true.
            var filter = !Exp.Eq("seriesstatus", true);

            var _sortList = new SortList();

            var sortOrder = new Sort(Unibase.Platform.Series.Infos.RandomSeries.Property.RandomSeriesId.ToString(), SortOrder.Descending);
            _sortList.Add(sortOrder);
            Select sql = new Select().From("unibase_randomseries").AllColumns().Where(filter).Top(Count).OrderBy(_sortList);

            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("seriesstatus", false));

            // The lock is taken before the read, so no other call in this process can read the
            // same unused rows before this call has flagged them. The lock does not cover other
            // processes.
            await _randomSeriesLock.WaitAsync();
            try
            {
            // The returned rows come from this read, taken before the update runs.
            DataTable dt = await _dbContext.GetTableAsync(GetConnectionAsync(request), sql.ToString(), InstructionType.Sql, parameters);

            Exp exp = request.Filter();

            // The update repeats the read's filter, order and Top as a subquery, so it targets the
            // ids just read rather than a list sent back to the database.
            Select select_sql = new Select().From("unibase_randomseries").Columns("randomseriesid").Where(filter).Top(Count).OrderBy(_sortList);
            // The subquery is ANDed onto any filter already on the request, so earlier conditions
            // also limit which rows get flagged.
            exp = exp & Exp.In(Unibase.Platform.Series.Infos.RandomSeries.Property.RandomSeriesId.ToString(), select_sql);

            request.Filter(exp);

            // Sets seriesstatus to true on the chosen ids. Later calls then skip those rows.
            Update Update = new Update("unibase_randomseries").Value("seriesstatus", true).Where(exp);
            await _repository.ExecuteAsync(arequest, Update);

            return dt;
            }
            finally
            {
                // Released in finally, so a failed read or update still frees the permit. Without
                // this, every later call would wait forever.
                _randomSeriesLock.Release();
            }
        }
    }
}
