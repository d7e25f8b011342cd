/*
 * Builds four consecutive days for one employee on one shift, each of a different kind, and reads
 * them back through the attendance calendar routes. The first day is a working day with a full
 * check-in, and the second a working day covered by a one-day leave. The third is a named
 * non-working holiday, and the fourth a working day with a half-day check-in. The calendar route
 * must label each day, and the count route must find one present day, one leave and one half day.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS: the attendance calendar through the host.</summary>
    [Collection("host")]
    public class AttendanceCalendarTests
    {
        /// <summary>
        /// The one fixture instance shared by the host collection.
        /// </summary>
        private readonly HostFixture _host;

        public AttendanceCalendarTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Makes a one-day leave request on the given day at the given stage, plus the matching row
        /// in galmeliohrms_leaves, and returns the request id. fromdate and todate are the same day
        /// and noofdays is 1.
        /// </summary>
        private static async Task<long> LeaveAsync(long employee, DateTime day, long stage)
        {
            var request = await IdAsync("insert into galmeliohrms_leaverequests (employeeid, leavetypeid, fromdate, todate, noofdays, durationtype, stageid, tenantid) values (@e, 1, @d, @d, 1, 1, @s, 1) returning leaverequestid",
                ("e", employee), ("d", day), ("s", stage));
            await SqlAsync("insert into galmeliohrms_leaves (leaverequestid, employeeid, leavedate, tenantid) values (@r, @e, @d, 1)", ("r", request), ("e", employee), ("d", day));
            return request;
        }

        [Fact]
        public async Task CalendarMarksThePresentDayAndTheApprovedLeave()
        {
            var employee = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Meera', 1) returning contactid");
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, stageid, tenantid) values ('General', @s, 1) returning shiftid", ("s", await StageAsync(3, "S")));
            // Four consecutive days. The first matches the fromdate in the routes below and the
            // last matches todate.
            DateTime day1 = new DateTime(2031, 4, 7), day2 = day1.AddDays(1), day3 = day1.AddDays(2), day4 = day1.AddDays(3);
            // The first, second and fourth days are working days of the shift.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isworkingday, isweekend, tenantid) values (@a, @s, true, false, 1), (@b, @s, true, false, 1), (@d, @s, true, false, 1)", ("a", day1), ("b", day2), ("d", day4), ("s", shift));
            // The third day is a named non-working holiday, which the calendar labels holiday in
            // lower case.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, holidayname, shiftid, isworkingday, isweekend, tenantid) values (@c, 'Founders Day', @s, false, false, 1)", ("c", day3), ("s", shift));
            // A check-in at nine on the first day, present and not half day.
            await SqlAsync("insert into galmeliohrms_attendance (employeeid, checkin, ispresent, tenantid) values (@e, @c, true, 1)", ("e", employee), ("c", day1.AddHours(9)));
            // The fourth day's check-in is flagged half day.
            await SqlAsync("insert into galmeliohrms_attendance (employeeid, checkin, ispresent, ishalfday, tenantid) values (@e, @c, true, true, 1)", ("e", employee), ("c", day4.AddHours(9)));
            // The leave falls on the second day, a working day without a check-in.
            await LeaveAsync(employee, day2, await StageAsync(3, "S"));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/attendance/getattendancecalendar?employeeid={employee}&fromdate=2031-04-07&todate=2031-04-10"))["Result"];
            // The keys use .Date, so an attendancedate that carries a time still matches the
            // midnight DateTime values above.
            var status = rows.ToDictionary(r => ((DateTime)r["attendancedate"]).Date, r => (string)r["status"]);
            Assert.Equal("Present", status[day1]);
            Assert.Equal("On Leave", status[day2]);
            Assert.Equal("holiday", status[day3]);
            Assert.Equal("Half Day", status[day4]);
            // The count route returns one row. The holiday adds to none of the three counts, so
            // each count is 1.
            var count = (await _host.GetAsync($"/select/galmelio/hrms/attendance/getattendancecalendarcount?employeeid={employee}&fromdate=2031-04-07&todate=2031-04-10"))["Result"][0];
            Assert.Equal(1, (int)count["presentcount"]);
            Assert.Equal(1, (int)count["leavecount"]);
            Assert.Equal(1, (int)count["halfdaycount"]);
        }
    }
}
