/*
 * Checks an offer when its stage changes, then copies the new stage's status onto the offer's
 * status column. OnChangingAsync finds the offer from the version guid and runs a series of
 * checks. Each failed check returns error code "1" with its own message and writes nothing. If
 * every check passes, the new stage's status name is turned into statusid 1 or 2 and success is
 * returned. Each query goes through a dependency resolved from DependencyConfig within the call,
 * using the same SelectRequest built from the incoming request.
 */
using System;
using System.Threading.Tasks;
using Unibase.Dependency;
using Galmelio.Transact.Offers.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;



namespace Galmelio.Transact.Offers.ActionProviders
{
    public class OfferStageChangeActionProvider_Sprl : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {

        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.OfferStageChangeActionProvider_Sprl";

        public string FormActionName => "OfferStageChangeActionProvider_Sprl";

        public string Description => "Update status when stage changed";

        public int ActionType => 1;

        public UniqueKey UniqueId => Actions.OfferStageChangeActionProvider_Sprl;

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;
            var sRequest = SelectRequest.FromRequest(request);
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            var offermanager = DependencyConfig.Resolve<IOfferManager>();
            var stagemanager= DependencyConfig.Resolve<IStageManager>();
            var info = await offermanager.GetOfferByVersionGuidAsync(sRequest, Versionguid.ToString());
            var offerid = info.Result.OfferId;
            // A true result from the offer manager's included-tags check counts as a conflict and
            // stops the action before the join query runs.
            var offerincludedtagsinfo = await offermanager.GetOfferIncludedTagsAsync(sRequest, offerid,true);
            if (offerincludedtagsinfo)
            {
                return ActionResponse.CreateErrorResponse("1", "Offer Contact tags Already Added"); 
            }
            // The inner joins return rows only when the offer has at least one plan and that plan
            // has at least one plan volume. Each row repeats the offer once per plan and volume
            // pair, so 2 plans with 3 volumes each give 6 rows.
            Select select_sql = new Select("galmeliotransact_offers o").InnerJoin("galmeliotransact_plans p", Exp.EqColumns("p.offerid", "o.offerid")).InnerJoin("galmeliotransact_planvolumes pv", Exp.EqColumns("pv.planid", "p.planid")).Where("o.offerid", offerid).AllColumns();
            var sql = select_sql.ToString();
            var param = select_sql.GetParameters(SqlDialect.Default());
            var dt = await GetDataTableAsync(sRequest, sql,param);
            if (dt.Rows.Count > 0)
            {
                // Only the first row's includedtags value is checked, and a null or empty value
                // rejects the change.
                var offersinfo = JsonHelper.ToJson(dt);
                if (offersinfo.Count > 0)
                {
                    var IncludedTags = Convert.ToString(offersinfo[0]["includedtags"]);
                    if (IncludedTags == null || IncludedTags=="")
                    {
                        return ActionResponse.CreateErrorResponse("1", "Offer doesn't Contain Any Tags");
                    }
                }
                    


                    // This lookup runs whenever the join returned rows, apart from the tag block
                    // above. The status names are compared exactly, so any name other than
                    // "InActive" or "Active" leaves statusid unchanged and still returns success.
                    var newstageinfo = await stagemanager.GetStageAsync(sRequest, NewId);
                    if (newstageinfo.Result.StageStatusName == "InActive")
                    {
                        // "InActive" maps to statusid 2, matched on the offer id from the
                        // version-guid lookup.
                        Update update_sql = new Update("galmeliotransact_offers").Value("statusid", 2).Where(Exp.Eq("offerid", info.Result.OfferId));
                        var update = update_sql.ToString();
                        var parameter = update_sql.GetParameters(SqlDialect.Default());
                        await dbcon.ExecuteAsync(GetConnectionAsync(request), update, Unibase.Data.Enums.InstructionType.Sql, parameter);
                    }
                if (newstageinfo.Result.StageStatusName == "Active")
                {
                    // "Active" maps to statusid 1, written the same way as the inactive branch.
                    Update update_sql = new Update("galmeliotransact_offers").Value("statusid", 1).Where(Exp.Eq("offerid", info.Result.OfferId));
                    var update = update_sql.ToString();
                    var parameter = update_sql.GetParameters(SqlDialect.Default());
                    await dbcon.ExecuteAsync(GetConnectionAsync(request), update, Unibase.Data.Enums.InstructionType.Sql, parameter);
                }
                return ActionResponse.CreateSuccessResponse("Success");
            }
            // Reached only when the join found no plan with volumes for this offer.
            return ActionResponse.CreateErrorResponse("1", "Offer doesn't Contain Incentives");
        }
    }
}
