/*
 * Runs as a guard when a change-route-manager definition moves to a new stage, and applies that
 * change to the route schedules. Stages whose `RefStatusId` is 2 or 3 trigger work; any other
 * stage, or an unknown stage, is allowed with no changes. For status 2 it rejects past start dates
 * and routes with trips already started, then hands future schedule rows in the date range to the
 * new DSR. For both statuses it then sets `issystemlock` on the definition. An error response from
 * `OnChangingAsync` is the way a stage change is refused.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.CRM.Routes.Managers;

namespace Galmelio.CRM.Routes.ActionProviders
{
    class ChangeRouteManagerDefinitionStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.Routes.ChangeRouteManagerDefinitionStageChangeActionProvider";
        public string FormActionName => "ChangeRouteManagerDefinitionStageChange";
        public string Description => "Change Route Manager Definition Stage Change ActionProvider";
        public int ActionType => (int)ActionMetaData.ProviderType.FormAction;
        public UniqueKey UniqueId => Actions.ChangeRouteManagerDefinitionStageChange;

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj obj)
        {
            string VersionGuid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            // The managers are resolved from the container on every call instead of being held in
            // fields.
            IRouteManager _routeManager=DependencyConfig.Resolve<IRouteManager>();
            IStageManager _stageManager=DependencyConfig.Resolve<IStageManager>();
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            // `NewId` is the id of the stage being moved to, so the checks depend on the target
            // stage and not the current one.
            SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await _stageManager.GetStageAsync(srequest, NewId);
            if(stageInfo.Result!=null)
            {
                int CRMDefRefStatusId = stageInfo.Result.RefStatusId;
                // Any other `RefStatusId` skips all checks and updates and falls through to the
                // generic success response at the end.
                if(CRMDefRefStatusId == 2 || CRMDefRefStatusId == 3)
                {
                    SelectResponse<Galmelio.CRM.Routes.Infos.ChangeRouteManagerDefinition> CRMDefInfo = await _routeManager.GetChangeRouteManagerDefinitionByGuidAsync(srequest, VersionGuid);
                    if(CRMDefInfo.Result==null)
                    {
                        // Without the definition there is no route set or date range to act on, so
                        // the stage change is refused.
                        return ActionResponse.CreateErrorResponse("1", "ChangeRouteManagerDefInfo Not Found.");
                    }
                    if(CRMDefRefStatusId==2)
                    {
                        // The check is at day level: with today's UTC date as the 12th, a
                        // `FromDate` of the 11th is rejected and the 12th at 00:00 passes.
                        if(CRMDefInfo.Result.FromDate<DateTime.UtcNow.Date)
                        {
                            return ActionResponse.CreateErrorResponse("1", "From Date cannot be lesser than Current Date.");
                        }
                        // Finds trips whose destination is an address on one of the definition's
                        // routes and that start on or after `FromDate`. It aggregates the distinct
                        // names of those routes into a single comma-separated string, which
                        // `string_agg` returns as null when nothing matches.
                        Select DelivryTrips = new Select()
                        .From("galmeliocrm_routeaddresses ra")
                        .InnerJoin("galmeliocrm_routedefinition r", Exp.EqColumns("r.routedefinitionid", "ra.routeid"))
                        .InnerJoin("galmeliogpstracking_trips tp", Exp.EqColumns("tp.toaddressid", "ra.contactaddressid"))
                        .InnerJoin("galmeliocrm_routeschedule rs", Exp.EqColumns("rs.routeid", "r.routedefinitionid"))
                        .InnerJoin("galmeliocrm_changeroutemanager crm", Exp.EqColumns("rs.routeid", "crm.routeid"))
                        .Columns(new string[] { "string_agg(distinct r.routename, ', ') as routenames" })
                        .Where(Exp.Eq("crm.routemanagerdefinitionid", CRMDefInfo.Result.RouteManagerDefinitionId))
                        .Where(Exp.Ge("tp.startdate", CRMDefInfo.Result.FromDate));
                        string RouteNames = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(srequest), DelivryTrips.ToString(), InstructionType.Sql, DelivryTrips.GetParameters(SqlDialect.Default()));
                        if (!string.IsNullOrEmpty(RouteNames))
                        {
                            string rnames = "";
                            // A comma means at least two names were aggregated, e.g. "North,
                            // South" gives "Routes - North, South", while "North" alone gives
                            // "Route - North".
                            if (RouteNames.Contains(","))
                            {
                                rnames = "Routes - " + RouteNames;
                            }
                            else
                            {
                                rnames = "Route - " + RouteNames;
                            }
                            // The reassignment never runs while any affected route has a started
                            // trip; the user must change the dates or routes first.
                            return ActionResponse.CreateErrorResponse("1", "Trip Already Started for " + rnames + ", Kindly change the dates/routes and confirm.");
                        }
                        long RouteNewDSRId = CRMDefInfo.Result.NewDSRId;
                        DateTime FromDate = CRMDefInfo.Result.FromDate;
                        DateTime ToDate = CRMDefInfo.Result.ToDate;
                        // Subquery of the route ids attached to this definition; the inner join
                        // also requires the definition row itself to exist.
                        Select selectRouteId = new Select()
                                .From("galmeliocrm_changeroutemanager crm")
                                .InnerJoin("galmeliocrm_changeroutemanagerdefinition crmd", Exp.EqColumns("crm.routemanagerdefinitionid", "crmd.routemanagerdefinitionid"))
                                .Where(Exp.Eq("crm.routemanagerdefinitionid", CRMDefInfo.Result.RouteManagerDefinitionId))
                                .Columns(new string[] {
                            "crm.routeid"
                                });

                        var Parameters = new Dictionary<string, object>();
                        Parameters.Add("assignedto", RouteNewDSRId);
                        Parameters.Add("lastupdateddate", DateTime.UtcNow);
                        // All three date conditions test `scheduledate`, so the first two are
                        // given their own parameter names.
                        Exp iexp = Exp.Ge("scheduledate", FromDate.Date, "scheduledate1");
                        iexp &= Exp.Le("scheduledate", ToDate.Date, "scheduledate2");
                        // Keeps schedule rows dated before today on their current assignee even if
                        // they fall inside the range.
                        iexp &= Exp.Ge("scheduledate", DateTime.UtcNow.Date);
                        // Limits the update to the definition's routes, so schedules of other
                        // routes in the same dates are untouched.
                        iexp &= Exp.InQuery("routeid", selectRouteId);

                        Update res = new Update("galmeliocrm_routeschedule")
                            .Values(Parameters)
                            .Where(iexp);

                        var result = await _repository.ExecuteAsync(arequest, res);
                        // A failed reassignment returns before the lock step, so the definition
                        // stays unlocked.
                        if (result.Status == ResponseStatus.Failure)
                        {
                            return ActionResponse.CreateErrorResponse("1", result.Message);
                        }
                    }
                    // Reached for status 3 directly and for status 2 only after the reassignment
                    // succeeded.
                    var Parameters1 = new Dictionary<string, object>();
                    Parameters1.Add("issystemlock", true);
                    Parameters1.Add("lastupdateddate", DateTime.UtcNow);

                    Update res1 = new Update("galmeliocrm_changeroutemanagerdefinition")
                        .Values(Parameters1)
                        .Where(Exp.Eq("routemanagerdefinitionid", CRMDefInfo.Result.RouteManagerDefinitionId));

                    var result1 = await _repository.ExecuteAsync(arequest, res1);
                    if (result1.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse.CreateErrorResponse("1", result1.Message);
                    }
                    // Success after work was done; the final return covers the case where nothing
                    // was changed.
                    return ActionResponse.CreateSuccessResponse("Stage Change Successful", "");
                }
            }
            return ActionResponse.CreateSuccessResponse("1", "Stage Change Successful.");
        }
    }
}
