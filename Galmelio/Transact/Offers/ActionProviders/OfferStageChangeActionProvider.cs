/*
 * Reacts after a document's stage property has changed. It loads the offer by version guid and the
 * new stage by NewId. A new stage whose status name is "InActive" sets the offer row's statusid to
 * 2, and "Active" sets it to 1. The offer's plans are then reloaded, and each one is passed back
 * to ChangeOfferPlanStatusAsync.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class OfferStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.OfferStageChangeActionProvider";

        public string FormActionName => "OfferStageChangeActionProvider";

        public string Description => "Update status when stage changed";
        public int ActionType => 2;

        public UniqueKey UniqueId => Actions.OfferStageChangeActionProvider;

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            var sRequest = SelectRequest.FromRequest(request);
            var _dbcontext = DependencyConfig.Resolve<IDbContext>();

            IOfferManager offermanager = DependencyConfig.Resolve<IOfferManager>();
            IStageManager stagemanager = DependencyConfig.Resolve<IStageManager>();
            // Result is read from both lookups without a check, so a matching offer and stage must
            // exist for the version guid and NewId.
            var info = await offermanager.GetOfferByVersionGuidAsync(sRequest, Versionguid.ToString());
            SelectResponse<Stage> newstageinfo = await stagemanager.GetStageAsync(sRequest, NewId);
            // The status name is compared exactly and case-sensitively; a name that is neither
            // "InActive" nor "Active" leaves the offer and its plans untouched, yet still returns
            // success.
            if (newstageinfo.Result.StageStatusName == "InActive")
            {

                // Builds a parameterized UPDATE that targets only the row with this offer's id;
                // GetParameters with the default dialect supplies the values that match the SQL
                // text.
                var sql = new Unibase.Data.Sql.Update("galmeliotransact_offers").
                     Value("statusid", 2).
                     Where(Exp.Eq("offerid", info.Result.OfferId));
                var select_sql = sql.ToString();
                var param = sql.GetParameters(SqlDialect.Default());
                await _dbcontext.ExecuteAsync(GetConnectionAsync(request), select_sql, InstructionType.Text, param);
                // Plans are fetched after the offer row is updated; a null Result skips the loop,
                // and an empty list runs it zero times.
                SelectResponse<List<Plan>> Plans = await offermanager.GetPlansAsync(sRequest, info.Result.OfferId);
                if (Plans.Result != null)
                {
                    foreach (Galmelio.Transact.Offers.Infos.Plan Plan in Plans.Result)
                    {
                        // Each plan gets its own current StatusId cast to RowStatus, not a value
                        // from the new stage. For example, a plan with StatusId 1 is passed
                        // (RowStatus)1.
                        var Statusid = (RowStatus)Plan.StatusId;
                        await offermanager.ChangeOfferPlanStatusAsync(request, Plan.PlanId, Statusid);
                    }
                }
            }
            if (newstageinfo.Result.StageStatusName == "Active")
            {
                // Same steps as the "InActive" branch, except that statusid is set to 1.
                var sql = new Unibase.Data.Sql.Update("galmeliotransact_offers").
                     Value("statusid", 1).
                     Where(Exp.Eq("offerid", info.Result.OfferId));
                var select_sql = sql.ToString();
                var param = sql.GetParameters(SqlDialect.Default());
                await _dbcontext.ExecuteAsync(GetConnectionAsync(request), select_sql, InstructionType.Text, param);
                SelectResponse<List<Plan>> Plans = await offermanager.GetPlansAsync(sRequest, info.Result.OfferId);
                if (Plans.Result != null)
                {
                    foreach (Galmelio.Transact.Offers.Infos.Plan Plan in Plans.Result)
                    {
                        var Statusid = (RowStatus)Plan.StatusId;
                        await offermanager.ChangeOfferPlanStatusAsync(request, Plan.PlanId, Statusid);
                    }
                }
            }


            // Success is returned whichever branch ran, including when no row was updated.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
