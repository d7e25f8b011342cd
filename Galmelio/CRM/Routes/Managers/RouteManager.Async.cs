/*
 * Manages route definitions, their per-day schedule rows, route addresses and GPS check-in trips.
 * Each scheduling entry point first calls DeleteNewSchedulesAsync to clear the route's schedules
 * from today on. It then turns its input into day numbers of the current month and, for each date
 * with no schedule for the assignee, calls SaveScheduleAsync, which inserts the row and adds
 * followers in a transaction. SavingDatesByReConfigureAll does the same for every active route
 * from its stored scheduler string. The Get*Async helpers AND a condition onto the request's
 * existing filter, so a reused request accumulates conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Core.Helpers.AutoComplete;
using Galmelio.CRM.Routes.Entities;
using Galmelio.CRM.Routes.Infos;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Publish.Infos.Routes;
using RouteScheduleRequest = Galmelio.CRM.Routes.Requests.RouteSchedule;
using RouteGpsTrackingRequest = Galmelio.CRM.Routes.Requests.RouteGpsTracking;
using ChangeRouteManagerRequest = Galmelio.CRM.Routes.Requests.ChangeRouteManager;
using FollowerRequest = Unibase.Platform.Forms.Requests.Follower;

namespace Galmelio.CRM.Routes.Managers
{
    internal class RouteManager : BaseManager, IRouteManager, IManager
    {
        /// <summary>
        /// Used by SavingDatesByReConfigureAll to record routes whose stored scheduler string did
        /// not fit their scheduler type; created once per manager instance in the constructor.
        /// </summary>
        private readonly Unibase.Core.Loggers.ApiLogger _apiLogger;

        public RouteManager()
        {
            _apiLogger = new Unibase.Core.Loggers.ApiLogger();
        }

        //save date schedules
        [ActionMethod(ApiName = "save route", AppName = "crm", Description = "save route", UniqueName = "Galmelio_Platform_Crm_RoutesDefinitions_App_RoutesDefinitions_CreateForm", MethodName = "saveroute", ModuleName = "routes", PackageName = "galmelio", ParamName1 = "date", ParamName2 = "routeid")]
        public async Task<ActionResponse> SaverouteAsync(ActionRequest request, string date, long routeid)
        {
            // Stores the date argument as the route definition's schedulerdate exactly as
            // received, replacing the whole stored value rather than appending to it, so the
            // caller must send the full pipe-delimited list it wants kept. No schedule rows are
            // created here.
            var srequest = SelectRequest.FromRequest(request);
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            var routedata = await GetRouetByIdAsync(srequest, routeid);
            var routeParameter = new Dictionary<string, object>();
            routeParameter.Add("schedulerdate", date);
            Update query = new Update("galmeliocrm_routedefinition").Values(routeParameter).Where(Exp.Eq("routedefinitionid", routeid));
            await _repository.ExecuteAsync(request, query);
            return ActionResponse.CreateSuccessResponse("Date Saved Successfully", true);
        }

        //get route info by route id
        public async Task<SelectResponse<Route>> GetRouetByIdAsync(SelectRequest srequest, long routeid)
        {
            // Reads whatever filter the caller already set, ANDs the route definition id onto it
            // and writes it back, so the passed request is modified and keeps this condition for
            // any later query made with it.
            var exp = srequest.Filter();
            exp &= Exp.Eq(Route.Property.RouteDefinitionId.ToString(), routeid);
            srequest.Filter(exp);
            return await GetSingleAsync<Route>(srequest);
        }

        //delete route
        [ActionMethod(ApiName = "delete route", AppName = "crm", Description = "delete route", UniqueName = "Galmelio_Platform_Crm_RoutesDefinitions_AppConfiguration_DeleteRoutesDefinitions", MethodName = "deleteroute", ModuleName = "routes", PackageName = "galmelio", ParamName1 = "date", ParamName2 = "routeid")]
        public async Task<ActionResponse> DeleteRouteAsync(ActionRequest request, string date, long routeid)
        {
            var identity = request.Identity;
            var srequest = SelectRequest.FromRequest(request);
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            var routedata = await GetRouetByIdAsync(srequest, routeid);
            List<string> strListDates = new List<string>();
            // Splitting the stored "|5||12|" form on '|' yields empty strings around and between
            // the numbers; the loop keeps only the non-empty ones, here "5" and "12". A null
            // SchedulerDate makes Split throw.
            var dates = routedata.Result.SchedulerDate.Split('|');
            foreach (var findDates in dates)
            {
                if (findDates != "")
                {
                    strListDates.Add(findDates);
                }
            }

            var csvlist = new List<string>(strListDates);
            // Removes only the first entry equal to the date text, so a duplicated day stays once.
            // Matching is exact string comparison, so "05" does not remove "5".
            csvlist.Remove(date.ToString());
            // The value is rebuilt from null so each remaining day is wrapped as "|d|", giving
            // "|12|" after removing "5" from "|5||12|". When no days remain the string stays null
            // and null is written to schedulerdate.
            routedata.Result.SchedulerDate = null;
            foreach (var ScheduleDates in csvlist)
            {
                routedata.Result.SchedulerDate += "|" + ScheduleDates + "|";
            }
            var routeParameter = new Dictionary<string, object>();
            routeParameter.Add("schedulerdate", routedata.Result.SchedulerDate);
            Update query = new Update("galmeliocrm_routedefinition").Values(routeParameter).Where(Exp.Eq("routedefinitionid", routeid));
            await _repository.ExecuteAsync(request, query);

            return ActionResponse.CreateSuccessResponse("deleted", null);
        }

        //save weekday's schedule
        public async Task<ActionResponse<RouteSchedule>> saveWeekdaysSchedulerNewAsync(ActionRequest arequest, RouteScheduleRequest model)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);

            // Schedules from today onward are cleared first, so the inserts below rebuild the rest
            // of the month from the new selection; earlier days of the month keep their rows. A
            // failed delete stops the method before any insert.
            var dresult = await DeleteNewSchedulesAsync(arequest, model.RouteId, DateOnly.FromDateTime(DateTime.Today));
            if (dresult.Status == ResponseStatus.Error)
            {
                return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Route Date Delete failed");
            }
            // An empty WeekWise list only clears the route's upcoming schedules and still counts
            // as success.
            if (model.WeekWise.Count == 0)
            {
                return ActionResponse<RouteSchedule>.CreateSuccessResponse("Schedule Date Remove Successfully", null);
            }

            // Each WeekWise entry is a day-of-month number held as text; Convert.ToInt32 throws
            // FormatException on non-numeric text such as "Mon", and nothing here catches it.
            int[] arr = new int[model.WeekWise.Count];
            int i = 0;
            foreach (string Day in model.WeekWise)
            {
                arr[i] = Convert.ToInt32(Day);
                i++;
            }
            // Days become dates of the current month. A day past the month's end, such as 31 in a
            // 30-day month, makes GetDateListAsync throw.
            var Weeklist = GetDateListAsync(arr);
            ActionResponse<RouteSchedule> result = await GenerateWeekDatesNewAsync(Weeklist, model.WeekWise, arequest, model);
            if (result.Status == ResponseStatus.Success)
            {
                return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route Refreshed Successfully", null);
            }
            else
            {
                return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Refresh failed");
            }
        }

        public async Task<ActionResponse<RouteSchedule>> GenerateWeekDatesNewAsync(Dictionary<string, DateTime> DateList, List<string> WeekDays, ActionRequest request, RouteScheduleRequest model)
        {
            // Walks every entry of DateList and inserts a schedule for each date the route does
            // not already have for model.AssignedTo. The same srequest is reused, but each pass
            // replaces its filter with a freshly built date and assignee expression before
            // GetSchedulesAsync appends the route id, so conditions do not pile up across dates.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Info is one request object reused for every insert. Each pass overwrites its date,
            // assignee, route and status, and its RouteScheduleId is left as constructed.
            RouteScheduleRequest Info = new RouteScheduleRequest();

            int count = model.WeekWise.Count;
            if (count >= 0)
            {
                List<string> weekdays = new List<string>();
                foreach (var dates in DateList)
                {
                    DateTime date = dates.Value;

                    var exp = Exp.Eq(RouteSchedule.Property.ScheduleDate.ToString(), date);
                    exp &= Exp.Eq(RouteSchedule.Property.AssignedTo.ToString(), model.AssignedTo);
                    srequest.Filter(exp);
                    var routeSchedulerList = await GetSchedulesAsync(srequest, model.RouteId);
                    if (routeSchedulerList.Result == null || routeSchedulerList.Result.Count == 0)
                    {
                        Info.ScheduleDate = date;
                        Info.AssignedTo = model.AssignedTo;
                        Info.RouteId = model.RouteId;
                        Info.StatusId = 1;
                        var ResultData = await SaveScheduleAsync(request, Info);
                    }
                }
            }
            // The individual save results are not checked; the method reports success whatever
            // they returned.
            return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route updated successfully", null);
        }

        //save date wise schedule
        [ActionMethod(ApiName = "save datewise scheduler", AppName = "crm", Description = "savedatewisescheduler", UniqueName = "unibase_transact_savedatewisescheduler_save", MethodName = "savedatewisescheduler", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse<RouteSchedule>> SaveDateWiseSchedulerAsync(ActionRequest arequest, RouteScheduleRequest model)
        {
            try
            {
                // Clears from today first. The loop below only recreates days from today to month
                // end, so earlier days of the month are left as they were.
                var dresult = await DeleteNewSchedulesAsync(arequest, model.RouteId, DateOnly.FromDateTime(DateTime.Today));
                if (dresult.Status == ResponseStatus.Error)
                {
                    return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Route Date Delete failed");
                }
                // An empty SchedulerDates list only clears and reports "Schedule Date Remove".
                if (model.SchedulerDates.Count > 0)
                {
                    foreach (var selectDate in model.SchedulerDates)
                    {
                        var now = DateTime.Now;
                        int TotalDays = DateTime.DaysInMonth(now.Year, now.Month);
                        DateTime ScheduledDate = DateTime.Today;
                        // Keeps a day only if it exists in the current month and is not before
                        // today. Example on the 10th of a 30-day month: "5" is skipped as past,
                        // "10" and "30" are kept, and "31" is skipped. int.Parse throws on empty
                        // or non-numeric entries, and the catch rethrows it.
                        if (int.Parse(selectDate) <= TotalDays && !(int.Parse(selectDate) < DateTime.Today.Day))
                        {
                            // The date is built at midnight with DateTimeKind.Utc from the local
                            // year and month and the chosen day.
                            ScheduledDate = new DateTime(now.Year, now.Month, Convert.ToInt32(selectDate), 00, 00, 00, DateTimeKind.Utc);
                        }
                        else
                        {
                            continue;
                        }
                        var srequest = SelectRequest.FromRequest(arequest);
                        var exp = Exp.Eq(RouteSchedule.Property.ScheduleDate.ToString(), ScheduledDate);
                        exp &= Exp.Eq(RouteSchedule.Property.AssignedTo.ToString(), model.AssignedTo);
                        srequest.Filter(exp);
                        // A route already scheduled on that date for the same assignee is skipped,
                        // so repeated calls do not duplicate rows.
                        var routeSchedulerList = await GetSchedulesAsync(srequest, model.RouteId);
                        if (routeSchedulerList.Result == null || routeSchedulerList.Result.Count == 0)
                        {
                            RouteScheduleRequest rsRequest = new RouteScheduleRequest();
                            // RouteScheduleId 0 sends SaveScheduleAsync down its insert path.
                            rsRequest.RouteScheduleId = 0;
                            rsRequest.RouteId = model.RouteId;
                            rsRequest.ScheduleDate = ScheduledDate;
                            rsRequest.AssignedTo = model.AssignedTo;
                            rsRequest.StatusId = 1;

                            await SaveScheduleAsync(arequest, rsRequest);
                        }
                    }
                    return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route Refreshed successfully", null);
                }
                return ActionResponse<RouteSchedule>.CreateSuccessResponse("Schedule Date Remove successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //delete route schedules
        public async Task<ActionResponse<RouteSchedule>> DeleteNewSchedulesAsync(ActionRequest arequest, long routeId, DateOnly minDate)
        {
            // The work runs in a transaction taken from the action request. Commit and rollback
            // happen here only when requestTrans.StartedLocal is true; otherwise they are left to
            // the code that opened it.
            using (var requestTrans = await arequest.BeginTransactionAsync("DeleteNewSchedulesAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 304))
            {
                SelectRequest srequest = SelectRequest.FromRequest(arequest);
                try
                {
                    var exp = srequest.Filter();
                    // Selects the route's schedules dated on or after minDate. Callers pass today,
                    // so past schedules are not touched.
                    exp &= Exp.Ge(RouteSchedule.Property.ScheduleDate.ToString(), minDate);
                    srequest.Filter(exp);
                    var routeSchedulerList = await GetSchedulesAsync(srequest, routeId);

                    if (routeSchedulerList.Result.Count != 0)
                    {
                        foreach (var routeSchedule in routeSchedulerList.Result)
                        {
                            // A schedule dated exactly minDate is deleted only if the count query
                            // finds no trip to any of the route's addresses created after minDate,
                            // so one trip already created today keeps today's schedule. Later
                            // dates are deleted without that check.
                            if (DateOnly.FromDateTime(routeSchedule.ScheduleDate) == minDate)
                            {
                                // Joins route addresses to trips by destination address and to
                                // this schedule through its route, then counts the matching trips.
                                Select selectStd = new Select()
                                .From("galmeliocrm_routeaddresses ra")
                                .InnerJoin("galmeliocrm_routedefinition r", Exp.EqColumns("r.routedefinitionid", "ra.routeid"))
                                .InnerJoin("galmeliogpstracking_trips tp", Exp.EqColumns("tp.toaddressid", "ra.contactaddressid"))
                                .InnerJoin("galmeliocrm_routeschedule rs", Exp.EqColumns("rs.routeid", "r.routedefinitionid"))
                                .SelectCount()
                                .Where("rs.routescheduleid", routeSchedule.RouteScheduleId)
                                .Where(Exp.Gt("tp.createddate", minDate));
                                var Count = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(srequest), selectStd.ToString(), Unibase.Data.Enums.InstructionType.Text, selectStd.GetParameters(SqlDialect.Default()));

                                if (Count == 0)
                                {
                                    await DeleteScheduleAsync(arequest, routeSchedule.RouteScheduleId);
                                }
                            }
                            else
                            {
                                await DeleteScheduleAsync(arequest, routeSchedule.RouteScheduleId);
                            }
                        }

                    }
                    if (requestTrans.StartedLocal) await srequest.CommitTransactionAsync("DeleteNewSchedulesAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 341);
                    return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route Date Deleted successfully", null);
                }
                catch (Exception ex)
                {
                    if (requestTrans.StartedLocal) await srequest.RollbackTransactionAsync("DeleteNewSchedulesAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 346);
                    // Errors are returned as a "417" response rather than thrown. Callers check
                    // Status and stop before rebuilding.
                    return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Route Delete failed : " + ex.Message);
                }
            }

        }

        public async Task<ActionResponse<RouteSchedule>> DeleteScheduleAsync(ActionRequest srequest, long RouteScheduleId)
        {
            bool isNewEntity = true;
            var request = SelectRequest.FromRequest(srequest);

            List<Parameter> parameter = new List<Parameter>();
            parameter.Add(new Parameter("@PkId", RouteScheduleId));

            ConnectionInfo connection = GetConnectionAsync(srequest);
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            var routedata = await GetRouetByIdAsync(request, RouteScheduleId);
            // Deletes the row only when its scheduledate has the same month number as the
            // database's current date. to_char with 'mm' ignores the year, so on any day in March
            // a March schedule is deleted and an April one is kept, and the method still reports
            // success.
            var query = "delete from  galmeliocrm_routeschedule " +
                    " where to_char(scheduledate,'mm')=to_char(current_date,'mm') and routescheduleId=" + RouteScheduleId.ToString();

            await dbcon.ExecuteAsync(GetConnectionAsync(request), query, Unibase.Data.Enums.InstructionType.Text);

            return ActionResponse<RouteSchedule>.CreateSuccessResponse("Deleted successfully", null);
        }
        /// <summary>
        /// Gives statusid 3 to every schedule of the route and then to every address of the route.
        /// A failure on the first update returns before the addresses are touched, and either
        /// failure is returned as error code "1" with the repository's message.
        /// </summary>
        [ActionMethod(ApiName = "inactive route schedules", AppName = "crm", Description = "inactive route schedules", UniqueName = "galmelio_crm_routes_inactiverouteschedules", MethodName = "inactiverouteschedules", ParamName1 = "routeid", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse<RouteSchedule>> InActiveRouteSchedulesAsync(ActionRequest request,long RouteId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var RouteScheduleParameter = new Dictionary<string, object>();
            RouteScheduleParameter.Add("statusid", 3);
            Update res = new Update("galmeliocrm_routeschedule").Values(RouteScheduleParameter).Where(Exp.Eq("routeid", RouteId));
            var result = await _repository.ExecuteAsync(request, res);
            if (result.Status == ResponseStatus.Error)
            {
                return ActionResponse<RouteSchedule>.CreateErrorResponse("1", result.Message);
            }
            var RouteAddressParameter = new Dictionary<string, object>();
            RouteAddressParameter.Add("statusid", 3);
            Update RouteAddr_res = new Update("galmeliocrm_routeaddresses").Values(RouteAddressParameter).Where(Exp.Eq("routeid", RouteId));
            var RouteAddr_result = await _repository.ExecuteAsync(request, RouteAddr_res);
            if (RouteAddr_result.Status == ResponseStatus.Error)
            {
                return ActionResponse<RouteSchedule>.CreateErrorResponse("1", RouteAddr_result.Message);
            }
            return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route Schedules InActivated Successfully", null);
        }
        /// <summary>
        /// Writes one log row through the sp_saverouteslog procedure. It passes the log type,
        /// route, previous value and reference id as given, plus the caller's user id as creator,
        /// and returns the procedure's error message under code "1".
        /// </summary>
        [ActionMethod(ApiName = "save routes log", AppName = "crm", Description = "save routes log", UniqueName = "galmelio_crm_routes_saverouteslog", MethodName = "saverouteslog", ParamName1 = "routeid", ParamName2 = "logtypeid", ParamName3 = "oldvalue", ParamName4 = "refid", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveRoutesLog(ActionRequest request, long RouteId, int LogTypeId, string OldValue, long RefId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<Parameter> parameters = new List<Parameter>();

            parameters.Add(new Parameter("p_logtypeid", LogTypeId));
            parameters.Add(new Parameter("p_routeid", RouteId));
            parameters.Add(new Parameter("p_oldvalue", OldValue));
            parameters.Add(new Parameter("p_refid", RefId));
            parameters.Add(new Parameter("p_createdby", srequest.Identity.UserId));
            ActionResponse proc_result = await _repository.ExecuteProcedureAsync(request, "sp_saverouteslog", parameters);
            if (proc_result.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("1", proc_result.Message);
            }
            return ActionResponse.CreateSuccessResponse("Routes Log Saved Successfully", null);
        }
        public async Task<SelectResponse<ChangeRouteManagerDefinition>>
        GetChangeRouteManagerDefinitionAsync(SelectRequest srequest, long routeManagerDefinitionId)
        {
            // Narrows the caller's filter in place by RouteManagerDefinitionId and returns a
            // single definition.
            var exp = srequest.Filter();
            exp &= Exp.Eq(ChangeRouteManagerDefinition.Property.RouteManagerDefinitionId.ToString(), routeManagerDefinitionId);
            srequest.Filter(exp);
            return await GetSingleAsync<ChangeRouteManagerDefinition>(srequest);
        }

        public async Task<SelectResponse<ChangeRouteManagerDefinition>> GetChangeRouteManagerDefinitionByGuidAsync(SelectRequest srequest, string VersionGuid)
        {
            // Same pattern as the id lookup, but matched on the VersionGuid string.
            var exp = srequest.Filter();
            exp &= Exp.Eq(ChangeRouteManagerDefinition.Property.VersionGuid.ToString(), VersionGuid);
            srequest.Filter(exp);
            return await GetSingleAsync<ChangeRouteManagerDefinition>(srequest);
        }

        public async Task<SelectResponse<List<ChangeRouteManager>>> GetChangeRouteManagersAsync(SelectRequest srequest, long RouteId)
        {
            // Lists change-route-manager entries whose definition type id is 2 and whose RefId is
            // this route.
            var exp = srequest.Filter();
            exp &= Exp.Eq(ChangeRouteManager.Property.RouteManagerDefinitionTypeId.ToString(), 2);
            exp &= Exp.Eq(ChangeRouteManager.Property.RefId.ToString(), RouteId);
            srequest.Filter(exp);
            return await GetListAsync<ChangeRouteManager>(srequest);
        }
        public async Task<SelectResponse<List<RouteSchedule>>> GetSchedulesAsync(SelectRequest srequest, long routeid)
        {
            // The schedule queries in this class go through here. Callers set a date and assignee
            // filter first and this adds the route id, so the result is that route's schedules
            // meeting those conditions, possibly an empty list.
            var exp = srequest.Filter();
            exp &= Exp.Eq(RouteSchedule.Property.RouteId.ToString(), routeid);
            srequest.Filter(exp);
            return await GetListAsync<RouteSchedule>(srequest);
        }
        public async Task<SelectResponse<RouteSchedule>> GetScheduleAsync(SelectRequest request, long RouteScheduleId)
        {
            // Compares the value passed in against the schedule's RouteId column and returns one
            // match.
            var exp = request.Filter();
            exp &= Exp.Eq(RouteSchedule.Property.RouteId.ToString(), RouteScheduleId);
            request.Filter(exp);
            return await GetSingleAsync<RouteSchedule>(request);
        }
        public async Task<ActionResponse<RouteSchedule>> SaveScheduleAsync(ActionRequest request, RouteScheduleRequest obj)
        {
            var identity = request.Identity;
            RouteScheduleEntity entity;
            // Runs inside a transaction that is committed or rolled back here only if this call
            // opened it. When the request already carries one, the schedule and follower writes
            // join it.
            using (var requestTrans = await request.BeginTransactionAsync("SaveScheduleAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 484))
            {
                // Id 0 means insert. Any other id loads the stored entity, so the assignments
                // below update it.
                if (obj.RouteScheduleId == 0)
                {
                    entity = new RouteScheduleEntity()
                    {
                        __IsNewEntity = true,
                    };
                }
                else // get the existing record
                {
                    var srequest = SelectRequest.FromRequest(request);
                    entity = await _repository.GetAsync<RouteScheduleEntity>(srequest, obj.RouteScheduleId);
                }
                var arequest = SelectRequest.FromRequest(request);
                IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
                // Looks up the routes app installation to stamp installedappid on the row. If the
                // app is not installed, the id stays 0.
                var routesinstalledresult = await appmanager.GetInstalledAppAsync(arequest, "Galmelio_Platform_Crm_Routes_App_Routes");
                long installedappid = 0;
                if (routesinstalledresult.Result != null)
                {
                    installedappid = routesinstalledresult.Result.InstalledAppId;
                }
                bool IsRouteScheduleExists = false;
                string RouteSchedule_VersionGuid = "";
                long RouteSchedule_Id = 0;
                // For inserts, the code first looks for a row with the same route, assignee and
                // date. If one is found, its id and VersionGuid are reused and no new row is
                // saved, so a repeated insert does not create a second row.
                if (obj.RouteScheduleId == 0)
                {
                    var exp = Exp.Eq(RouteSchedule.Property.RouteId.ToString(), obj.RouteId);
                    exp &= Exp.Eq(RouteSchedule.Property.AssignedTo.ToString(), obj.AssignedTo);
                    exp &= Exp.Eq(RouteSchedule.Property.ScheduleDate.ToString(), obj.ScheduleDate);
                    arequest.Filter(exp);
                    var rs_info = await GetSingleAsync<RouteSchedule>(arequest);
                    if (rs_info.Result != null)
                    {
                        IsRouteScheduleExists = true;
                        RouteSchedule_Id = rs_info.Result.RouteScheduleId;
                        RouteSchedule_VersionGuid = rs_info.Result.VersionGuid;
                    }
                }
                // Updates with a non-zero id always reach this save, as do inserts that found no
                // matching row.
                if (!IsRouteScheduleExists)
                {
                    entity.__Id = obj.RouteScheduleId;
                    entity.routeid = obj.RouteId;
                    entity.scheduledate = obj.ScheduleDate;
                    entity.assignedto = obj.AssignedTo;
                    entity.installedappid = installedappid;
                    var response = await _repository.SaveAsync(request, entity);
                    // The saved row's generated id and version guid feed the follower record
                    // below.
                    RouteSchedule_Id = response.Result.__Id;
                    RouteSchedule_VersionGuid = response.Result.versionguid;
                }

                // A system-generated follower record links the schedule, by id and version guid,
                // to the current user and, if different, the assignee. Example: user 7 assigning
                // to user 9 gives ContactIds "7,9", and user 9 assigning to self gives "9".
                IFollowerManager followermanager = DependencyConfig.Resolve<IFollowerManager>();
                FollowerRequest followerrequest = new FollowerRequest();
                followerrequest.IsSystemGenerated = true;
                followerrequest.UserId = request.Identity.UserId;
                followerrequest.FollowId = RouteSchedule_Id;
                followerrequest.RefGuid = RouteSchedule_VersionGuid;
                followerrequest.ContactIds = request.Identity.UserId.ToString();
                if (request.Identity.UserId != obj.AssignedTo)
                followerrequest.ContactIds += "," + obj.AssignedTo.ToString();
                var followerResponse = await followermanager.SaveFollowerAsync(request, followerrequest);
                // A follower failure also rolls back the schedule write when this call owns the
                // transaction, and is returned as error code "404".
                if (followerResponse.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync("SaveScheduleAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 552);
                    return ActionResponse<RouteSchedule>.CreateErrorResponse("404", followerResponse.Message);
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveScheduleAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 555);

                return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route Schedule updated successfully", null);
            }
        }
        /// <summary>
        /// Maps each day number to that day's date at midnight in the current month, keyed by the
        /// number as text; {1, 7} gives "1" for the 1st and "7" for the 7th. A day below 1 or past
        /// the month's end throws ArgumentOutOfRangeException, and a repeated day throws
        /// ArgumentException on Add. Runs synchronously.
        /// </summary>
        public Dictionary<string, DateTime> GetDateListAsync(int[] array)
        {
            try
            {

                Dictionary<string, DateTime> Yearweek = new Dictionary<string, DateTime>();
                for (int i = 0; i < array.Length; i++)
                {
                    DateTime resultDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Convert.ToInt32(array[i]));

                    var value = resultDate.DayOfWeek.ToString();
                    var key = Convert.ToInt32(array[i].ToString()).ToString();
                    Yearweek.Add(key, resultDate);
                }
                return Yearweek;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //save week wise schedule
        [ActionMethod(ApiName = "save week wise scheduler", AppName = "crm", Description = "saveweekwisescheduler", UniqueName = "unibase_transact_saveweekwisescheduler_save", MethodName = "saveweekwisescheduler", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse<RouteSchedule>> SaveweekwiseschedulerAsync(ActionRequest request, RouteScheduleRequest model)
        {
            try
            {
                ActionResponse<RouteSchedule> result = null;
                SelectRequest srequest = SelectRequest.FromRequest(request);
                // The deletion below runs on a new ActionRequest that carries only the caller's
                // identity, not on the incoming request itself.
                ActionRequest arequest = new ActionRequest()
                {
                    Identity = request.Identity
                };

                var dresult = await DeleteNewSchedulesAsync(arequest, model.RouteId, DateOnly.FromDateTime(DateTime.Today));
                if (dresult.Status == ResponseStatus.Error)
                {
                    return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Route Date Delete failed");
                }
                // When all five week lists are empty, the call only clears upcoming schedules.
                if (!(model.FirstWeek.Count <= 0 && model.SecondWeek.Count <= 0 && model.ThirdWeek.Count <= 0 && model.FourthWeek.Count <= 0 && model.FifthWeek.Count <= 0))
                {

                    // Each week list is paired with a fixed block of month days: 1–7, 8–14, 15–21,
                    // 22–28 and 29–31. GenerateScheduleDateAsync then picks the date inside the
                    // block whose weekday matches each selected entry.
                    if (model.FirstWeek.Count > 0)
                    {
                        Dictionary<string, DateTime> firstweeklist = new Dictionary<string, DateTime>();
                        int[] arr = new int[] { 1, 2, 3, 4, 5, 6, 7 };
                        firstweeklist = GetDateListAsync(arr);
                        result = await GenerateScheduleDateAsync(firstweeklist, model.FirstWeek, request, model);
                    }
                    if (model.SecondWeek.Count > 0)
                    {
                        Dictionary<string, DateTime> secondWeeklist = new Dictionary<string, DateTime>();
                        int[] arr = new int[] { 8, 9, 10, 11, 12, 13, 14 };
                        secondWeeklist = GetDateListAsync(arr);
                        result = await GenerateScheduleDateAsync(secondWeeklist, model.SecondWeek, request, model);
                    }
                    if (model.ThirdWeek.Count > 0)
                    {
                        Dictionary<string, DateTime> thirdWeeklist = new Dictionary<string, DateTime>();
                        int[] arr = new int[] { 15, 16, 17, 18, 19, 20, 21 };
                        thirdWeeklist = GetDateListAsync(arr);
                        result = await GenerateScheduleDateAsync(thirdWeeklist, model.ThirdWeek, request, model);
                    }
                    if (model.FourthWeek.Count > 0)
                    {
                        Dictionary<string, DateTime> fourthWeeklist = new Dictionary<string, DateTime>();
                        int[] arr = new int[] { 22, 23, 24, 25, 26, 27, 28 };
                        fourthWeeklist = GetDateListAsync(arr);
                        result = await GenerateScheduleDateAsync(fourthWeeklist, model.FourthWeek, request, model);
                    }
                    if (model.FifthWeek.Count > 0)
                    {
                        Dictionary<string, DateTime> FifthWeeklist = new Dictionary<string, DateTime>();
                        // In a month shorter than 31 days this block asks for a day that does not
                        // exist, such as 31 in June or 29 in a non-leap February, so
                        // GetDateListAsync throws and the catch rethrows.
                        int[] arr = new int[] { 29, 30, 31 };
                        FifthWeeklist = GetDateListAsync(arr);
                        result = await GenerateScheduleDateAsync(FifthWeeklist, model.FifthWeek, request, model);
                    }
                    // result holds only the response of the last block processed.
                    // GenerateScheduleDateAsync either returns success or throws, so reaching this
                    // check means success.
                    if (result.Status == ResponseStatus.Success)
                    {
                        return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route Refreshed Successfully", null);
                    }
                    else
                    {
                        return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Refresh failed");

                    }
                }
                else
                {
                    return ActionResponse<RouteSchedule>.CreateSuccessResponse("Schedule Date Remove Successfully", null);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //save weekday's schedule
        [ActionMethod(ApiName = "save week wise scheduler", AppName = "crm", Description = "saveweekwisescheduler", UniqueName = "unibase_transact_saveweekdayscheduler_save", MethodName = "saveweekdaysscheduler", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse<RouteSchedule>> saveWeekdaysScheduler(ActionRequest request, RouteScheduleRequest model)
        {
            try
            {
                // Same flow as saveWeekdaysSchedulerNewAsync, except that deletion runs on a new
                // identity-only ActionRequest and the inserts go through GenerateWeekDatesAsync,
                // which builds a fresh request per date.
                var srequest = SelectRequest.FromRequest(request);
                ActionRequest arequest = new ActionRequest()
                {
                    Identity = request.Identity
                };

                var dresult = await DeleteNewSchedulesAsync(arequest, model.RouteId, DateOnly.FromDateTime(DateTime.Today));
                if (dresult.Status == ResponseStatus.Error)
                {
                    return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Route Date Delete failed");
                }
                if (model.WeekWise.Count == 0)
                {
                    return ActionResponse<RouteSchedule>.CreateSuccessResponse("Schedule Date Remove Successfully", null);
                }

                int[] arr = new int[model.WeekWise.Count];
                int i = 0;
                foreach (string Day in model.WeekWise)
                {
                    arr[i] = Convert.ToInt32(Day);
                    i++;
                }
                var Weeklist = GetDateListAsync(arr);
                ActionResponse<RouteSchedule> result = await GenerateWeekDatesAsync(Weeklist, model.WeekWise, request, model);
                if (result.Status == ResponseStatus.Success)
                {
                    return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route Refreshed Successfully", null);
                }
                else
                {
                    return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Refresh failed");

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ActionResponse<RouteSchedule>> GenerateScheduleDateAsync(Dictionary<string, DateTime> DateList, List<string> WeekDays, ActionRequest request, RouteScheduleRequest model)
        {
            try
            {
                // Re-keys the block's dates by weekday name so that a selection can be mapped to a
                // date. A block of seven consecutive days has seven distinct names. The 29–31
                // block has only three, so a selection naming any other weekday throws
                // KeyNotFoundException below.
                DateList = DateList.Values.ToDictionary(d => d.DayOfWeek.ToString());

                SelectRequest srequest = SelectRequest.FromRequest(request);
                ActionRequest arequest = new ActionRequest()
                {
                    Identity = request.Identity
                };
                RouteScheduleRequest Info = new RouteScheduleRequest();
                ActionRequest aarequest = new ActionRequest()
                {
                    Identity = srequest.Identity
                };
                SelectRequest ssrequest = new SelectRequest(null)
                {
                    Identity = srequest.Identity
                };
                DateTime ScheduleDate = DateTime.Today;
                // Each entry's value modulo 7 picks a weekday: remainder 1 gives Sunday, 2 Monday
                // and so on, and 0 gives Saturday. Example: in a block of the 8th–14th where the
                // 8th is a Wednesday, entry "9" gives Monday, so the date is the 13th.
                for (var j = 0; j < WeekDays.Count; j++)
                {
                    if (WeekDays[j] != "")
                    {
                        // An entry outside "1"–"31" matches no case and leaves ScheduleDate at the
                        // previous entry's date, or at today for the first entry.
                        switch (WeekDays[j])
                        {
                            case "1":
                            case "8":
                            case "15":
                            case "22":
                            case "29":
                                ScheduleDate = DateList["Sunday"];
                                break;
                            case "2":
                            case "9":
                            case "16":
                            case "23":
                            case "30":
                                ScheduleDate = DateList["Monday"];
                                break;
                            case "3":
                            case "10":
                            case "17":
                            case "24":
                            case "31":
                                ScheduleDate = DateList["Tuesday"];
                                break;
                            case "4":
                            case "11":
                            case "18":
                            case "25":
                                ScheduleDate = DateList["Wednesday"];
                                break;
                            case "5":
                            case "12":
                            case "19":
                            case "26":
                                ScheduleDate = DateList["Thursday"];
                                break;
                            case "6":
                            case "13":
                            case "20":
                            case "27":
                                ScheduleDate = DateList["Friday"];
                                break;
                            case "7":
                            case "14":
                            case "21":
                            case "28":
                                ScheduleDate = DateList["Saturday"];
                                break;
                        }

                        // When the model names an existing schedule, its stored values are loaded
                        // into Info. The assignments that follow replace date, assignee and route
                        // with this selection and the model, so only those values are saved.
                        if (model.RouteScheduleId == 0)
                        {
                            Info.RouteScheduleId = 0;
                            var RouteInfo = await GetRouetByIdAsync(srequest, model.RouteId);
                        }
                        else
                        {
                            var info = await GetScheduleAsync(srequest, model.RouteScheduleId);
                            Info.ScheduleDate = info.Result.ScheduleDate;
                            Info.AssignedTo = info.Result.AssignedTo;
                            Info.RouteId = info.Result.RouteId;
                        }
                        Info.ScheduleDate = ScheduleDate;
                        Info.AssignedTo = model.AssignedTo;
                        Info.RouteId = model.RouteId;
                        Info.StatusId = 1;

                        // Existence is checked per route, date and assignee on a fresh request
                        // built from the identity-only ActionRequest, so no filter from earlier
                        // entries carries over.
                        SelectRequest srequest1 = SelectRequest.FromRequest(arequest);
                        var exp = Exp.Eq(RouteSchedule.Property.ScheduleDate.ToString(), ScheduleDate);
                        exp &= Exp.Eq(RouteSchedule.Property.AssignedTo.ToString(), model.AssignedTo);
                        srequest1.Filter(exp);
                        var routeSchedulerList = await GetSchedulesAsync(srequest1, model.RouteId);
                        if (routeSchedulerList.Result == null || routeSchedulerList.Result.Count == 0)
                        {
                            ActionRequest arequest1 = new ActionRequest()
                            {
                                Identity = request.Identity
                            };

                            var ResultData = await SaveScheduleAsync(arequest1, Info);
                        }
                    }
                }
                return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route updated successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        public async Task<ActionResponse<RouteSchedule>> GenerateWeekDatesAsync(Dictionary<string, DateTime> DateList, List<string> WeekDays, ActionRequest request, RouteScheduleRequest model)
        {
            try
            {

                // Same insert-if-missing loop as GenerateWeekDatesNewAsync, but each date gets its
                // own SelectRequest and each save its own identity-only ActionRequest. Nothing
                // from the incoming request other than the identity reaches these queries and
                // saves.
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ActionRequest arequest = new ActionRequest()
                {
                    Identity = request.Identity
                };
                RouteScheduleRequest Info = new RouteScheduleRequest();
                ActionRequest aarequest = new ActionRequest()
                {
                    Identity = srequest.Identity
                };
                SelectRequest ssrequest = new SelectRequest(null)
                {
                    Identity = srequest.Identity
                };
                int count = model.WeekWise.Count;
                if (count >= 0)
                {
                    List<string> weekdays = new List<string>();

                    foreach (var dates in DateList)
                    {
                        DateTime date = dates.Value;
                        SelectRequest srequest1 = SelectRequest.FromRequest(arequest);
                        var exp = Exp.Eq(RouteSchedule.Property.ScheduleDate.ToString(), date);
                        exp &= Exp.Eq(RouteSchedule.Property.AssignedTo.ToString(), model.AssignedTo);
                        srequest1.Filter(exp);
                        var routeSchedulerList = await GetSchedulesAsync(srequest1, model.RouteId);
                        if (routeSchedulerList.Result == null || routeSchedulerList.Result.Count == 0)
                        {
                            Info.ScheduleDate = date;
                            Info.AssignedTo = model.AssignedTo;
                            Info.RouteId = model.RouteId;
                            Info.StatusId = 1;
                            ActionRequest arequest1 = new ActionRequest()
                            {
                                Identity = request.Identity
                            };

                            var ResultData = await SaveScheduleAsync(arequest1, Info);

                        }
                    }

                }
                return ActionResponse<RouteSchedule>.CreateSuccessResponse("Route updated successfully", null);

            }


            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Lists the route's addresses and returns copies holding only the listed fields, including
        /// RouteScheduleItemId. The returned response is new and has only Result set, so other
        /// properties of the inner response are not carried over.
        /// </summary>
        [SelectMethod(ApiName = "get assigned route", ParamName1 = "routedefinitionid", AppName = "crm", Description = "getassignedroute", UniqueName = "galmelio_crm_routes_getassignedroute", MethodName = "getassignedroute", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Address>>> GetAssignedRouteCustomerAsync (SelectRequest request, long routedefinitionid)
        {
            List<Address> model = new List<Address>();
            SelectResponse<List<Address>> list = new SelectResponse<List<Address>>();

            SelectResponse<List<Address>> InfoList = await GetCustomersByRouteAsync(request, routedefinitionid);
            Address itemmodel = new Address();
            if (InfoList != null)
            {
                foreach (var item in InfoList.Result)
                {
                    itemmodel = new Address()
                    {
                        ContactName = item.ContactName,
                        AddrLatd = item.AddrLatd,
                        AddrLgtd = item.AddrLgtd,
                        StatusId = item.StatusId,
                        RouteScheduleItemId=item.RouteScheduleItemId,
                        ContactAddressId = item.ContactAddressId,
                        ContactId = item.ContactId,
                        RouteId = item.RouteId,
                        RouteIndex = item.RouteIndex,
                        AddressName = item.AddressName,
                        VersionGuid=item.VersionGuid
                    };
                    model.Add(itemmodel);
                }
            }
            list.Result = model;
            return list;
        }

        /// <summary>
        /// Same copy as GetAssignedRouteCustomerAsync, but for RouteAddress records and without
        /// RouteScheduleItemId.
        /// </summary>
        [SelectMethod(ApiName = "get routeaddress by route", ParamName1 = "routeid", AppName = "crm", Description = "getaddressroute", UniqueName = "galmelio_crm_routes_getaddressroutebyrouteid", MethodName = "getaddressroutebyrouteid", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<SelectResponse<List<RouteAddress>>> GetRouteAddressByRouteId(SelectRequest request, long routeid)
        {
            List<RouteAddress> model = new List<RouteAddress>();
            SelectResponse<List<RouteAddress>> list = new SelectResponse<List<RouteAddress>>();

            SelectResponse<List<RouteAddress>> InfoList = await GetCustomersByRouteIdAsync(request, routeid);
            RouteAddress itemmodel = new RouteAddress();
            if (InfoList != null)
            {
                foreach (var item in InfoList.Result)
                {
                    itemmodel = new RouteAddress()
                    {
                        ContactName = item.ContactName,
                        AddrLatd = item.AddrLatd,
                        AddrLgtd = item.AddrLgtd,
                        StatusId = item.StatusId,
                        ContactAddressId = item.ContactAddressId,
                        ContactId = item.ContactId,
                        RouteId = item.RouteId,
                        RouteIndex = item.RouteIndex,
                        AddressName = item.AddressName,
                        VersionGuid = item.VersionGuid
                    };
                    model.Add(itemmodel);
                }
            }
            list.Result = model;
            return list;
        }

        public async Task<SelectResponse<List<Address>>> GetCustomersByRouteAsync(SelectRequest request, long RouteId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<Parameter> parameters = new List<Parameter>();
            var dbcon = DependencyConfig.Resolve<IDbContext>();

            // Appends the RouteId condition to the caller's filter in place and lists the matching
            // Address records.
            var exp = request.Filter();
            exp &= Exp.Eq(Address.Property.RouteId.ToString(), RouteId);
            request.Filter(exp);
            return await GetListAsync<Address>(request);

        }

        public async Task<SelectResponse<List<RouteAddress>>> GetCustomersByRouteIdAsync(SelectRequest request, long RouteId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<Parameter> parameters = new List<Parameter>();
            var dbcon = DependencyConfig.Resolve<IDbContext>();

            // The column name is taken from Address.Property.RouteId and applied to the
            // RouteAddress list, again narrowing the caller's filter in place.
            var exp = request.Filter();
            exp &= Exp.Eq(Address.Property.RouteId.ToString(), RouteId);
            request.Filter(exp);
            return await GetListAsync<RouteAddress>(request);

        }

        [SelectMethod(ApiName = "get my routes", AppName = "crm", Description = "getmyroutes", UniqueName = "galmelio_crm_routes_getmyroutes", MethodName = "getmyroutes", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Route>>> GetMyRoutesAsync(SelectRequest srequest)
        {
            // Builds today's UTC date at midnight by formatting and re-parsing. Near midnight the
            // UTC date can differ from the local one: at 01:00 on the 5th in UTC+3 the UTC date is
            // still the 4th.
            string datetime = DateTime.UtcNow.ToString("yyyy-MM-dd 00:00:00");
            var exp = srequest.Filter();
            // Returns the caller's own routes, those with EmployeeId equal to the current user,
            // that have a schedule row on that date, through an IN subquery over the schedule
            // table's route ids.
            exp &= Exp.InQuery(Route.Property.RouteDefinitionId.ToString(), new Select("galmeliocrm_routeschedule").Columns(RouteSchedule.Property.RouteId.ToString()).Where(RouteSchedule.Property.ScheduleDate, Convert.ToDateTime(datetime)));
            exp &= Exp.Eq(Route.Property.EmployeeId.ToString(), srequest.Identity.UserId);
            srequest.Filter(exp);
            return await GetListAsync<Route>(srequest);
        }

        /// <summary>
        /// Handles one step of a visit to a route address. RefstatusId 0 deletes the trip.
        /// Otherwise, TripStatusId 1 starts a trip or reopens one for a revisit, TripStatusId 2
        /// with a trip id completes it, and any other combination saves remarks. Starts and
        /// completions also write a check-in or check-out log, and everything shares one
        /// transaction that this call commits or rolls back only if it opened it.
        /// </summary>
        [ActionMethod(ApiName = "save customer gps", AppName = "crm", Description = "savegpstrackingtrip", UniqueName = "galmeliocrmgps_savegpstrackingtrip_save", MethodName = "savegpstrackingtrip", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveGPSTrackingTripAsync(ActionRequest request, RouteGpsTrackingRequest obj)
        {
            using (var requestTrans = await request.BeginTransactionAsync("SaveGPSTrackingTripAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 1069))
            {
                try
                {
                    SelectRequest Srequest = SelectRequest.FromRequest(request);
                    string successmsg = "";
                    ActionResponse trip_res = new ActionResponse();
                    if (obj.RefstatusId != 0)
                    {
                        // Resolves the trips app installation and the first stage for RefstatusId
                        // in it. The stage id is written on the trip for every non-zero
                        // RefstatusId.
                        IAppManager AppManager = DependencyConfig.Resolve<IAppManager>();
                        var UniqueId = "Galmelio_Extension_Tracks_Trips_App_Trips";
                        var AppInfo = await AppManager.GetInstalledAppAsync(Srequest, UniqueId);

                        IStageManager StageManager = DependencyConfig.Resolve<IStageManager>();
                        var StageInfo = await StageManager.GetFirstStageAsync(Srequest, AppInfo.Result.InstalledAppId, obj.RefstatusId);

                        long stageid = StageInfo.Result.StageId;

                        if (obj.TripStatusId == 1)
                        {

                            // A fresh start first asks the database function fn_isTripExists
                            // whether this user already has a trip today (UTC date) for the same
                            // contact, address and route. If so, it commits and answers "Route
                            // Started" without inserting, so a repeated start does not create a
                            // second trip.
                            if (!obj.IsReVisit)
                            {
                                var sql = $"select * from fn_isTripExists({obj.ContactId}, {obj.ContactAddressId}, {obj.RouteId}, {Srequest.Identity.UserId}, '{DateTime.UtcNow.Date}')";
                                List<Parameter> parameters = new List<Parameter>();
                                parameters.Add(new Parameter("p_contactid", obj.ContactId));
                                parameters.Add(new Parameter("p_contactaddressid", obj.ContactAddressId));
                                parameters.Add(new Parameter("p_routeid", obj.RouteId));
                                parameters.Add(new Parameter("p_createdby", Srequest.Identity.UserId));
                                parameters.Add(new Parameter("p_startdate", DateTime.UtcNow.Date));
                                bool isTripExists = await _dbContext.ExecuteScalarAsync<bool>(GetConnection(Srequest), sql, Unibase.Data.Enums.InstructionType.Text, parameters);
                                if (isTripExists)
                                {
                                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveGPSTrackingTripAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 1110);
                                    return ActionResponse.CreateSuccessResponse("Route Started", null);
                                }
                                // Inserts the trip through a dictionary save on
                                // galmeliogpstracking_trips with tripid as identity key; the
                                // __IsNewEntity and __Id entries match the options. startdate and
                                // reacheddate both take the current UTC time.
                                EntityOptions options = new EntityOptions();
                                Dictionary<string, object> dict = new Dictionary<string, object>();

                                options.Id = 0;
                                options.IsNewEntity = true;
                                dict.Add("__IsNewEntity", true);
                                dict.Add("__Id", 0);
                                options.IsIdentity = true;
                                options.PkColumn = "tripid";
                                options.TableName = "galmeliogpstracking_trips";
                                dict.Add("statusid", 1);
                                dict.Add("contactid", obj.ContactId);
                                dict.Add("toaddressid", obj.ContactAddressId);
                                dict.Add("tripstatusid", 1);
                                dict.Add("startdate", DateTime.UtcNow);
                                dict.Add("refguid", obj.RouteVersionguId);
                                dict.Add("refid", obj.RouteId);
                                dict.Add("tripgroupid", obj.TripGroupId);
                                dict.Add("visitcount", 0);
                                dict.Add("installedappid", AppInfo.Result.InstalledAppId);
                                dict.Add("stageid", Convert.ToInt64(stageid));
                                dict.Add("reacheddate", Convert.ToDateTime(DateTime.UtcNow.ToString()));
                                // The device position is copied onto the request identity before
                                // the save rather than into the trip row.
                                request.Identity.Latd = obj.LatId.ToString();
                                request.Identity.LgId = obj.LngId.ToString();
                                dict.Add("distance", obj.Distance);

                                var res = await _repository.SaveAsync(request, options, dict);
                                if (res.Status == ResponseStatus.Success)
                                {
                                    trip_res = res;
                                    // The generated key is read from the result dictionary's "_Id"
                                    // entry and kept in obj.TripId, which the check-in log below
                                    // uses as its tripid.
                                    obj.TripId = Convert.ToInt64(((Dictionary<string, object>)res.Result)["_Id"]);
                                }
                                else
                                {
                                    return ActionResponse.CreateErrorResponse("1", res.Message);
                                }

                                successmsg = "Route Started";
                            }
                            else
                            {
                                // A revisit reuses the trip given in obj.TripId and only sets its
                                // tripstatusid back to 1.
                                var tripParameters = new Dictionary<string, object>();
                                tripParameters.Add("tripstatusid", 1);
                                Update res = new Update("galmeliogpstracking_trips").Values(tripParameters).Where(Exp.Eq("tripid", obj.TripId));
                                var result = await _repository.ExecuteAsync(request, res);
                                trip_res = result;
                                if (result.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse.CreateErrorResponse("1", result.Message);
                                }
                                successmsg = "Trip ReVisited";
                            }
                            // Locks the contact address's GPS position. The isgpslock = false
                            // condition means an address that is already locked keeps its original
                            // gpslockeddate. The result of this update is not checked.
                            var _values = new Dictionary<string, object>
                                {
                                    { "isgpslock", true },
                                    { "gpslockeddate", DateTime.UtcNow },
                                    { "lastupdateddate", DateTime.UtcNow }
                                };

                            var exp = Exp.Eq("contactaddressid", obj.ContactAddressId);
                            exp &= Exp.Eq("isgpslock", false, "isgpslock_1");

                            var gps_result = new Update("galmeliocrm_contactaddress")
                                .Values(_values)
                                .Where(exp);

                            var res1 = await _repository.ExecuteAsync(request, gps_result);


                        }
                        else
                        {
                            // Statuses other than 1 update the existing trip obj.TripId with the
                            // stage and the requested status.
                            EntityOptions options_upd = new EntityOptions();
                            Dictionary<string, object> dict_upd = new Dictionary<string, object>();

                            options_upd.Id = obj.TripId;
                            options_upd.IsNewEntity = false;
                            options_upd.PkColumn = "tripid";
                            options_upd.TableName = "galmeliogpstracking_trips";
                            dict_upd.Add("__IsNewEntity", false);
                            dict_upd.Add("__Id", obj.TripId);
                            dict_upd.Add("statusid", 1);
                            dict_upd.Add("tripstatusid", obj.TripStatusId);
                            dict_upd.Add("stageid", Convert.ToInt64(stageid));
                            // Completion, meaning status 2 with a known trip, reads the trip's
                            // current versionguid and includes it in the update. It also stamps
                            // enddate and stores VisitCount + 1, which is 2 when the client sent
                            // 1.
                            if (obj.TripId != 0 && obj.TripStatusId == 2)
                            {
                                var tripdata = new Select().AllColumns().From("galmeliogpstracking_trips").Where("tripid", obj.TripId);
                                List<Parameter> tripparameter = new List<Parameter>();
                                tripparameter.Add(new Parameter("tripid", (obj.TripId)));
                                var Trip = await GetDataTableAsync(Srequest, tripdata, tripparameter);
                                if (Trip.Rows.Count > 0)
                                {
                                    object TripVersionGuid = Trip.Rows[0]["versionguid"];
                                    dict_upd.Add("versionguid", TripVersionGuid);
                                }

                                dict_upd.Add("enddate", Convert.ToDateTime(DateTime.UtcNow.ToString()));
                                dict_upd.Add("visitcount", (obj.VisitCount + 1));
                                trip_res = await _repository.SaveAsync(request, options_upd, dict_upd);
                                successmsg = "Route Completed";
                            }
                            else
                            {
                                // Any other case is a remark: tripstatusid is forced back to 1,
                                // the remarks are saved, and the method commits and returns at
                                // once without writing a trip log.
                                dict_upd.Remove("tripstatusid");
                                dict_upd.Add("tripstatusid", 1);
                                dict_upd.Add("remarks", obj.Remarks);
                                var Result = await _repository.SaveAsync(request, options_upd, dict_upd);
                                if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveGPSTrackingTripAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 1216);
                                return ActionResponse.CreateSuccessResponse("Route Remarks Saved", Result);
                            }
                        }
                    }
                    else
                    {
                        // RefstatusId 0 stops the route by deleting the trip row obj.TripId
                        // outright and then commits. No log is written.
                        var dbcon = DependencyConfig.Resolve<IDbContext>();
                        var query = "delete from  galmeliogpstracking_trips " +
                                " where tripid=" + obj.TripId.ToString();

                        await dbcon.ExecuteAsync(GetConnectionAsync(request), query, Unibase.Data.Enums.InstructionType.Text);

                        if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveGPSTrackingTripAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 1226);
                        return ActionResponse.CreateSuccessResponse("Route Stopped", true);
                    }

                    long TripLogId = 0;
                    var isNewEntity = true;
                    // Only status 1, or status 2 with a trip id, can reach this point, since the
                    // remark branch returns early.
                    if (obj.TripStatusId == 1 || obj.TripStatusId == 2)
                    {
                        // Completion updates the open log, the one for this trip with
                        // triplogstatusid 1, instead of inserting a new one.
                        if (obj.TripStatusId == 2)
                        {
                            Select selectStd = new Select()
                               .From("galmeliogpstracking_triplogs ra")
                               .Columns("triplogid")
                               .Where("tripid", obj.TripId)
                               .Where("triplogstatusid", 1);
                            TripLogId = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(Srequest), selectStd.ToString(), Unibase.Data.Enums.InstructionType.Text, selectStd.GetParameters(SqlDialect.Default()));
                            isNewEntity = false;
                        }

                        EntityOptions options1 = new EntityOptions();
                        Dictionary<string, object> dict1 = new Dictionary<string, object>();

                        options1.Id = TripLogId;
                        options1.IsNewEntity = isNewEntity;
                        dict1.Add("__IsNewEntity", isNewEntity);
                        dict1.Add("__Id", TripLogId);
                        options1.IsIdentity = true;
                        options1.PkColumn = "triplogid";
                        options1.TableName = "galmeliogpstracking_triplogs";
                        dict1.Add("statusid", 1);
                        dict1.Add("triplogstatusid", obj.TripStatusId);
                        dict1.Add("tripid", obj.TripId);


                        if (obj.TripStatusId == 1)
                        {
                            dict1.Add("checkintime", DateTime.UtcNow);
                            // ImageURL is expected as base64 image data. The png and jpeg data-URL
                            // prefixes are stripped, and the rest is handed to the file helper
                            // with a path ending in BeatPlanCheckIn.jpeg inside a new GUID folder
                            // under the tenant. A null ImageURL throws here and ends in the catch,
                            // and an empty returned path just leaves imageurl out.
                            string Image = obj.ImageURL.Replace("data:image/png;base64,", "").Replace("data:image/jpeg;base64,", "");
                            var _fileHelper = DependencyConfig.Resolve<Unibase.Core.Helpers.IFileHelper>();
                            var FilePath = $"_files/documents/BeatPlan/{request.Identity.TenantId}/{Guid.NewGuid()}/BeatPlanCheckIn.jpeg";
                            var _filePath = await _fileHelper.SaveFileAsync(new Unibase.Core.Helpers.Files.Requests.File(Image, string.Empty) { FilePath = FilePath }, request.Identity.TenantId);
                            if (!String.IsNullOrEmpty(_filePath))
                            {
                                dict1.Add("imageurl", _filePath);
                            }
                        }
                        else if (obj.TripStatusId == 2)
                        {
                            dict1.Add("checkouttime", DateTime.UtcNow);
                        }
                        var tl_Result = await _repository.SaveAsync(request, options1, dict1);
                        if (tl_Result.Status == ResponseStatus.Error)
                        {
                            return ActionResponse.CreateErrorResponse("1", tl_Result.Message);
                        }
                    }
                    // trip_res holds the response of the trip insert, revisit update or
                    // completion. It is returned as the result together with the step's message.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync("SaveGPSTrackingTripAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 1287);

                    return ActionResponse.CreateSuccessResponse(successmsg, trip_res);
                }
                catch (Exception ex)
                {
                    // Any exception rolls back when this call owns the transaction and is reported
                    // as error code "1" with the exception message.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync("SaveGPSTrackingTripAsync", "/opt/galmelio/galmelio/crm.routes/CRM.Routes/Managers/RouteManager.Async.cs", 1292);
                    return ActionResponse.CreateErrorResponse("1", ex.Message);
                }
            }
        }


        //get today trip by route id
        [SelectMethod(ApiName = "get my trip", AppName = "crm", Description = "getmytrip", UniqueName = "galmeliogpstracking_trips", MethodName = "gettodaytripbyrouteid", ModuleName = "trips", PackageName = "galmelio", ParamName1 = "routeid")]
        public async Task<SelectResponse> GetTodayTripData(SelectRequest request, long RouteId)
        {
            // Loads every address of the route, then for each one looks for a trip in status 1 or
            // 2 that started on today's UTC date, goes to that address and belongs to this route.
            // customerName is overwritten on each match, so with several active addresses the
            // contact of the last match in address order is returned. With no match the result is
            // an empty string.
            var routeaddressdata = new Select().AllColumns().From("galmeliocrm_routeaddresses").Where("routeid", RouteId);
            List<Parameter> routeparameter = new List<Parameter>();
            routeparameter.Add(new Parameter("routeid", (RouteId)));
            var RouteInfo = await GetDataTableAsync(request, routeaddressdata, routeparameter);
            string customerName = "";
            if (RouteInfo.Rows.Count > 0)
            {
                for (int i = 0; i <= RouteInfo.Rows.Count - 1; i++)
                {
                    object contactaddressid = RouteInfo.Rows[i]["contactaddressid"];
                    if (contactaddressid != null)
                    {
                        var tripdata = "select c.contactname,ti.refid from galmeliocrm_routeaddresses r inner join galmeliocrm_contactaddress ca on ca.contactaddressid=r.contactaddressid" +
                       " inner join galmeliocrm_contacts c on ca.contactid=c.contactid inner join galmeliogpstracking_trips ti on ti.contactid=c.contactid" +
                       " where ti.tripstatusid in (1,2) and date(ti.startdate)=(select date(now() at time zone 'utc')) and ti.toaddressid =" + "'" + contactaddressid + "'" + " and ti.refid='" + RouteId + "'";
                        List<Parameter> tripparameter = new List<Parameter>();
                        tripparameter.Add(new Parameter("ti.toaddressid", contactaddressid));
                        var Trip = await GetDataTableAsync(request, tripdata, tripparameter);
                        if (Trip.Rows.Count > 0)
                        {
                            customerName = Trip.Rows[0]["contactname"].ToString();


                        }
                    }

                }
            }
            return new SelectResponse { Result = customerName };
        }

        //get trip data status by route id
        public async Task<SelectResponse> gettripdatestatusbyrouteid(SelectRequest request,long RouteId)
        {
            // Returns the contact name from the first row with a trip in status 1 or 2 started on
            // the database's current_date for any address of the route, or an empty string. Unlike
            // GetTodayTripData, it matches trips by contact rather than by destination address and
            // uses the database date instead of the UTC date.
            var tripdata = "select c.contactname from galmeliocrm_routeaddresses r inner join galmeliocrm_contactaddress ca on ca.contactaddressid=r.contactaddressid" +
                        " inner join galmeliocrm_contacts c on ca.contactid=c.contactid inner join galmeliogpstracking_trips ti on ti.contactid=c.contactid" +
                        " where ti.tripstatusid in (1,2) and date(ti.startdate)=current_date and r.routeid =" + "'" + RouteId + "'";
            List<Parameter> tripparameter = new List<Parameter>();
            tripparameter.Add(new Parameter("r.routeid", RouteId));
            var Trip = await GetDataTableAsync(request, tripdata, tripparameter);
            string customerName = "";
            if (Trip.Rows.Count > 0)
            {
                customerName = Trip.Rows[0]["contactname"].ToString();


            }

            return new SelectResponse { Result = customerName };
        }

        public async Task<SelectResponse> gettripbyrouteidandrouteaddressid(SelectRequest request, long RouteId, long RouteAddressid)
        {
            // Narrows the same lookup to one route address and to trips whose refid is this route.
            // DeleteRouteAddress treats a non-empty name as an active visit that blocks deletion.
            var tripdata = "select c.contactname from galmeliocrm_routeaddresses r inner join galmeliocrm_contactaddress ca on ca.contactaddressid=r.contactaddressid" +
                        " inner join galmeliocrm_contacts c on ca.contactid=c.contactid inner join galmeliogpstracking_trips ti on ti.contactid=c.contactid" +
                        " where ti.tripstatusid in (1,2) and date(ti.startdate)=current_date and ti.refid =" + "'" + RouteId + "'" + "and r.routeaddressid='" + RouteAddressid + "'";
            List<Parameter> tripparameter = new List<Parameter>();
            tripparameter.Add(new Parameter("r.routeid", RouteId));
            var Trip = await GetDataTableAsync(request, tripdata, tripparameter);
            string customerName = "";
            if (Trip.Rows.Count > 0)
            {
                customerName = Trip.Rows[0]["contactname"].ToString();
            }
            return new SelectResponse { Result = customerName };
        }

        public async Task<ActionResponse> GenerateTripDate(Dictionary<string, DateTime> DateList, List<string> WeekDays, ActionRequest request)
        {
            // Maps each non-empty WeekDays entry to a weekday by the same value-modulo-7 rule as
            // GenerateScheduleDateAsync. It returns, as the response result, the date for the last
            // entry that matched, or today if none did. DateList must be keyed by weekday names
            // such as "Sunday". The zero delay completes immediately, so the method runs
            // synchronously.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            await Task.Delay(0);
            DateTime ScheduleDate = DateTime.Today;
            for (var j = 0; j < WeekDays.Count; j++)
            {
                if (WeekDays[j] != "")
                {
                    switch (WeekDays[j])
                    {
                        case "1":
                        case "8":
                        case "15":
                        case "22":
                        case "29":
                            ScheduleDate = DateList["Sunday"];
                            break;
                        case "2":
                        case "9":
                        case "16":
                        case "23":
                        case "30":
                            ScheduleDate = DateList["Monday"];
                            break;
                        case "3":
                        case "10":
                        case "17":
                        case "24":
                        case "31":
                            ScheduleDate = DateList["Tuesday"];
                            break;
                        case "4":
                        case "11":
                        case "18":
                        case "25":
                            ScheduleDate = DateList["Wednesday"];
                            break;
                        case "5":
                        case "12":
                        case "19":
                        case "26":
                            ScheduleDate = DateList["Thursday"];
                            break;
                        case "6":
                        case "13":
                        case "20":
                        case "27":
                            ScheduleDate = DateList["Friday"];
                            break;
                        case "7":
                        case "14":
                        case "21":
                        case "28":
                            ScheduleDate = DateList["Saturday"];
                            break;
                    }

                }
            }
            return ActionResponse.CreateSuccessResponse("", ScheduleDate);
        }
        /// <summary>
        /// Removes one address from a route unless a visit to it is active today or the delete
        /// would leave the route empty. RouteId 0 skips every check and the delete and still
        /// reports success.
        /// </summary>
        [ActionMethod(ApiName = "Delete Route Address", AppName = "crm", Description = "deleterouteaddress", UniqueName = "galmelio_crm_deleterouteaddress", MethodName = "deleterouteaddress", ModuleName = "routes", PackageName = "galmelio", ParamName1 = "routeaddressid", ParamName2 = "routeid")]
        public async Task<ActionResponse> DeleteRouteAddress(ActionRequest request, long RouteAddressId, long RouteId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            if (RouteId != 0)
            {
                var tripstatus = await gettripbyrouteidandrouteaddressid(sRequest, RouteId, RouteAddressId);
                // An empty name means no active trip for this address today. A non-empty one is
                // returned as the error message under code "0".
                if (String.IsNullOrEmpty((string)tripstatus.Result))
                {
                    Select select = new Select()
                    .From("galmeliocrm_routeaddresses")
                    .SelectCount()
                    .Where("routeid", RouteId);
                    var Count = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(sRequest), select.ToString(), Unibase.Data.Enums.InstructionType.Text, select.GetParameters(SqlDialect.Default()));
                    // The count covers all addresses of the route, so with 3 addresses the delete
                    // runs and with exactly 1 it is refused. RouteAddressId 0 passes these checks
                    // but deletes nothing.
                    if (Count == 1)
                    {
                        return ActionResponse.CreateErrorResponse("1", "Atleast one Customer is required");
                    }
                    else
                    {
                        if (RouteAddressId != 0)
                        {
                            EntityOptions entityoptions = new EntityOptions()
                            {
                                TableName = "galmeliocrm_routeaddresses",
                                PkColumn = "routeaddressid",
                                Id = RouteAddressId
                            };
                            await _repository.DeleteAsync(request, entityoptions);
                        }
                    }
                }
                else
                {
                    return ActionResponse.CreateErrorResponse("0", (string)tripstatus.Result);
                }
            }

            return ActionResponse.CreateSuccessResponse("Route Address Deleted Successfully", null);
        }
        /// <summary>
        /// Looks up the route-schedule app installation (0 if absent) and hands
        /// SavingDatesByReConfigureAll to the reminder manager as a named task tagged with that
        /// installation id. The success message is returned once RunUnibaseTaskAsync returns,
        /// without looking at the task's own response.
        /// </summary>
        [ActionMethod(ApiName = "configure routes", AppName = "crm", Description = "configure routes", UniqueName = "galmelio_crm_configureroutes", MethodName = "configureroutes", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse> ConfigureAllRoutes(ActionRequest request)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            long InstalledAppId = 0;
            string appUniqueName = "Galmelio_Platform_Crm_RoutesSchedule_App_RoutesSchedule";
            SelectResponse<InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (InstalledAppInfo.Result != null)
            {
                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
            }
            Unibase.Platform.Reminders.Managers.IReminderManager _reminderManager = DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
            await _reminderManager.RunUnibaseTaskAsync(request, "All Routes Re-Configure", async () => await SavingDatesByReConfigureAll(request), true, InstalledAppId);


            return ActionResponse.CreateSuccessResponse("All Routes Re-Configured Successfully", null);
        }

        public async Task<SelectResponse<List<Route>>> GetRoutesByIdAsync(SelectRequest srequest)
        {
            // Lists every route with StatusId 1 on top of the caller's filter, which is modified
            // in place.
            var exp = srequest.Filter();
            exp &= Exp.Eq(Route.Property.StatusId.ToString(), 1);
            srequest.Filter(exp);
            return await GetListAsync<Route>(srequest);
        }

        /// <summary>
        /// Rebuilds the current month's schedules for every active route from its stored
        /// SchedulerDate and assigns them to the route's EmployeeId. Routes whose string does not
        /// fit their scheduler type are skipped and collected into one error log entry. Routes with
        /// an empty string are skipped silently, so their existing schedules are neither cleared
        /// nor rebuilt.
        /// </summary>
        [ActionMethod(ApiName = "saving dates by reconfigure all", AppName = "crm", Description = "reconfigure all routes", UniqueName = "galmelio_crm_reconfigureallroutes", MethodName = "reconfigureallroutes", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse<RouteSchedule>> SavingDatesByReConfigureAll(ActionRequest request)
        {

            SelectRequest _srequest = SelectRequest.FromRequest(request);

            SelectResponse<List<Route>> TotRoutes = await GetRoutesByIdAsync(_srequest);
            // One request object is reused for all routes. Its date list is cleared or replaced at
            // the start of each route so that days do not carry over from one route to the next.
            RouteScheduleRequest routeSchedule = new RouteScheduleRequest();
            List<string> errorlog = new List<string>();
            string errorsdata = "";
            IEnumerable<string> errors = new List<string>();
            try
            {

                foreach (var Routes in TotRoutes.Result)
                {
                    if (routeSchedule.SchedulerDates != null && routeSchedule.SchedulerDates.Count > 0)
                    {
                        routeSchedule.SchedulerDates.Clear();
                    }
                    routeSchedule.RouteId = Routes.RouteDefinitionId;
                    var pattern = new Regex(@"^\|\d+(\|\d+)*\|$");
                    if (Routes.SchedulerTypeId == 2)
                        pattern = new Regex(@"^\|(\d+-[A-Za-z]+\|)+$");
                    if (Routes.SchedulerTypeId == 3)
                        pattern = new Regex(@"^\|([A-Za-z]+\|)+$");

                    if (!String.IsNullOrEmpty(Routes.SchedulerDate))
                    {
                        // Type 1 holds day numbers such as "|5||12|". It must contain no letters
                        // and at least one digit 1–9, so "|0|" is rejected. The split keeps empty
                        // entries, which are removed further down.
                        if (Routes.SchedulerTypeId == 1)
                        {
                            if (Regex.Matches(Routes.SchedulerDate, "[a-zA-Z]").Count == 0 && Regex.Matches(Routes.SchedulerDate, "[1-9]").Count > 0)
                            {
                                routeSchedule.SchedulerDates = Routes.SchedulerDate.Split("|").ToList();
                            }
                            else
                            {
                                errorlog.Add("DateWise Route - '" + Routes.RouteName + "' Scheduler Date is not in correct format (" + Routes.SchedulerDate + ")");
                                continue;
                            }
                        }
                        else if (Routes.SchedulerTypeId == 2)
                        {
                            // Type 2 holds week-and-day pairs such as "|2-MON|". It needs both
                            // letters and a digit 1–9, and getdates turns each pair into a day of
                            // the current month.
                            if (Regex.Matches(Routes.SchedulerDate, "[a-zA-Z]").Count > 0 && Regex.Matches(Routes.SchedulerDate, "[1-9]").Count > 0)
                            {
                                routeSchedule.SchedulerDates = getdates(Routes.SchedulerDate);
                            }
                            else
                            {
                                errorlog.Add("DayWise Route - '" + Routes.RouteName + "' Scheduler Date is not in correct format (" + Routes.SchedulerDate + ")");
                                continue;
                            }
                        }
                        else
                        {
                            // Any other type is read as weekday names such as "|mon|fri|", with
                            // letters and no digit 1–9. GetSelectedWeekDates returns every
                            // remaining day of this month on those weekdays. An unknown name
                            // throws ArgumentException, which the outer catch rethrows, ending the
                            // whole run.
                            if (Regex.Matches(Routes.SchedulerDate, "[a-zA-Z]").Count > 0 && Regex.Matches(Routes.SchedulerDate, "[1-9]").Count == 0)
                            {
                                string[] inputDayNames = Routes.SchedulerDate.Split("|", StringSplitOptions.RemoveEmptyEntries);
                                routeSchedule.SchedulerDates = GetSelectedWeekDates(inputDayNames);
                            }
                            else
                            {
                                errorlog.Add("WeekWise Route - '" + Routes.RouteName + "' Scheduler Date is not in correct format (" + Routes.SchedulerDate + ")");
                                continue;
                            }
                        }

                        // Empty and blank entries left by the splits are dropped here, since
                        // int.Parse below would throw on them.
                        routeSchedule.SchedulerDates.RemoveAll(string.IsNullOrWhiteSpace);
                        SelectRequest srequest = SelectRequest.FromRequest(request);
                        ActionRequest arequest = new ActionRequest()
                        {
                            Identity = request.Identity
                        };

                        // Clears the route's schedules from today using the incoming request
                        // itself. A failure returns at once, leaving later routes unprocessed and
                        // no error log written.
                        var dresult = await DeleteNewSchedulesAsync(request, Routes.RouteDefinitionId, DateOnly.FromDateTime(DateTime.Today));
                        if (dresult.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<RouteSchedule>.CreateErrorResponse("417", "Route Date Delete failed");
                        }

                        if (routeSchedule.SchedulerDates.Count > 0)
                        {

                            foreach (var selectDate in routeSchedule.SchedulerDates)
                            {

                                var now = DateTime.Now;
                                int TotalDays = DateTime.DaysInMonth(now.Year, now.Month);
                                DateTime ScheduledDate;
                                ScheduledDate = default(DateTime);

                                // Unlike SaveDateWiseSchedulerAsync, past days of the month are
                                // not skipped. A past day whose row survived, because
                                // DeleteNewSchedulesAsync only clears from today, is found by the
                                // existence check and not saved again. A day past the month's end
                                // leaves ScheduledDate at DateTime.MinValue, which skips the save.
                                if (int.Parse(selectDate) <= TotalDays)
                                {
                                    ScheduledDate = new DateTime(now.Year, now.Month, Convert.ToInt32(selectDate));
                                }


                                IDocTypeManager docTypeManager = DependencyConfig.Resolve<IDocTypeManager>();
                                List<string> usercolumns = new List<string>();
                                SelectResponse<DocType> doctypeinfos = await docTypeManager.GetDocTypeByTableAsync(srequest, "galmeliocrm_routeschedule");

                                SelectRequest srequest1 = SelectRequest.FromRequest(arequest);
                                var exp = Exp.Eq(RouteSchedule.Property.ScheduleDate.ToString(), ScheduledDate);
                                exp &= Exp.Eq(RouteSchedule.Property.AssignedTo.ToString(), Routes.EmployeeId);
                                srequest1.Filter(exp);
                                var routeSchedulerList = await GetSchedulesAsync(srequest1, Routes.RouteDefinitionId);
                                if (ScheduledDate != DateTime.MinValue)
                                {
                                    if (routeSchedulerList.Result == null || routeSchedulerList.Result.Count == 0)
                                    {
                                        RouteScheduleRequest rsRequest = new RouteScheduleRequest();
                                        rsRequest.RouteScheduleId = 0;
                                        rsRequest.RouteId = Routes.RouteDefinitionId;
                                        rsRequest.ScheduleDate = ScheduledDate;
                                        rsRequest.AssignedTo = Routes.EmployeeId;
                                        rsRequest.StatusId = 1;
                                        var result = await SaveScheduleAsync(arequest, rsRequest);
                                    }
                                }

                            }
                        }
                    }
                }
                // All format errors go into one log entry, joined by a comma and a blank line.
                // Several properties are set more than once and the last value is what is logged:
                // LogSourceId ends as ErrorLogger, RefColumnName1 and RefColumnValue1 as the
                // tenant id, and ErrorCount as 0.
                if (errorlog.Count > 0)
                {
                    int errorCount = errorlog.Count;
                    errorsdata = string.Join(",\n\n", errorlog);
                    Unibase.Core.Loggers.ApiLog apiLogReq = new Unibase.Core.Loggers.ApiLog();
                    apiLogReq.StatusCode = 0;
                    apiLogReq.LogSourceId = Unibase.Core.Loggers.Enums.LogSource.Import_Activity;
                    apiLogReq.ApiTypeId = Unibase.Core.Loggers.Enums.ApiType.Error;
                    apiLogReq.ApiName = "Re-Configure All Routes";
                    apiLogReq.IsNew = true;
                    apiLogReq.TotalCount = TotRoutes.Result.Count;
                    apiLogReq.RefColumnName1 = "Re-Configure All Routes";
                    apiLogReq.RefColumnValue1 = Unibase.Platform.Portability.Enums.ImportStatus.Error.ToString();
                    apiLogReq.LogSourceId = Unibase.Core.Loggers.Enums.LogSource.DefaultLogger;
                    apiLogReq.ErrorCount = errorCount;
                    apiLogReq.TenantName = string.Empty;
                    apiLogReq.StackTrace = errorsdata;
                    apiLogReq.InnerException = string.Empty;
                    apiLogReq.StatusCode = (int)Unibase.Platform.Portability.Enums.ImportStatus.Error;
                    apiLogReq.ResponseObject = errorsdata;
                    apiLogReq.RefGuid = Guid.NewGuid().ToString();
                    apiLogReq.RefId = 0;
                    apiLogReq.ApiName = "Re-Configure All Routes";
                    apiLogReq.ExceptionMessage = string.Empty;
                    apiLogReq.LogSourceId = Unibase.Core.Loggers.Enums.LogSource.ErrorLogger;
                    apiLogReq.ApiTypeId = Unibase.Core.Loggers.Enums.ApiType.Error;
                    apiLogReq.RefColumnName1 = "TenantId";
                    apiLogReq.RefColumnValue1 = Convert.ToString(request.Identity.TenantId);
                    apiLogReq.RefColumnName2 = "Tenant Name";
                    apiLogReq.RefColumnValue2 = Convert.ToString(request.Identity.Name);
                    apiLogReq.ErrorCount = 0;
                    apiLogReq.TenantName = string.Empty;
                    apiLogReq.Identity = request.Identity.ToString();
                    string logResult = await _apiLogger.LogErrorAsync(apiLogReq, request.Identity.TenantId);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Both outcomes are success responses. Only the message tells whether any route was
            // skipped for a bad format.
            if(String.IsNullOrEmpty(errorsdata))
            {
                return ActionResponse<RouteSchedule>.CreateSuccessResponse("Re-Configure All Routes Completed Successfully", null);
            }
            return ActionResponse<RouteSchedule>.CreateSuccessResponse("Re-Configure All Routes Completed With Partial Errors", null);
        }
        /// <summary>
        /// Turns a type-2 string such as "|2-MON||4-FRI|" into day-of-month strings for the current
        /// month. A day is added only if its week contains that weekday. Example: in a month whose
        /// 1st is a Wednesday, week 1 runs from the 1st to the 5th and week 2 starts on Monday the
        /// 6th, so "2-MON" gives "6" while "1-MON" gives nothing.
        /// </summary>
        static List<string> getdates(string RouteDates)
        {
            DateTime currentDate = DateTime.Now;
            string[] weekParts = RouteDates.Split('|', StringSplitOptions.RemoveEmptyEntries);
            List<string> dates = new List<string>();
            //block to generate the dates
            foreach (var weekPart in weekParts)
            {
                if (TryParseSegment(weekPart, out int week, out DayOfWeek day))
                {
                    var smallWeek = GenerateWeekDates();
                    string results = "";
                    if (DoesDayExistInWeek(smallWeek, week, Convert.ToString(day)))
                    {
                        // FindDate's result passes through a string in the current culture and
                        // back before Day is taken. Day names from GenerateWeekDates use the
                        // current culture's "dddd" format, so they match DayOfWeek.ToString() only
                        // when the culture gives English day names.
                        results = FindDate(smallWeek, week, Convert.ToString(day)).ToString();
                        dates.Add(Convert.ToDateTime(results).Day.ToString());
                    }
                }
            }

            return dates;
        }
        /// <summary>
        /// Reads the week from the first character only and the day from three characters starting
        /// at index 2, so "2-MON" gives week 2 and Monday. Weeks above 9 cannot be written, and a
        /// non-digit first character makes int.Parse throw. A segment shorter than five characters
        /// makes Substring throw, and an unknown or lowercase abbreviation falls back to Sunday.
        /// Always returns true.
        /// </summary>
        static bool TryParseSegment(string segment, out int week, out DayOfWeek day)
        {
            week = int.Parse(segment[0].ToString());
            day = ParseDay(segment.Substring(2, 3));
            return true;
        }

        /// <summary>
        /// Lists every day of the current month with its "dddd" day name and a week number. The
        /// week number starts at 1 on the 1st and goes up each time a Monday begins. Example: in a
        /// month starting on a Sunday, week 1 is the 1st alone and week 2 starts on Monday the 2nd.
        /// </summary>
        static List<(DateTime Date, string DayName, string WeekNumber)> GenerateWeekDates()
        {
            DateTime currentDate = DateTime.Now;
            int totalDays = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
            DateTime startDate = new DateTime(currentDate.Year, currentDate.Month, 1);
            DateTime endDate = new DateTime(currentDate.Year, currentDate.Month, totalDays);

            List<(DateTime Date, string DayName, string WeekNumber)> weekDates = new List<(DateTime, string, string)>();

            DateTime currentDateInMonth = startDate;

            int weekNumber = 1;
            while (currentDateInMonth <= endDate)
            {
                string dayName = currentDateInMonth.ToString("dddd");
                string weekString = $"{weekNumber}";
                weekDates.Add((currentDateInMonth, dayName, weekString));
                currentDateInMonth = currentDateInMonth.AddDays(1);
                if (currentDateInMonth.DayOfWeek == DayOfWeek.Monday)
                {
                    weekNumber++;
                }

            }

            return weekDates;
        }

        /// <summary>
        /// Returns the first day with that week number and day name. With no match it returns
        /// DateTime.MinValue from the default tuple, not null, which is why callers check
        /// DoesDayExistInWeek first.
        /// </summary>
        static DateTime? FindDate(List<(DateTime Date, string DayName, string WeekNumber)> weekDates, int targetWeekNumber, string targetDayName)
        {
            return weekDates.FirstOrDefault(x => x.WeekNumber == $"{targetWeekNumber}" && x.DayName == targetDayName).Date;
        }
        /// <summary>
        /// Week numbers are compared as text, in the same format GenerateWeekDates stores them.
        /// </summary>
        static bool DoesDayExistInWeek(List<(DateTime Date, string DayName, string WeekNumber)> weekDates, int targetWeekNumber, string targetDayName)
        {
            return weekDates.Any(x => x.WeekNumber == $"{targetWeekNumber}" && x.DayName == targetDayName);
        }

        /// <summary>
        /// Accepts uppercase three-letter abbreviations only; anything else, including "mon", maps
        /// to Sunday.
        /// </summary>
        static DayOfWeek ParseDay(string dayAbbreviation)
        {
            switch (dayAbbreviation)
            {
                case "SUN":
                    return DayOfWeek.Sunday;
                case "MON":
                    return DayOfWeek.Monday;
                case "TUE":
                    return DayOfWeek.Tuesday;
                case "WED":
                    return DayOfWeek.Wednesday;
                case "THU":
                    return DayOfWeek.Thursday;
                case "FRI":
                    return DayOfWeek.Friday;
                case "SAT":
                    return DayOfWeek.Saturday;
                default:
                    return DayOfWeek.Sunday;
            }
        }



        /// <summary>
        /// Counts full weeks from the first Monday of the date's month, or from the previous
        /// month's first Monday for days before it, and adds 2. Example: in a month whose 1st is a
        /// Wednesday, (1 + 7 − 3) % 7 = 5 puts the first Monday on the 6th. The 6th then gives 0 /
        /// 7 + 2 = 2, and the 13th gives 3.
        /// </summary>
        static int GetWeekNumberOfMonth(DateTime date)
        {
            date = date.Date;
            DateTime firstMonthDay = new DateTime(date.Year, date.Month, 1);
            DateTime firstMonthMonday = firstMonthDay.AddDays((DayOfWeek.Monday + 7 - firstMonthDay.DayOfWeek) % 7);
            if (firstMonthMonday > date)
            {
                firstMonthDay = firstMonthDay.AddMonths(-1);
                firstMonthMonday = firstMonthDay.AddDays((DayOfWeek.Monday + 7 - firstMonthDay.DayOfWeek) % 7);
            }
            return (date - firstMonthMonday).Days / 7 + 1 + 1;
        }
        /// <summary>
        /// For each name, starts at its next occurrence on or after today and steps a week at a
        /// time while still in this month. Example: on Tuesday the 10th of a 30-day month, "fri"
        /// adds 13, 20 and 27, and "tue" adds 10, 17 and 24. Repeated names add the same days
        /// again.
        /// </summary>
        public List<string> GetSelectedWeekDates(string[] selectedWeekDays)
        {
            List<string> selectedDates = new List<string>();

            DateTime currentDate = DateTime.Now.Date;
            var month = currentDate.Month;
            var day = currentDate.Day;

            foreach (string weekDay in selectedWeekDays)
            {
                DateTime nextWeekDayDate = GetNextWeekDay(currentDate, weekDay);

                while (nextWeekDayDate.Month == month)
                {
                    if (nextWeekDayDate >= currentDate)
                    {
                        selectedDates.Add(nextWeekDayDate.Day.ToString());
                    }
                    nextWeekDayDate = nextWeekDayDate.AddDays(7);
                }
            }

            return selectedDates;
        }
        /// <summary>
        /// Number of days ahead to the target weekday, wrapped into 0–6 so that today counts as 0.
        /// Example: from a Tuesday (2) to Friday (5) is (5 − 2 + 7) % 7 = 3, and to Monday (1) it
        /// is 6.
        /// </summary>
        private DateTime GetNextWeekDay(DateTime currentDate, string weekDay)
        {
            DayOfWeek dayOfWeek = GetDayOfWeek(weekDay);
            int daysUntilNextWeekDay = ((int)dayOfWeek - (int)currentDate.DayOfWeek + 7) % 7;
            return currentDate.AddDays(daysUntilNextWeekDay);
        }

        /// <summary>
        /// Accepts three-letter names in any case; anything else throws ArgumentException.
        /// </summary>
        private DayOfWeek GetDayOfWeek(string weekDay)
        {
            switch (weekDay.ToLower())
            {
                case "mon": return DayOfWeek.Monday;
                case "tue": return DayOfWeek.Tuesday;
                case "wed": return DayOfWeek.Wednesday;
                case "thu": return DayOfWeek.Thursday;
                case "fri": return DayOfWeek.Friday;
                case "sat": return DayOfWeek.Saturday;
                case "sun": return DayOfWeek.Sunday;
                default: throw new ArgumentException("Invalid week day name.");
            }
        }

        /// <summary>
        /// Lists the employee's routes with StatusId 1, narrowing the caller's filter in place.
        /// </summary>
        [SelectMethod(ApiName = "getroutesbyemployeeid", AppName = "crm", Description = "getroutesbyemployeeid", UniqueName = "galmelio_crm_getroutesbyemployeeid", MethodName = "getroutesbyemployeeid", ModuleName = "routes", PackageName = "galmelio", ParamName1 = "employeeid")]
        public async Task<SelectResponse<List<Route>>> GetRoutesByEmployeeId(SelectRequest request, long EmployeeId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Route.Property.EmployeeId.ToString(), EmployeeId);
            exp &= Exp.Eq(Route.Property.StatusId.ToString(), 1);
            request.Filter(exp);
            return await GetListAsync<Route>(request);
        }
        /// <summary>
        /// Finds the active routes of employee obj.OldDSRId that have schedules between FromDate
        /// and ToDate, both dates inclusive and compared without time. Rows are grouped per route
        /// definition. routeschedules joins the distinct scheduled day numbers into one
        /// comma-separated text, and isroutemanagerexists is what the database function
        /// fn_getroutemanager_routeids returns for that route, the date range and
        /// obj.RouteManagerDefinitionId.
        /// </summary>
        [ActionMethod(ApiName = "getassignedroutesbyscheduledates", AppName = "crm", Description = "getassignedroutesbyscheduledates", UniqueName = "galmelio_crm_getassignedroutesbyscheduledates", MethodName = "getassignedroutesbyscheduledates", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<ActionResponse<List<Route>>> GetAssignedRoutesByScheduleDates(ActionRequest arequest, ChangeRouteManagerRequest obj)
        {
            var srequest = SelectRequest.FromRequest(arequest);
            var exp = srequest.Filter();
            exp &= Exp.Eq(Route.Property.EmployeeId.ToString(), obj.OldDSRId);
            exp &= Exp.Eq("rd.statusid", 1);
            exp &= Exp.Ge("scheduledate", obj.FromDate.Date, "scheduledate_1");
            exp &= Exp.Le("scheduledate", obj.ToDate.Date, "scheduledate_2");
            // The function's date arguments are written with DateTime.ToString(), so their text
            // follows the server's current culture. string_agg and the ::text cast are PostgreSQL
            // syntax.
            Select select = new Select()
                .From("galmeliocrm_routedefinition rd")
                .InnerJoin("galmeliocrm_routeschedule rs", Exp.EqColumns("rd.routedefinitionid", "rs.routeid"))
                .Where(exp)
                .Columns("rd.routedefinitionid, rd.schedulertypeid, rd.routename, string_agg(distinct EXTRACT(DAY FROM rs.scheduledate)::text, ', ') as routeschedules, (select * from fn_getroutemanager_routeids(rd.routedefinitionid, '" + obj.FromDate.ToString() + "', '" + obj.ToDate.ToString() + "', " + obj.RouteManagerDefinitionId.ToString() + ")) as isroutemanagerexists")
                .GroupBy("rd.routedefinitionid")
                .Distinct();
            SelectOptions options = new SelectOptions()
            {
                DefaultSort = "routedefinitionid",
                Parameters = select.GetParameters(SqlDialect.Default()),
                Query = select.ToString(),
                __TableName = ""
            };
            // The query runs through GetJsonAsync with a default sort on routedefinitionid, and
            // the JSON is deserialised into Route objects.
            var RoutesList_Json = await GetJsonAsync(srequest, String.Empty, options);

            if (RoutesList_Json.Result != null && RoutesList_Json.Result.Data != "")
            {
                List<Route> RoutesList = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Route>>(RoutesList_Json.Result.Data);

                    return ActionResponse<List<Route>>.CreateSuccessResponse("Success", RoutesList);

            }
            else
            {
                // With no data, the response is built directly with an empty list rather than
                // through CreateSuccessResponse, so its status and message keep their defaults.
                return new ActionResponse<List<Route>>
                {
                    Result = new List<Route>()
                };
            }
        }
        /// <summary>
        /// Reassigns a route definition to another employee by saving only its employeeid column
        /// and returns the repository's response unchanged. Existing schedule rows are not
        /// reassigned here.
        /// </summary>
        [ActionMethod(ApiName = "save route manager", AppName = "crm", Description = "save route manager", UniqueName = "Galmelio_Platform_Crm_RoutesDefinitions_RouteManager", MethodName = "saveroutemanager", ModuleName = "routes", PackageName = "galmelio", ParamName1 = "routedefinitionid", ParamName2 = "employeeid")]
        public async Task<ActionResponse> SaveRouteMangerAsync(ActionRequest request, long routedefinitionid, long employeeid)
        {
            EntityOptions options = new EntityOptions()
            {
                TableName = "galmeliocrm_routedefinition",
                PkColumn = "routedefinitionid",
                Id = routedefinitionid,
                IsNewEntity = false
            };
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                {
                    "employeeid", employeeid
                }
            };
            var result = await _repository.SaveAsync(request, options, dict);
            return result;
        }
        /// <summary>
        /// Saves the source route definition with no values, then moves all of its addresses to the
        /// new route with a direct update. The returned response is that of the first save and does
        /// not include the outcome of the address update.
        /// </summary>
        [ActionMethod(ApiName = "transfer route", AppName = "crm", Description = "transfer one route customer addresses to another route", UniqueName = "Galmelio_Platform_Crm_transferroute", MethodName = "transferroute", ModuleName = "routes", PackageName = "galmelio", ParamName1 = "routedefinitionid", ParamName2 = "newroutedefinitionid")]
        public async Task<ActionResponse> TransferRouteAsync(ActionRequest request, long routedefinitionid, long newroutedefinitionid)
        {
            EntityOptions options = new EntityOptions()
            {
                TableName = "galmeliocrm_routedefinition",
                PkColumn = "routedefinitionid",
                Id = routedefinitionid,
                IsNewEntity = false
            };
            var result = await _repository.SaveAsync(request, options, null);
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            var query = $"update galmeliocrm_routeaddresses set routeid ={newroutedefinitionid} where routeid={routedefinitionid}";
            await dbcon.ExecuteAsync(GetConnectionAsync(request), query, Unibase.Data.Enums.InstructionType.Text);
            return result;
        }
        /// <summary>
        /// Autocomplete source for the names of active routes. A missing term, or the text
        /// "undefined", lists all active routes; otherwise spaces are removed before the Like
        /// match, so "north zone" is matched as "northzone". Each option uses the route name as
        /// text and value and the route definition id as its third argument, and an empty result
        /// becomes a single "No route found" option with empty values.
        /// </summary>
        [SelectMethod(ApiName = "get routes", AppName = "crm", Description = "get route names", ParamName1 = "term", ParamName2 = "authtoken", UniqueName = "galmelio_crm_getroutenames_autocomplete", MethodName = "getroutenamesnamesauto", ModuleName = "routes", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> GetEmployeeNameAsync(SelectRequest request, string term, string authtoken)
        {
            var exp = request.Filter();
            List<Option> options = new List<Option>();
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                term = term?.Replace(" ", "");
                exp &= Exp.Like(Route.Property.RouteName.ToString(), term);
            }
            exp &= Exp.Eq(Route.Property.StatusId.ToString(), 1);
            request.Filter(exp);
            var result = await GetListAsync<Route>(request);
            if (result.Result.Count() > 0)
                options = result.Result.Select(obj => new Option(obj.RouteName, obj.RouteName, obj.RouteDefinitionId.ToString())).ToList();
            else
            {
                options.Add(new Option("No route found", "", ""));
            }
            SelectResponse<List<Option>> autoCompleteoption = new SelectResponse<List<Option>>()
            {
                Result = options
            };
            return autoCompleteoption;
        }
    }
}
