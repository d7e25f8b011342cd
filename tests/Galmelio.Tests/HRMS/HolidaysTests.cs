using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS holidays through the host.</summary>
    [Collection("host")]
    public class HolidaysTests
    {
        private readonly HostFixture _host;

        public HolidaysTests(HostFixture host) { _host = host; }

        private static async Task<long> NewHolidayAsync(long shift, string date, string name) =>
            Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliohrms_holidays (holidayname, holidaydate, shiftid, statusid, tenantid) values (@n, @d::timestamp + interval '9 hours', @s, 1, 1) returning holidayid",
                ("n", name), ("d", date), ("s", shift)));

        [Fact]
        public async Task HolidayByDateAndShiftMatchesTheDayOfThatShiftOnly()
        {
            var shift = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            var holiday = await NewHolidayAsync(shift, "2026-01-26", "Republic Day");
            await NewHolidayAsync(shift + 1, "2026-01-26", "Other shift");
            var result = (JObject)(await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaysbydateandShiftid?holidaydate=2026-01-26&shiftid={shift}"))["Result"];
            Assert.Equal(holiday, (long)result["HolidayId"]);
            Assert.Equal("Republic Day", (string)result["HoliDayName"]);
        }

        [Fact]
        public async Task HolidayByDateAndShiftIsEmptyOnAnotherDay()
        {
            var shift = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await NewHolidayAsync(shift, "2026-01-26", "Republic Day");
            var response = await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaysbydateandShiftid?holidaydate=2026-01-27&shiftid={shift}");
            Assert.Equal(JTokenType.Null, response["Result"].Type);
        }
    
        [Fact]
        public async Task HolidayCalendarGivesTheShiftsWeeklyOffs()
        {
            var shift = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliohrms_holidayscalendar (shiftid, allsundays, statusid, tenantid) values (@s, true, 1, 1), (@o, false, 1, 1)", ("s", shift), ("o", shift + 1));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaycalendar?shiftid={shift}"))["Result"];
            var row = Assert.Single(rows);
            Assert.True((bool)row["allsundays"]);
        }

        [Fact]
        public async Task CalendarWeekItemsGiveTheShiftsWeeksInOrder()
        {
            var shift = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliohrms_calendarweekitems (shiftid, weekid, saturday, statusid, tenantid) values (@s, 2, true, 1, 1), (@s, 4, true, 1, 1)", ("s", shift));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/holidays/getcalendarweekitems?shiftid={shift}"))["Result"];
            Assert.Equal(new[] { 2, 4 }, rows.Select(r => (int)r["weekid"]).ToArray());
        }

        [Fact]
        public async Task HolidayDatesOfALeaveLeaveOutTheNamedHolidaysAndWeekendsOfTheEmployeesShift()
        {
            var employee = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            var policy = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            var shift = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliohrms_shifts (shiftname, statusid, tenantid) values ('General', 1, 1) returning shiftid"));
            await HostFixture.SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", shift));
            await HostFixture.SqlAsync("insert into galmeliohrms_policysettings (leavepolicyid, isholidaycountasleave, isweekendcountasleave, tenantid) values (@p, 2, 2, 1)", ("p", policy));
            await NewHolidayAsync(shift, "2026-01-26", "Republic Day");
            await HostFixture.SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isweekend, tenantid) values ('2026-01-25', @s, true, 1), ('2026-01-27', @s, false, 1)", ("s", shift));
            var result = await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaydates?fromdate=2026-01-23&todate=2026-01-27&leavepolicyid={policy}&employeeid={employee}");
            Assert.Equal("3", (string)result["Result"]);
        }
    }
}
