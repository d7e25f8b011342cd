using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.CRM
{
    /// <summary>001_GalmelioCRMRoutes through the host.</summary>
    [Collection("host")]
    public class RoutesTests
    {
        private readonly HostFixture _host;

        public RoutesTests(HostFixture host) { _host = host; }

        private static async Task<long> NewRouteAsync(string dates = null) =>
            Convert.ToInt64(await HostFixture.SqlAsync(
                "insert into galmeliocrm_routedefinition (routename, employeeid, schedulertypeid, schedulerdate, statusid, tenantid) values (@n, 7, 1, @d, 1, 1) returning routedefinitionid",
                ("n", "Route " + Guid.NewGuid()), ("d", dates)));

        [Fact]
        public async Task SaveRouteStoresTheDatesOfTheRoute()
        {
            var id = await NewRouteAsync();
            var result = await _host.PostAsync($"/action/galmelio/crm/routes/saveroute?date=|3|10|&routeid={id}");
            Assert.Equal("Date Saved Successfully", (string)result["Message"]);
            Assert.Equal("|3|10|", await HostFixture.SqlAsync("select schedulerdate from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id)));
        }

        [Fact]
        public async Task DeleteRouteRemovesOneDateAndKeepsTheOthers()
        {
            var id = await NewRouteAsync("|3||10|");
            await _host.PostAsync($"/action/galmelio/crm/routes/deleteroute?date=3&routeid={id}");
            Assert.Equal("|10|", await HostFixture.SqlAsync("select schedulerdate from galmeliocrm_routedefinition where routedefinitionid = @id", ("id", id)));
        }

        [Fact]
        public async Task WeekDaysSchedulerSavesAScheduleForEachDay()
        {
            var id = await NewRouteAsync();
            var today = DateTime.Today.Day;
            var days = new[] { today.ToString(), Math.Min(today + 1, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)).ToString() };
            var result = await _host.PostAsync("/action/galmelio/crm/routes/saveweekdaysscheduler", new { RouteId = id, AssignedTo = 7, WeekWise = days });
            Assert.Equal("Route Refreshed Successfully", (string)result["Message"]);
            Assert.Equal((long)(days[0] == days[1] ? 1 : 2), await HostFixture.SqlAsync("select count(*) from galmeliocrm_routeschedule where routeid = @id", ("id", id)));
        }

        [Fact]
        public async Task ChangeRouteManagerRefusesTheSamePersonAsDsrAndAlternate()
        {
            var result = await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_SaveChangeRouteManager", new
            {
                defaultPKValue = 1,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliocrm_changeroutemanagerdefinition", Parameters = new { newdsrid = 5, olddsrid = 5, fromdate = "2026-12-01", todate = "2026-12-31" } } }
                }
            });
            Assert.Equal("error", ((string)result["Status"]).ToLowerInvariant());
            Assert.Equal("Route DSR, Alternate DSR cannot be same", (string)result["Message"]);
        }
    }
}
