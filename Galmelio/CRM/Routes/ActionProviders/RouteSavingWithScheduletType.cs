/*
 * Creates one route definition per distinct scheduled day for an employee, plus an in-active
 * route, from the JSON schedule in the form's Route field. For each schedule entry it builds a
 * route name from the employee name and day and looks up any route with that name. When the entry
 * is the first for its day, it creates the route with a freshly generated series code. Valid
 * entries whose day fits in the current month also get a schedule. Name clashes, series failures
 * and route save failures end the action with error code "1".
 */
using System.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Dynamic;
using Unibase.Core.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using System;
using Galmelio.CRM.Routes.Infos;
using Galmelio.CRM.Routes.Managers;
using Microsoft.Extensions.Logging;
using Unibase.Dependency;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Core;
using System.Dynamic;
using AutoMapper;
using System.Data.Common;

using Unibase.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Routes.Requests;
using Galmelio.CRM.Routes.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Requests;

namespace Galmelio.CRM.Routes.ActionProviders
{
    public class RouteSavingWithScheduletType : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass { get => "Galmelio.CRM.Providers.ActionProviders.RouteSavingWithScheduletType"; }
        public string FormActionName { get => "RouteSaveWithScheduleType"; }
        public string Description { get => "Route Save With ScheduleType"; }
        public UniqueKey UniqueId { get => Actions.RouteSaveWithScheduleType; }
        public int ActionType { get => 1; }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Route must hold a JSON array of SchedulerDates; a missing key throws, and this array
            // drives every route and schedule created below.
            string scheduledates = dictObj["Route"].ToString();

            List<SchedulerDates> listsched = JsonHelper.DeserializeJson<List<SchedulerDates>>(scheduledates);
            long schedulertypeid = Convert.ToInt64(dictObj["schedulertypeid"].ToString());
            string Employeename = dictObj["employeeid_employeename"].ToString();
            var EmployeeId = Convert.ToInt64(dictObj["employeeid"].ToString());
            string SeriesId = dictObj["seriesid"].ToString();
            string RouteCode = "";
            long RouteInstalledAppId = 0;
            // RouteInstalledAppId stays 0 when the routes app lookup returns no result, and that 0
            // is then written into every new route.
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            SelectResponse<InstalledApp> RoutesAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Platform_Crm_Routes_App_Routes");
            if (RoutesAppInfo.Result != null)
            { RouteInstalledAppId = RoutesAppInfo.Result.InstalledAppId; }


            // An empty schedule skips all creation, including the in-active route, and still
            // returns success.
            if (listsched.Count > 0)
            {
                // Keeps the first entry seen for each Day. If entries with RowId 1 and RowId 2
                // share a Day, only RowId 1 is kept, so a route is created once per day.
                var distinctItems = listsched.GroupBy(p => p.Day).Select(g => g.First()).ToList();
                string weektype = "";
                // Only scheduler type 2 adds the "Week-" prefix. Employee Emp1 on day 3 gives
                // "Emp1-(Week-3)" for type 2 and "Emp1-(3)" for any other type.
                if (schedulertypeid == 2)
                {
                    weektype = "Week-";
                }
                foreach (SchedulerDates date in listsched)
                {
                    long RouteId = 0;
                    string RouteName = Employeename + "-(" + weektype + date.Day.ToString() + ")";
                    var select = new Select()
                    .From("galmeliocrm_routedefinition")
                    .Where("routename", RouteName)
                    .Columns("routedefinitionid");
                    // The name lookup runs for every entry, so a later entry for a day already
                    // handled takes its RouteId from this query rather than from a save below.
                    RouteId = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(srequest), select.ToString(), InstructionType.Text, select.GetParameters(SqlDialect.Default()));
                    // Matching on SchedulerDate, Day and RowId tells whether this entry is the one
                    // kept for its Day; only then is a new route created.
                    int index = distinctItems.FindIndex(x => x.SchedulerDate == date.SchedulerDate && x.Day == date.Day && x.RowId == date.RowId);
                    if (index != -1)
                    {
                        // A kept entry whose route name already exists stops the action here, and
                        // no later entries are processed.
                        if (RouteId > 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Route '" + RouteName + "' Already Exists");
                        }
                        ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                        GenerateSeries Routeseriesrequest = new GenerateSeries
                        {
                            SeriesId = Convert.ToInt64(SeriesId),
                            TransactionDate = DateTime.Now,
                            TableName = "galmeliocrm_routedefinition",
                            SeriesColumnName = "code"
                        };
                        // Each new route draws its own code from the series given by seriesid on
                        // the form, dated now.
                        ActionResponse<GeneratedSeries> seriesCode = await seriesManager.GenerateSeriesCodeAsync(request, Routeseriesrequest);
                        if (seriesCode.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", seriesCode.Message);
                        }
                        RouteCode = seriesCode.Result.SeriesCode;
                        EntityOptions options = new Unibase.Platform.Data.EntityOptions();
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        options.Id = 0;
                        options.IsNewEntity = true;
                        // The new-entity markers go both into the options and into the saved
                        // dictionary with an Id of 0, and routedefinitionid is declared as the
                        // identity key.
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                        options.IsIdentity = true;
                        options.PkColumn = "routedefinitionid";
                        options.TableName = "galmeliocrm_routedefinition";
                        dict.Add("statusid", 1);
                        dict.Add("schedulerdate", date.Day.ToString());
                        dict.Add("schedulertypeid", schedulertypeid);
                        dict.Add("employeeid", Convert.ToInt64(EmployeeId));
                        dict.Add("routename", RouteName);
                        dict.Add("seriesid", Convert.ToInt64(SeriesId));
                        dict.Add("code", RouteCode);
                        dict.Add("installedappid", RouteInstalledAppId);
                        ActionResponse Result = await _repository.SaveAsync(request, options, dict);
                        if (Result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", Result.Message);
                        }
                        IDictionary<string, object> scheduleResponse = Result.Result as IDictionary<string, object>;
                        // The saved key comes back under _Id and becomes the RouteId used by the
                        // schedule below.
                        RouteId = Convert.ToInt64(scheduleResponse["_Id"].ToString());
                    }
                    // Invalid entries still take part in route creation above but get no schedule.
                    if (date.IsValid)
                    {
                        Galmelio.CRM.Routes.Requests.RouteSchedule routesaveres = new Galmelio.CRM.Routes.Requests.RouteSchedule();
                        DateTime now = DateTime.Now;
                        routesaveres.RouteId = RouteId;
                        routesaveres.AssignedTo = EmployeeId;
                        // Schedules are placed in the current month. SchedulerDate "15" gives the
                        // 15th of this month, while "31" in a 30-day month, or a non-number such
                        // as "undefined", leaves ScheduledDate at its default and no schedule is
                        // saved.
                        int TotalDays = DateTime.DaysInMonth(now.Year, now.Month);
                        DateTime ScheduledDate = default;
                        if (!string.IsNullOrEmpty(date.SchedulerDate) && int.TryParse(date.SchedulerDate, out int scheduledDay) && scheduledDay <= TotalDays)
                        {
                            ScheduledDate = new DateTime(now.Year, now.Month, Convert.ToInt32(date.SchedulerDate));
                        }

                        // ScheduledDate is DateTime.MinValue whenever the parse or range check
                        // above failed, so this test also screens out day values that did not fit
                        // the month.
                        if (!string.IsNullOrEmpty(date.SchedulerDate) && date.SchedulerDate != "undefined" && ScheduledDate != DateTime.MinValue)
                        {
                            routesaveres.ScheduleDate = ScheduledDate;
                            IRouteManager _routeManager = DependencyConfig.Resolve<IRouteManager>();
                            ActionResponse<Galmelio.CRM.Routes.Infos.RouteSchedule> saveSchedule = await _routeManager.SaveScheduleAsync(request, routesaveres);
                        }
                    }
                }
                // A further series code is generated after the loop for the in-active route; it is
                // requested even when that route already exists.
                ISeriesManager seriesManagers = DependencyConfig.Resolve<ISeriesManager>();
                GenerateSeries Routeseriesrequests = new GenerateSeries
                {
                    SeriesId = Convert.ToInt64(SeriesId),
                    TransactionDate = DateTime.Now,
                    TableName = "galmeliocrm_routedefinition",
                    SeriesColumnName = "code"
                };
                ActionResponse<GeneratedSeries> seriesCodes = await seriesManagers.GenerateSeriesCodeAsync(request, Routeseriesrequests);
                if (seriesCodes.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", seriesCodes.Message);
                }
                RouteCode = seriesCodes.Result.SeriesCode;

                // The in-active route is found by name, for example "Emp1-(In-Active)", and
                // created only when the lookup returns 0.
                string InActiveRouteName = Employeename + "-(In-Active)";
                var select1 = new Select()
                .From("galmeliocrm_routedefinition")
                .Where("routename", InActiveRouteName)
                .Columns("routedefinitionid");
                long InActiveRouteId = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(srequest), select1.ToString(), InstructionType.Text, select1.GetParameters(SqlDialect.Default()));
                if (InActiveRouteId == 0)
                {
                    EntityOptions optionsinactive = new Unibase.Platform.Data.EntityOptions();
                    Dictionary<string, object> dicts = new Dictionary<string, object>();
                    optionsinactive.Id = 0;
                    optionsinactive.IsNewEntity = true;
                    dicts.Add("__IsNewEntity", true);
                    dicts.Add("__Id", 0);
                    optionsinactive.IsIdentity = true;
                    optionsinactive.PkColumn = "routedefinitionid";
                    optionsinactive.TableName = "galmeliocrm_routedefinition";
                    dicts.Add("statusid", 1);
                    // Unlike the day routes, it has no schedulerdate and sets inactiveroute to
                    // true.
                    dicts.Add("schedulerdate", null);
                    dicts.Add("schedulertypeid", Convert.ToInt32(schedulertypeid));
                    dicts.Add("employeeid", Convert.ToInt64(EmployeeId));
                    dicts.Add("routename", InActiveRouteName);
                    dicts.Add("inactiveroute", true);
                    dicts.Add("seriesid", Convert.ToInt64(SeriesId));
                    dicts.Add("code", RouteCode);
                    dicts.Add("installedappid", RouteInstalledAppId);
                    ActionResponse Results = await _repository.SaveAsync(request, optionsinactive, dicts);
                }

            }
            FormActionResponse Returnresponse = new FormActionResponse();
            // The result carries no object, only the incoming key.
            Returnresponse.Obj = null;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
           Actions.RouteSaveWithScheduleType
        };
    }
}
