/*
 * Runs the CRM route endpoints and route form actions through the shared host. Each test seeds
 * route definitions, stops, schedules, trips or manager changes with SQL, calls one action, and
 * checks the reply message and the rows it changed. Route names and customer names carry GUIDs so
 * that lookups in the shared database find only this test's rows. Employee 7 is the default owner
 * and assignee throughout. The manager-change helpers write a definition row and its route link
 * together, and the stage-change tests depend on the versionguid that NewManagerChangeAsync
 * returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>001_GalmelioCRMRoutes through the host.</summary>
    [Collection("host")]
    public class RoutesTests
    {
        /// <summary>
        /// Shared through the "host" collection, as in the other host-backed test classes.
        /// </summary>
        private readonly HostFixture _host;

        public RoutesTests(HostFixture host) { _host = host; }

        /// <summary>
        /// The day of the month with no leading zero, for example "7" on the 7th. The tests use it
        /// as a scheduler date token.
        /// </summary>
        private static readonly string Today = DateTime.Today.Day.ToString();

        private static Task<long> NewRouteAsync(string dates = null, long employee = 7, int type = 1) =>
            IdAsync("insert into galmeliocrm_routedefinition (routename, employeeid, schedulertypeid, schedulerdate, statusid, tenantid) values (@n, @e, @t, @d, 1, 1) returning routedefinitionid",
                ("n", "Route " + Guid.NewGuid()), ("e", employee), ("t", type), ("d", dates));

        /// <summary>A customer stop on the route: its routeaddressid, contactaddressid, contactid and name.</summary>
        private static async Task<(long Stop, long Address, long Contact, string Name)> NewStopAsync(long route)
        {
            var name = "Customer " + Guid.NewGuid();
            var ids = ((string)await SqlAsync("with c as (insert into galmeliocrm_contacts (contactname, statusid, tenantid) values (@n, 1, 1) returning contactid), " +
                "a as (insert into galmeliocrm_contactaddress (contactid, addressname, cityid, statusid, tenantid) select contactid, @n, 0, 1, 1 from c returning contactaddressid, contactid) " +
                "insert into galmeliocrm_routeaddresses (routeid, contactaddressid, routeindex, statusid, tenantid) select @r, contactaddressid, 1, 1, 1 from a " +
                "returning concat_ws(',', routeaddressid, contactaddressid, (select contactid from a))", ("n", name), ("r", route))).Split(',');
            return (long.Parse(ids[0]), long.Parse(ids[1]), long.Parse(ids[2]), name);
        }

        /// <summary>
        /// Starts a trip today in UTC to the stop's address, with the route as refid. Tests use
        /// this to mark a stop as visited today.
        /// </summary>
        private static Task<object> NewTripAsync(long route, (long Stop, long Address, long Contact, string Name) stop) =>
            SqlAsync("insert into galmeliogpstracking_trips (contactid, toaddressid, refid, tripstatusid, startdate, createdby, tenantid) values (@c, @a, @r, 1, now() at time zone 'utc', 7, 1)",
                ("c", stop.Contact), ("a", stop.Address), ("r", route));

        /// <summary>
        /// The schedule date is current_date plus the given days, so 1 means tomorrow.
        /// </summary>
        private static Task<long> NewScheduleAsync(long route, long assignee = 7, int days = 0) =>
            IdAsync("insert into galmeliocrm_routeschedule (routeid, scheduledate, assignedto, statusid, tenantid) values (@r, current_date + @d, @a, 1, 1) returning routescheduleid", ("r", route), ("d", days), ("a", assignee));

        /// <summary>A manager change of the route to a new DSR, from today on for the given days.</summary>
        private static async Task<(long Id, string Guid)> NewManagerChangeAsync(long route, long newDsr, int fromDays = 0, int days = 3, long stage = 0)
        {
            var guid = Guid.NewGuid().ToString();
            // The change is from employee 7 to newDsr, running from current_date+fromDays to
            // current_date+fromDays+days. For example, the defaults cover today through today+3.
            // The link row that follows ties the definition to the route, using the route for both
            // routeid and refid.
            var id = await IdAsync("insert into galmeliocrm_changeroutemanagerdefinition (olddsrid, newdsrid, fromdate, todate, stageid, versionguid, statusid, tenantid) values (7, @n, current_date + @f, current_date + @f + @d, @s, @g, 1, 1) returning routemanagerdefinitionid",
                ("n", newDsr), ("f", fromDays), ("d", days), ("s", stage), ("g", guid));
            await SqlAsync("insert into galmeliocrm_changeroutemanager (routemanagerdefinitionid, routemanagerdefinitiontypeid, routeid, refid, statusid, tenantid) values (@d, 2, @r, @r, 1, 1)", ("d", id), ("r", route));
            return (id, guid);
        }

        /// <summary>
        /// Posts to a route form action by its suffix, with pk as the saved key. user, when given,
        /// changes who makes the call.
        /// </summary>
        private Task<JToken> Form(string action, long pk, object requestObject, long? user = null) =>
            _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_" + action, new { defaultPKValue = pk, requestObject }, user);

        /// <summary>
        /// A DocParameters array with one change-of-DSR document, running from today to today+5 in
        /// yyyy-MM-dd format.
        /// </summary>
        private static object ChangeOfDsr(long newDsr, long oldDsr) =>
            new[] { new { DocType = "galmeliocrm_changeroutemanagerdefinition", Parameters = new { newdsrid = newDsr, olddsrid = oldDsr, fromdate = DateTime.Today.ToString("yyyy-MM-dd"), todate = DateTime.Today.AddDays(5).ToString("yyyy-MM-dd") } } };

        [Fact]
        public async Task SaveRouteStoresTheDatesOfTheRoute()
        {
            var id = await NewRouteAsync();
            // The pipe-delimited day list is expected to be stored exactly as posted.
            var result = await _host.PostAsync($"/action/galmelio/crm/routes/saveroute?date=|3|10|&routeid={id}");
            Assert.Equal("Date Saved Successfully", (string)result["Message"]);
            Assert.Equal("|3|10|", await SqlAsync("select schedulerdate from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id)));
        }

        [Fact]
        public async Task DeleteRouteRemovesOneDateAndKeepsTheOthers()
        {
            // Each day is wrapped in pipes, so neighbouring days share "||". Removing "|3|" from
            // "|3||10|" leaves "|10|".
            var id = await NewRouteAsync("|3||10|");
            await _host.PostAsync($"/action/galmelio/crm/routes/deleteroute?date=3&routeid={id}");
            Assert.Equal("|10|", await SqlAsync("select schedulerdate from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id)));
        }

        [Fact]
        public async Task WeekDaysSchedulerSavesAScheduleForEachDay()
        {
            var id = await NewRouteAsync();
            var today = DateTime.Today.Day;
            // The second day is tomorrow, capped at the month's last day. On the 31st of a 31-day
            // month both entries are "31", so one schedule is expected instead of two.
            var days = new[] { today.ToString(), Math.Min(today + 1, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)).ToString() };
            var result = await _host.PostAsync("/action/galmelio/crm/routes/saveweekdaysscheduler", new { RouteId = id, AssignedTo = 7, WeekWise = days });
            Assert.Equal("Route Refreshed Successfully", (string)result["Message"]);
            Assert.Equal((long)(days[0] == days[1] ? 1 : 2), await SqlAsync("select count(*) from galmeliocrm_routeschedule where routeid = @id", ("id", id)));
        }

        [Fact]
        public async Task DateWiseSchedulerSavesTodaysSchedule()
        {
            var id = await NewRouteAsync();
            var result = await _host.PostAsync("/action/galmelio/crm/routes/savedatewisescheduler", new { RouteId = id, AssignedTo = 7, SchedulerDates = new[] { Today } });
            // This message has a lower-case "successfully", unlike the other scheduler actions.
            // The assertion matches it exactly.
            Assert.Equal("Route Refreshed successfully", (string)result["Message"]);
            Assert.Equal(1L, await SqlAsync("select count(*) from galmeliocrm_routeschedule where routeid = @id and scheduledate = current_date", ("id", id)));
        }

        [Fact]
        public async Task WeekWiseSchedulerSavesTheChosenDayOfTheWeek()
        {
            var id = await NewRouteAsync();
            var none = new string[0];
            // "2" is the Monday of days 1 to 7.
            var result = await _host.PostAsync("/action/galmelio/crm/routes/saveweekwisescheduler", new { RouteId = id, AssignedTo = 7, FirstWeek = new[] { "2" }, SecondWeek = none, ThirdWeek = none, FourthWeek = none, FifthWeek = none });
            Assert.Equal("Route Refreshed Successfully", (string)result["Message"]);
            // Only schedules in days 1 to 7 are read. ISO day 1 is Monday, and the extracted
            // numeric is converted to decimal before comparing with 1.0m.
            Assert.Equal(1.0m, Convert.ToDecimal(await SqlAsync("select extract(isodow from scheduledate) from galmeliocrm_routeschedule where routeid = @id and extract(day from scheduledate) <= 7", ("id", id))));
        }

        [Fact]
        public async Task ConfigureRoutesSchedulesTheDatesOfEveryActiveRoute()
        {
            // A fresh employee with today's day in the date list, which configureroutes is
            // expected to turn into a schedule for today.
            var id = await NewRouteAsync($"|{Today}|", NewId());
            var result = await _host.PostAsync("/action/galmelio/crm/routes/configureroutes");
            Assert.Equal("All Routes Re-Configured Successfully", (string)result["Message"]);
            Assert.Equal(1L, await SqlAsync("select count(*) from galmeliocrm_routeschedule where routeid = @id and scheduledate = current_date", ("id", id)));
        }

        [Fact]
        public async Task ReconfigureAllRoutesLogsARouteWhoseDatesDoNotFitItsType()
        {
            // "|mon|" is not a day number, so a type 1 route cannot use it. The run is expected to
            // end with partial errors and to log this route by name.
            var id = await NewRouteAsync("|mon|");
            var name = (string)await SqlAsync("select routename from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id));
            var result = await _host.PostAsync("/action/galmelio/crm/routes/reconfigureallroutes");
            Assert.Equal("Re-Configure All Routes Completed With Partial Errors", (string)result["Message"]);
            Assert.Equal(1L, await SqlAsync("select count(*) from unibase_apilogs where apiname = 'Re-Configure All Routes' and stacktrace like @n", ("n", $"%DateWise Route - '{name}'%")));
        }

        [Fact]
        public async Task InactiveRouteSchedulesClosesTheSchedulesAndStops()
        {
            var id = await NewRouteAsync();
            await NewStopAsync(id);
            await NewScheduleAsync(id);
            var result = await _host.PostAsync($"/action/galmelio/crm/routes/inactiverouteschedules?routeid={id}");
            Assert.Equal("Route Schedules InActivated Successfully", (string)result["Message"]);
            // The route has one schedule and one stop, both created with statusid 1. A total of 6
            // shows that both statuses were changed.
            Assert.Equal(6L, await SqlAsync("select (select sum(statusid) from galmeliocrm_routeschedule where routeid = @id) + (select sum(statusid) from galmeliocrm_routeaddresses where routeid = @id)", ("id", id)));
        }

        [Fact]
        public async Task SaveRouteManagerMovesTheRouteToTheEmployee()
        {
            var id = await NewRouteAsync();
            var employee = NewId();
            await _host.PostAsync($"/action/galmelio/crm/routes/saveroutemanager?routedefinitionid={id}&employeeid={employee}");
            Assert.Equal(employee, await SqlAsync("select employeeid from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id)));
        }

        [Fact]
        public async Task SaveRoutesLogWritesTheLogAsTheUser()
        {
            var id = await NewRouteAsync();
            var result = await _host.PostAsync($"/action/galmelio/crm/routes/saverouteslog?routeid={id}&logtypeid=2&oldvalue=old&refid=5");
            Assert.Equal("Routes Log Saved Successfully", (string)result["Message"]);
            // The fields are logtypeid, oldvalue, refid and createdby. The last one is expected to
            // be 7, the acting user when no user is passed.
            Assert.Equal("2 old 5 7", await SqlAsync("select concat_ws(' ', logtypeid, oldvalue, refid, createdby) from galmeliocrm_routeslog where routeid = @id", ("id", id)));
        }

        [Fact]
        public async Task TransferRouteMovesTheStopsToTheNewRoute()
        {
            var (from, to) = (await NewRouteAsync(), await NewRouteAsync());
            var stop = await NewStopAsync(from);
            await _host.PostAsync($"/action/galmelio/crm/routes/transferroute?routedefinitionid={from}&newroutedefinitionid={to}");
            Assert.Equal(to, await SqlAsync("select routeid from galmeliocrm_routeaddresses where routeaddressid = @id", ("id", stop.Stop)));
        }

        [Fact]
        public async Task DeleteRouteAddressRemovesTheStop()
        {
            var id = await NewRouteAsync();
            var stop = await NewStopAsync(id);
            // A second stop is added so the route keeps one customer after the delete, which the
            // action requires.
            await NewStopAsync(id);
            var result = await _host.PostAsync($"/action/galmelio/crm/routes/deleterouteaddress?routeaddressid={stop.Stop}&routeid={id}");
            Assert.Equal("Route Address Deleted Successfully", (string)result["Message"]);
            Assert.Equal(1L, await SqlAsync("select count(*) from galmeliocrm_routeaddresses where routeid = @id", ("id", id)));
        }

        [Fact]
        public async Task DeleteRouteAddressRefusesTheLastCustomerAndAStopVisitedToday()
        {
            var id = await NewRouteAsync();
            var stop = await NewStopAsync(id);
            var path = $"/action/galmelio/crm/routes/deleterouteaddress?routeaddressid={stop.Stop}&routeid={id}";
            // With one stop the delete is refused. After a second stop is added and the first gets
            // a trip today, the delete is refused again, this time naming the visited customer.
            // Both stops remain.
            Assert.Equal("Atleast one Customer is required", (string)(await _host.PostAsync(path))["Message"]);
            await NewStopAsync(id);
            await NewTripAsync(id, stop);
            Assert.Equal(stop.Name, (string)(await _host.PostAsync(path))["Message"]);
            Assert.Equal(2L, await SqlAsync("select count(*) from galmeliocrm_routeaddresses where routeid = @id", ("id", id)));
        }

        [Fact]
        public async Task AssignedRoutesByScheduleDatesListsTheOldDsrsScheduledRoutes()
        {
            var employee = NewId();
            var id = await NewRouteAsync(employee: employee);
            // The schedule is tomorrow, which falls inside the posted range of today to today+5.
            await NewScheduleAsync(id, employee, 1);
            var result = await _host.PostAsync("/action/galmelio/crm/routes/getassignedroutesbyscheduledates", new { OldDSRId = employee, FromDate = DateTime.Today, ToDate = DateTime.Today.AddDays(5) });
            Assert.Equal(id, (long)result["Result"].Single()["RouteDefinitionId"]);
        }

        [Fact]
        public async Task SaveGpsTrackingTripStartsOneTripADayWithItsCheckIn()
        {
            const string app = "Galmelio_Extension_Tracks_Trips_App_Trips";
            await AppAsync(app);
            // Adds a 'Started' stage for the trips app, because the trip action needs the app
            // installed and this stage present.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) select installedappid, 'Started', @ss, 1 from unibase_installedapps where uniquename = @u", ("ss", await StageStatusAsync(1)), ("u", app));
            var id = await NewRouteAsync();
            var stop = await NewStopAsync(id);
            // A minimal base64 data URI stands in for the check-in image.
            var trip = new { RouteId = id, ContactId = stop.Contact, ContactAddressId = stop.Address, TripStatusId = 1, RefstatusId = 1, ImageURL = "data:image/png;base64,AAAA" };
            Assert.Equal("Route Started", (string)(await _host.PostAsync("/action/galmelio/crm/routes/savegpstrackingtrip", trip))["Message"]);
            Assert.Equal("Route Started", (string)(await _host.PostAsync("/action/galmelio/crm/routes/savegpstrackingtrip", trip))["Message"]);
            // The posts are made twice, but the result should be one distinct trip, one logged
            // image and a GPS-locked address. The 't' is how PostgreSQL prints true inside
            // concat_ws.
            Assert.Equal("1 1 t", await SqlAsync("select concat_ws(' ', count(distinct t.tripid), count(l.imageurl), bool_and(a.isgpslock)) from galmeliogpstracking_trips t join galmeliogpstracking_triplogs l on l.tripid = t.tripid " +
                "join galmeliocrm_contactaddress a on a.contactaddressid = t.toaddressid where t.toaddressid = @a", ("a", stop.Address)));
        }

        [Fact]
        public async Task AddressRouteByRouteIdListsTheStopsWithTheirCustomers()
        {
            var id = await NewRouteAsync();
            var stop = await NewStopAsync(id);
            var result = await _host.PostAsync($"/select/galmelio/crm/routes/getaddressroutebyrouteid?routeid={id}");
            Assert.Equal(stop.Name, (string)result["Result"].Single()["ContactName"]);
        }

        [Fact]
        public async Task AssignedRouteListsTheCustomersOnTheRouteWithTheirIndex()
        {
            var id = await NewRouteAsync();
            // These addresses carry routeid and routeindex directly, with a real city, instead of
            // going through galmeliocrm_routeaddresses as NewStopAsync does.
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('City', 1) returning cityid");
            var names = new[] { "Customer " + Guid.NewGuid(), "Customer " + Guid.NewGuid() };
            for (int i = 0; i < names.Length; i++)
                await SqlAsync("with c as (insert into galmeliocrm_contacts (contactname, statusid, tenantid) values (@n, 1, 1) returning contactid) " +
                    "insert into galmeliocrm_contactaddress (contactid, addressname, cityid, routeid, routeindex, statusid, tenantid) select contactid, @n, @c, @r, @i, 1, 1 from c",
                    ("n", names[i]), ("c", city), ("r", id), ("i", i + 1));
            var result = await _host.GetAsync($"/select/galmelio/crm/routes/getassignedroute?routedefinitionid={id}");
            // The rows are sorted by RouteIndex first, so the order of the reply does not matter.
            Assert.Equal($"{names[0]} 1, {names[1]} 2", string.Join(", ", result["Result"].OrderBy(a => (int)a["RouteIndex"]).Select(a => $"{a["ContactName"]} {a["RouteIndex"]}")));
        }

        [Fact]
        public async Task MyRoutesListsTheUsersRoutesScheduledToday()
        {
            var user = NewId();
            // Both routes belong to the user, but only one is scheduled today. Single proves that
            // tomorrow's route is left out.
            var (today, tomorrow) = (await NewRouteAsync(employee: user), await NewRouteAsync(employee: user));
            await NewScheduleAsync(today, user);
            await NewScheduleAsync(tomorrow, user, 1);
            var result = await _host.PostAsync("/select/galmelio/crm/routes/getmyroutes", user: user);
            Assert.Equal(today, (long)result["Result"].Single()["RouteDefinitionId"]);
        }

        [Fact]
        public async Task RouteNamesAutoCompleteFindsTheRouteOrSaysNone()
        {
            var id = await NewRouteAsync();
            var name = (string)await SqlAsync("select routename from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id));
            // Substring(6) drops "Route ", so the term is the GUID part of the name. A fresh GUID
            // then matches nothing, and the reply is a single item labelled as none.
            var found = await _host.PostAsync($"/select/galmelio/crm/routes/getroutenamesnamesauto?term={name.Substring(6)}");
            Assert.Equal(id.ToString(), (string)found["Result"].Single()["Id"]);
            var none = await _host.PostAsync($"/select/galmelio/crm/routes/getroutenamesnamesauto?term={Guid.NewGuid()}");
            Assert.Equal("No route found", (string)none["Result"].Single()["Label"]);
        }

        [Fact]
        public async Task RoutesByEmployeeIdListsTheActiveRoutes()
        {
            var employee = NewId();
            var id = await NewRouteAsync(employee: employee);
            // A second route for the same employee is set to status 3 and is expected to be
            // excluded.
            await SqlAsync("update galmeliocrm_routedefinition set statusid = 3 where routedefinitionid = @id", ("id", await NewRouteAsync(employee: employee)));
            var result = await _host.PostAsync($"/select/galmelio/crm/routes/getroutesbyemployeeid?employeeid={employee}");
            Assert.Equal(id, (long)result["Result"].Single()["RouteDefinitionId"]);
        }

        [Fact]
        public async Task TodayTripByRouteIdNamesTheCustomerVisitedToday()
        {
            var id = await NewRouteAsync();
            var stop = await NewStopAsync(id);
            await NewTripAsync(id, stop);
            // Result is a plain string holding the visited customer's name, not a list.
            Assert.Equal(stop.Name, (string)(await _host.PostAsync($"/select/galmelio/crm/trips/gettodaytripbyrouteid?routeid={id}"))["Result"]);
        }

        [Fact]
        public async Task AddingNewEmployeeMovesTheRouteToTheNewManager()
        {
            var id = await NewRouteAsync();
            var manager = NewId();
            // The pk is the route, and the new manager comes from RequestObj.
            await Form("AddingNewEmployee", id, new { RequestObj = new { newmanagerid = manager } });
            Assert.Equal(manager, await SqlAsync("select employeeid from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id)));
        }

        [Fact]
        public async Task SaveChangeRouteManagerKeepsTheSubmittedRoutes()
        {
            var id = await NewRouteAsync();
            // A bare definition row serves as the saved key. The submitted routes travel as a JSON
            // string in ChangeRouteManager.
            var definition = await IdAsync("insert into galmeliocrm_changeroutemanagerdefinition (statusid, tenantid) values (1, 1) returning routemanagerdefinitionid");
            var result = await Form("SaveChangeRouteManager", definition, new { RequestObj = new { ChangeRouteManager = JsonConvert.SerializeObject(new[] { new { RouteId = id, RouteName = "R" } }) }, DocParameters = ChangeOfDsr(NewId(), 7) });
            Assert.Equal("success", (string)result["Message"]);
            Assert.Equal(id, await SqlAsync("select routeid from galmeliocrm_changeroutemanager where routemanagerdefinitionid = @d and statusid = 1", ("d", definition)));
        }

        [Fact]
        public async Task ChangeRouteManagerRefusesTheSamePersonAndARouteAlreadyChanged()
        {
            // Old and new DSR are both 5. The status is lower-cased, so either casing of "error"
            // passes.
            var result = await Form("SaveChangeRouteManager", 1, new { RequestObj = new { }, DocParameters = ChangeOfDsr(5, 5) });
            Assert.Equal("error", ((string)result["Status"]).ToLowerInvariant());
            Assert.Equal("Route DSR, Alternate DSR cannot be same", (string)result["Message"]);
            var id = await NewRouteAsync();
            // The existing change covers today through today+3, which overlaps the new request's
            // today through today+5. The refusal quotes the RouteName from the submitted JSON.
            await NewManagerChangeAsync(id, NewId());
            result = await Form("SaveChangeRouteManager", 0, new { RequestObj = new { ChangeRouteManager = JsonConvert.SerializeObject(new[] { new { RouteId = id, RouteName = "R" } }) }, DocParameters = ChangeOfDsr(NewId(), 7) });
            Assert.Equal("Alternate DSR is already assigned to route 'R' for the selected date range.", (string)result["Message"]);
        }

        [Fact]
        public async Task ChangeSchedulerTypeCopiesTheCustomersOfTheOldRoute()
        {
            var (old, id) = (await NewRouteAsync(), await NewRouteAsync());
            var stop = await NewStopAsync(old);
            await Form("ChangeSchedulerType", id, new { RequestObj = new { refrouteid = old } });
            Assert.Equal(stop.Address, await SqlAsync("select contactaddressid from galmeliocrm_routeaddresses where routeid = @id", ("id", id)));
        }

        [Fact]
        public async Task ChangeSchedulerTypeWithTheReferenceRouteLeftEmptyCopiesNone()
        {
            var id = await NewRouteAsync();
            // An empty refrouteid must still succeed and copy no stops.
            var result = await Form("ChangeSchedulerType", id, new { RequestObj = new { refrouteid = "" } });
            Assert.Equal("success", (string)result["Message"]);
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocrm_routeaddresses where routeid = @id", ("id", id)));
        }

        [Fact]
        public async Task DuplicateRouteClearsTheKeysAndCode()
        {
            var result = await Form("DuplicateRoute", 5, new { routeid = 5, routedefinitionid = 5, code = "R-5", routename = "North" });
            // The keys come back as 0, the code as empty and the flag as "True", which is
            // Newtonsoft's bool-to-string form. The name stays the same. The empty code leaves two
            // spaces in the joined text, giving "0 0  True North".
            Assert.Equal("0 0  True North", string.Join(" ", new[] { "routeid", "routedefinitionid", "code", "isduplicateroute", "routename" }.Select(k => (string)result["Result"]["Obj"][k])));
        }

        [Fact]
        public async Task RouteIndexUpdatePlacesTheStopAfterTheOthers()
        {
            var id = await NewRouteAsync();
            for (int i = 0; i < 3; i++) await NewStopAsync(id);
            var obj = (await Form("RouteIndexUpdate", 0, new { routeaddress_routeid = id, routeindex = 0, remoteid = 9 }))["Result"]["Obj"];
            // With three stops on the route, the returned index is expected to be 3 and remoteid
            // is reset from 9 to 0.
            Assert.Equal((3, 0), ((int)obj["routeindex"], (int)obj["remoteid"]));
        }

        [Fact]
        public async Task RouteSaveWithScheduleTypeMakesADayRouteAndAnInactiveOneOnce()
        {
            // A fresh series with prefix RT, so the two routes created are expected to get codes
            // RT0001 and RT0002.
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, tenantid) values ('Routes', 'RT', 1) returning seriesid");
            var employee = "Employee " + Guid.NewGuid();
            var form = new { Route = JsonConvert.SerializeObject(new[] { new { RowId = 1, SchedulerDate = Today, Day = "3", IsValid = true } }), schedulertypeid = 1, employeeid_employeename = employee, employeeid = 7, seriesid = series };
            Assert.Equal("Success", (string)(await Form("RouteSaveWithScheduleType", 0, form))["Message"]);
            // The day route (name ending "-(3)") gets today's schedule, and the "-(In-Active)"
            // route gets none. Each is counted per route code.
            Assert.Equal("RT0001 1, RT0002 0", await SqlAsync("select string_agg(code || ' ' || (select count(*) from galmeliocrm_routeschedule s where s.routeid = r.routedefinitionid and s.scheduledate = current_date), ', ' order by code) " +
                "from galmeliocrm_routedefinition r where routename in (@n || '-(3)', @n || '-(In-Active)')", ("n", employee)));
            // The identical form posted again is refused, because the day route's name already
            // exists.
            Assert.Equal($"Route '{employee}-(3)' Already Exists", (string)(await Form("RouteSaveWithScheduleType", 0, form))["Message"]);
        }

        [Fact]
        public async Task SaveRouteSchedulesSchedulesTheDaysForTheChangedManager()
        {
            // Adds the doctype for the change link table only if it is missing.
            await SqlAsync("insert into unibase_doctypes (doctypename, tablename, tenantid) select @t, @t, 1 where not exists (select 1 from unibase_doctypes where doctypename = @t)", ("t", "galmeliocrm_changeroutemanager"));
            var id = await NewRouteAsync();
            var dsr = NewId();
            // The change is at stage StageAsync(2) and covers today. The schedule is posted with
            // assignee 7, but it is expected to be assigned to the new DSR.
            await NewManagerChangeAsync(id, dsr, stage: await StageAsync(2));
            var scheduler = JsonConvert.SerializeObject(new { RouteId = id, AssignedTo = 7, SchedulerType = 1, SchedulerDates = new[] { Today } });
            Assert.Equal("success", (string)(await Form("SaveRouteSchedules", id, new { RequestObj = new { scheduler, routeid = id } }))["Message"]);
            Assert.Equal(dsr, await SqlAsync("select assignedto from galmeliocrm_routeschedule where routeid = @id and scheduledate = current_date", ("id", id)));
        }

        [Fact]
        public async Task SaveRouteSchedulesRefusesASchedulerWithoutDays()
        {
            // Scheduler type 3 with an empty WeekWise is refused before any route lookup matters.
            var scheduler = JsonConvert.SerializeObject(new { RouteId = 1, SchedulerType = 3, WeekWise = new string[0] });
            Assert.Equal("Please Select Days To Schedule Route For The Current Month.", (string)(await Form("SaveRouteSchedules", 1, new { RequestObj = new { scheduler } }))["Message"]);
        }

        [Fact]
        public async Task StartTripGroupValidationLetsAUserWithoutAnOpenGroupStart()
        {
            // A fresh user id has no trip group, so starting is allowed.
            Assert.Equal("Success", (string)(await Form("StartTripGroupValidation", 0, new { }, NewId()))["Message"]);
        }

        [Fact]
        public async Task StartTripGroupValidationRefusesAUserWithAGroupOpenToday()
        {
            var user = NewId();
            // Opens a trip group today for this user. The validation is then expected to refuse a
            // second one.
            await SqlAsync("insert into galmeliogpstracking_tripgroups (tripgroupstatusid, startdate, createdby, tenantid) values (1, now() at time zone 'utc', @u, 1)", ("u", user));
            var result = await Form("StartTripGroupValidation", 0, new { }, user);
            Assert.Equal("error Trip Group Already Started", ((string)result["Status"]).ToLowerInvariant() + " " + result["Message"]);
        }

        /// <summary>
        /// Moves the change with this versionguid from stage 0 to the given stage through the field
        /// endpoint.
        /// </summary>
        private Task<JToken> StageChangeAsync(string guid, long stage) =>
            _host.PostAsync("/field/Galmelio_ADMIN_CRM_CRM_ACTION_ChangeRouteManagerDefinitionStageChange", new { versionguid = guid, oldId = 0, newId = stage });

        [Fact]
        public async Task StageChangeHandsTheSchedulesToTheNewDsrAndLocksThePlan()
        {
            var id = await NewRouteAsync();
            // The schedule is tomorrow for employee 7, inside the change's window of today through
            // today+3.
            var schedule = await NewScheduleAsync(id, 7, 1);
            var dsr = NewId();
            var change = await NewManagerChangeAsync(id, dsr);
            Assert.Equal("Stage Change Successful", (string)(await StageChangeAsync(change.Guid, await StageAsync(2)))["Message"]);
            // The schedule should now belong to the new DSR, and the plan's issystemlock should
            // print as 't'.
            Assert.Equal($"{dsr} t", await SqlAsync("select concat_ws(' ', (select assignedto from galmeliocrm_routeschedule where routescheduleid = @s), issystemlock) from galmeliocrm_changeroutemanagerdefinition where routemanagerdefinitionid = @d",
                ("s", schedule), ("d", change.Id)));
        }

        [Fact]
        public async Task StageChangeRefusesAnUnknownPlanAPastStartAndAStartedTrip()
        {
            var stage = await StageAsync(2);
            // The first refusal is for a random versionguid that matches no plan.
            Assert.Equal("ChangeRouteManagerDefInfo Not Found.", (string)(await StageChangeAsync(Guid.NewGuid().ToString(), stage))["Message"]);
            var id = await NewRouteAsync();
            // The second refusal is for a change starting yesterday (fromDays -1).
            Assert.Equal("From Date cannot be lesser than Current Date.", (string)(await StageChangeAsync((await NewManagerChangeAsync(id, NewId(), -1)).Guid, stage))["Message"]);
            var name = (string)await SqlAsync("select routename from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id));
            // The third refusal comes after a schedule today and a trip today on the route. The
            // message names the route.
            await NewScheduleAsync(id);
            await NewTripAsync(id, await NewStopAsync(id));
            Assert.Equal($"Trip Already Started for Route - {name}, Kindly change the dates/routes and confirm.", (string)(await StageChangeAsync((await NewManagerChangeAsync(id, NewId())).Guid, stage))["Message"]);
        }
    }
}
