/*
 * Saves a route's schedule from the "scheduler" JSON string inside the request object's
 * "RequestObj", then reassigns upcoming schedule rows to new owners. The payload is checked for
 * dates (types 1 and 2) or week entries (type 3), given the default primary key as route id when
 * its own is 0, and handed to the route manager's date-wise or weekday save. Whether or not a
 * scheduler was sent, if the "galmeliocrm_changeroutemanager" doc type exists, each
 * change-route-manager entry of the route rewrites "assignedto" on matching schedule rows. Any
 * failure stops the run with an error response; otherwise the untouched request object and default
 * key are returned.
 */
namespace Galmelio.CRM.Routes.ActionProviders
{
    using static Unibase.Dependency.DependencyConfig;
    using System.Threading.Tasks;
    using Galmelio.CRM.Routes.Managers;
    using Galmelio.CRM.Routes.Requests;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Managers;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Managers;
    using Unibase.Platform.Forms.Infos;
    using System.Linq;
    using Galmelio.CRM.Routes.Infos;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using Unibase.Core.Helpers;

    public class SaveRouteSchedulesPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.CRM.Providers.ActionProviders.SaveRouteSchedulesPostActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "SaveRouteSchedulesPost";
            }
        }

        public string Description
        {
            get
            {
                return "Save Route Schedules Post";
            }
        }

        public UniqueKey UniqueId => Actions.SaveRouteSchedules;

        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj;

            // Throws if "RequestObj" is missing or is not an ExpandoObject, since the cast and
            // indexer run unguarded.
            IDictionary<string, object> req1 = (ExpandoObject)dictObj["RequestObj"];

            string data = "";
            long routeId = 0;
            Requests.RouteSchedule dt = new Requests.RouteSchedule();
            var _routeManager = Resolve<IRouteManager>();
            if (req1.ContainsKey("scheduler"))
            {
                data = req1["scheduler"].ToString();
                dt = JsonHelper.DeserializeJson<Requests.RouteSchedule>(data);

                string errorMsg = "Please Select Days To Schedule Route For The Current Month.";
                ActionResponse<Galmelio.CRM.Routes.Infos.RouteSchedule> res = new ActionResponse<Infos.RouteSchedule>();
                // Types 1 and 2 need at least one date and type 3 at least one week entry; both
                // failures show the same message.
                if ((dt.SchedulerDates == null || dt.SchedulerDates.Count == 0) && (dt.SchedulerType == 1 || dt.SchedulerType == 2))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", errorMsg);
                }
                if ((dt.WeekWise == null || dt.WeekWise.Count == 0) && (dt.SchedulerType == 3))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", errorMsg);
                }

                // A route id of 0 means the payload came without one, so the form's default
                // primary key is used.
                if (dt.RouteId == 0)
                {
                    dt.RouteId = defaultPKValue;
                }

                // Only 1 and 2 take the date-wise save; every other value, including 0, goes to
                // the weekday save.
                if (dt.SchedulerType == 1 || dt.SchedulerType == 2)
                {
                    res = await _routeManager.SaveDateWiseSchedulerAsync(request, dt);
                }
                else
                {
                    res = await _routeManager.saveWeekdaysSchedulerNewAsync(request, dt);
                }
                if (res.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", res.Message);
                }
            }


            var _doctypeManager = Resolve<IDocTypeManager>();
            var doctypeInfo = await _doctypeManager.GetDocTypeAsync(srequest, "galmeliocrm_changeroutemanager");
            if (doctypeInfo.Result != null)
            {
                // This route id is read separately from the scheduler payload's RouteId, falling
                // back to the default key; a non-numeric "routeid" makes Convert.ChangeType throw.
                if (req1.ContainsKey("routeid"))
                {
                    routeId = (long)Convert.ChangeType(req1["routeid"].ToString(), typeof(long));
                }
                else
                {
                    routeId = defaultPKValue;
                }

                var changeRouteManagersInfo = await _routeManager.GetChangeRouteManagersAsync(srequest, routeId);
                if (changeRouteManagersInfo.Result != null && changeRouteManagersInfo.Result.Count > 0)
                {
                    // Schedule ids of routes with a trip to one of their addresses starting today
                    // or later in UTC. The schedule is joined by route id only, so one such trip
                    // puts every schedule of that route in the set and excludes all of them from
                    // the update below.
                    var select = new Select()
                                                .From("galmeliocrm_routeaddresses ra")
                                                .InnerJoin("galmeliocrm_routedefinition r", Exp.EqColumns("r.routedefinitionid", "ra.routeid"))
                                                .InnerJoin("galmeliogpstracking_trips tp", Exp.EqColumns("tp.toaddressid", "ra.contactaddressid"))
                                                .InnerJoin("galmeliocrm_routeschedule rs", Exp.EqColumns("rs.routeid", "r.routedefinitionid"))
                                                .Columns("rs.routescheduleid")
                                                .Where(Exp.Ge("tp.startdate", DateTime.UtcNow.Date));

                    // Entries are applied in list order, so where two date ranges overlap the
                    // later entry's DSR ends up assigned.
                    for (int i = 0; i < changeRouteManagersInfo.Result.Count; i++)
                    {
                        var cmi = changeRouteManagersInfo.Result[i];
                        long RouteNewDSRId = cmi.NewDSRId;
                        Dictionary<string, object> Parameters2 = new Dictionary<string, object>();
                        Parameters2.Add("assignedto", RouteNewDSRId);
                        Parameters2.Add("lastupdateddate", DateTime.UtcNow);
                        var exp = Exp.Eq("routeid", routeId);
                        // The two bounds on scheduledate get their own parameter names, and the
                        // third bound keeps rows before today unchanged: for a range from last
                        // week to next week only rows from today onward are reassigned.
                        exp &= Exp.Ge("scheduledate", cmi.FromDate, "scheduledate1");
                        exp &= Exp.Le("scheduledate", cmi.ToDate, "scheduledate2");
                        exp &= Exp.Ge("scheduledate", DateTime.UtcNow.Date);
                        exp &= !Exp.InQuery("routescheduleid", select);
                        var res = new Update("galmeliocrm_routeschedule")
                                .Values(Parameters2)
                                .Where(exp);
                        // Returns at the first failing update, so later entries are not processed.
                        var result = await _repository.ExecuteAsync(request, res);
                        if (result.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message);
                        }
                    }
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
           Actions.ChangeSchedulerType
        };
    }
}
