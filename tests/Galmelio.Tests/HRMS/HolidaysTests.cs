/*
 * Exercises the holiday features of the HRMS module through the running host. It covers select
 * routes for holidays, weekly offs and calendar week items, and action providers that name holiday
 * days, keep a shift calendar and set exceptional working days. Tests seed shifts and holiday rows
 * with fresh ids or random far-future years, so lookups by shift or date hit only their own rows.
 * Some tests first register apps, forms and form actions through HostFixture helpers, then save
 * through the form route so that the form action runs on the saved row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS holidays through the host.</summary>
    [Collection("host")]
    public class HolidaysTests
    {
        /// <summary>
        /// The one fixture instance shared by the host collection.
        /// </summary>
        private readonly HostFixture _host;

        public HolidaysTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Stores the holiday at nine in the morning of the given date, so a lookup by date must
        /// match the day rather than the exact timestamp.
        /// </summary>
        private static async Task<long> NewHolidayAsync(long shift, string date, string name) =>
            await IdAsync("insert into galmeliohrms_holidays (holidayname, holidaydate, shiftid, statusid, tenantid) values (@n, @d::timestamp + interval '9 hours', @s, 1, 1) returning holidayid",
                ("n", name), ("d", date), ("s", shift));

        [Fact]
        public async Task HolidayByDateAndShiftMatchesTheDayOfThatShiftOnly()
        {
            var shift = NewId();
            var holiday = await NewHolidayAsync(shift, "2026-01-26", "Republic Day");
            // The same day on the next shift id, which the lookup must skip.
            await NewHolidayAsync(shift + 1, "2026-01-26", "Other shift");
            // The date in the query has no time, while the stored holiday is at nine.
            var result = (JObject)(await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaysbydateandShiftid?holidaydate=2026-01-26&shiftid={shift}"))["Result"];
            Assert.Equal(holiday, (long)result["HolidayId"]);
            Assert.Equal("Republic Day", (string)result["HoliDayName"]);
        }

        [Fact]
        public async Task HolidayByDateAndShiftIsEmptyOnAnotherDay()
        {
            var shift = NewId();
            await NewHolidayAsync(shift, "2026-01-26", "Republic Day");
            // The day after the holiday finds nothing, and Result is null.
            var response = await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaysbydateandShiftid?holidaydate=2026-01-27&shiftid={shift}");
            Assert.Equal(JTokenType.Null, response["Result"].Type);
        }
    
        [Fact]
        public async Task HolidayCalendarGivesTheShiftsWeeklyOffs()
        {
            var shift = NewId();
            // The row for the next shift id must not come back.
            await SqlAsync("insert into galmeliohrms_holidayscalendar (shiftid, everysunday, statusid, tenantid) values (@s, true, 1, 1), (@o, false, 1, 1)", ("s", shift), ("o", shift + 1));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaycalendar?shiftid={shift}"))["Result"];
            var row = Assert.Single(rows);
            Assert.True((bool)row["everysunday"]);
        }

        [Fact]
        public async Task CalendarWeekItemsGiveTheShiftsWeeksInOrder()
        {
            var shift = NewId();
            // Rows for weeks 2 and 4, which the route returns in that order.
            await SqlAsync("insert into galmeliohrms_calendarweekitems (shiftid, weekid, saturday, statusid, tenantid) values (@s, 2, true, 1, 1), (@s, 4, true, 1, 1)", ("s", shift));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/holidays/getcalendarweekitems?shiftid={shift}"))["Result"];
            Assert.Equal(new[] { 2, 4 }, rows.Select(r => (int)r["weekid"]).ToArray());
        }

        [Fact]
        public async Task HolidayDatesOfALeaveLeaveOutTheNamedHolidaysAndWeekendsOfTheEmployeesShift()
        {
            var employee = NewId();
            var policy = NewId();
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, statusid, tenantid) values ('General', 1, 1) returning shiftid");
            await SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", shift));
            // The policy's two settings are both 2. The route reaches the employee's shift through
            // galmeliohrms_employeeshifts.
            await SqlAsync("insert into galmeliohrms_policysettings (leavepolicyid, isholidaycountasleave, isweekendcountasleave, tenantid) values (@p, 2, 2, 1)", ("p", policy));
            await NewHolidayAsync(shift, "2026-01-26", "Republic Day");
            // A weekend row and a plain row with isweekend false and no name.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isweekend, tenantid) values ('2026-01-25', @s, true, 1), ('2026-01-27', @s, false, 1)", ("s", shift));
            var result = await _host.GetAsync($"/select/galmelio/hrms/holidays/getholidaydates?fromdate=2026-01-23&todate=2026-01-27&leavepolicyid={policy}&employeeid={employee}");
            // The range from fromdate to todate covers five days inclusive. The weekend day and
            // the named holiday are left out and the plain row still counts, so 3 remains,
            // returned as a string.
            Assert.Equal("3", (string)result["Result"]);
        }

        private const string Forms = "/form/Galmelio.HRMS.Providers.ActionProviders.";

        [Fact]
        public async Task ShiftCalendarKeepsItsWeeklyOffsAndWeekItems()
        {
            var shift = NewId();
            // Registers the shift schedule app on galmeliohrms_shifts before the calendar provider
            // runs.
            await AppAsync("Galmelio_Extension_HRMs_ShiftSchedule_App_ShiftSchedule", "galmeliohrms_shifts");
            // Calendar is JSON whose week values are themselves JSON strings, hence the double
            // escaping. AllWeeks marks all Sundays, and the second and fourth weeks mark Saturday.
            var calendar = "[{\"AllWeeks\":\"[{\\\"AllSundays\\\":true}]\",\"FirstWeek\":\"[]\",\"SecondWeek\":\"[{\\\"Saturday\\\":true}]\",\"ThirdWeek\":\"[]\",\"FourthWeek\":\"[{\\\"Saturday\\\":true}]\",\"FifthWeek\":\"[]\"}]";
            // defaultPKValue and the shiftid parameter both carry the shift, with __Id 0.
            await _host.PostAsync(Forms + "HolidayCalendarActionProvider", new { defaultPKValue = shift, requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_shifts", Parameters = new Dictionary<string, object> { ["shiftid"] = shift, ["__Id"] = 0 } } }, RequestObj = new { Calendar = calendar } } });
            // All Sundays lands in everysunday of the shift's calendar row.
            Assert.True((bool)await SqlAsync("select everysunday from galmeliohrms_holidayscalendar where shiftid = @s", ("s", shift)));
            var weeks = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/holidays/getcalendarweekitems?shiftid={shift}"))["Result"];
            // The Saturdays of the second and fourth weeks become week items 2 and 4.
            Assert.Equal(new[] { 2, 4 }, weeks.Select(r => (int)r["weekid"]).ToArray());
        }

        [Fact]
        public async Task HolidayRequestNamesTheDaysOfItsDates()
        {
            var shift = NewId();
            // A random year far in the future keeps this date clear of other tests' holiday rows.
            var day = new DateTime(2100 + Random.Shared.Next(0, 800), 3, 14);
            // A system-generated working-day row for the shift on that day, which the request must
            // rename.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isworkingday, issytemgenerated, tenantid) values (@d, @s, true, true, 1)", ("d", day), ("s", shift));
            var request = await IdAsync("insert into galmeliohrms_holidayrequests (holidayname, fromdate, todate, tenantid) values ('Holi', @d, @d, 1) returning holidayrequestid", ("d", day));
            // The request runs from the day to the same day, on the given shift.
            await _host.PostAsync(Forms + "HolidayDatesActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_holidayrequests", Parameters = new { holidayrequestid = request, holidayname = "Holi", fromdate = day.ToString("yyyy-MM-dd"), todate = day.ToString("yyyy-MM-dd"), branches = "0", applicablefor = 1, shifts = shift } } }, RequestObj = new { } } });
            // The day now carries the request's name and is no longer a working day.
            Assert.Equal("Holi", (string)await SqlAsync("select holidayname from galmeliohrms_holidays where shiftid = @s", ("s", shift)));
            Assert.False((bool)await SqlAsync("select isworkingday from galmeliohrms_holidays where shiftid = @s", ("s", shift)));
        }

        [Fact]
        public async Task HolidayRequestSavedAgainRenamesItsDaysAndLeavesAnotherRequestsDays()
        {
            // Three fresh ids: a shift, and two holiday request ids that have no request rows of
            // their own.
            var (shift, first, second) = (NewId(), NewId(), NewId());
            var day = new DateTime(2100 + Random.Shared.Next(0, 800), 4, 14);
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isworkingday, issytemgenerated, tenantid) values (@d, @s, true, true, 1)", ("d", day), ("s", shift));
            // Posts a one-day request with the given id and name for this shift, with
            // applicablefor 2.
            async Task SaveAsync(long request, string name) => await _host.PostAsync(Forms + "HolidayDatesActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_holidayrequests",
                Parameters = new { holidayrequestid = request, holidayname = name, fromdate = day.ToString("yyyy-MM-dd"), todate = day.ToString("yyyy-MM-dd"), branches = "0", applicablefor = 2, shifts = shift } } }, RequestObj = new { } } });
            await SaveAsync(first, "Holi");
            // Saving the first request again with a new name renames its day.
            await SaveAsync(first, "Holika");
            // A second request for the same day and shift must not take the first request's day.
            await SaveAsync(second, "Ugadi");
            // string_agg over every row on that date gives one entry: the first request's row
            // under its latest name.
            Assert.Equal($"Holika:{first}", (string)await SqlAsync("select string_agg(holidayname || ':' || holidayrequestid, ',') from galmeliohrms_holidays where holidaydate = @d", ("d", day)));
        }

        [Fact]
        public async Task ExceptionalWorkingDayIsRefusedOnADateAlreadyTaken()
        {
            // A random far-future year, so only this test's rows fall on these days.
            var day = new DateTime(2100 + Random.Shared.Next(0, 800), 1, 5);
            // An exception day already stored on this date makes the new one below a duplicate.
            await SqlAsync("insert into galmeliohrms_exceptionworkingdays (date, applicable, tenantid) values (@d, 1, 1)", ("d", day));
            // exceptionworkingdayid 0 marks a new record. With applicable 2 and shifts 0 it is
            // refused for the taken date.
            var taken = await _host.PostAsync(Forms + "ExceptionalWorkingDayActionProvider", new { requestObject = new { date = day.ToString("yyyy-MM-dd"), exceptionworkingdayid = 0, applicable = 2, shifts = "0" } }, ok: false);
            Assert.Equal("A Working Day record for the selected date has already been created with the same date.", (string)taken["Message"]);
            var branch = NewId().ToString();
            // A shift whose branches value is the new branch id.
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, branches, tenantid) values ('Day', @b, 1) returning shiftid", ("b", branch));
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isweekend, tenantid) values (@d, @s, true, 1)", ("d", day.AddDays(1)), ("s", shift));
            // The next day is a weekend of that shift and has no exception day, so a new one with
            // applicable 1 and that branch succeeds.
            var free = await _host.PostAsync(Forms + "ExceptionalWorkingDayActionProvider", new { requestObject = new { date = day.AddDays(1).ToString("yyyy-MM-dd"), exceptionworkingdayid = 0, applicable = 1, branches = branch } });
            Assert.Equal("success", (string)free["Message"]);
        }

        [Fact]
        public async Task ConfirmedExceptionalWorkingDayTurnsTheShiftsWeekendIntoAWorkingDay()
        {
            var shift = NewId();
            var day = new DateTime(2100 + Random.Shared.Next(0, 800), 1, 5);
            // The shift's day starts out as a weekend.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isweekend, tenantid) values (@d, @s, true, 1)", ("d", day), ("s", shift));
            var guid = Guid.NewGuid().ToString();
            // The exception day names the shift by id in shifts and carries a versionguid.
            await SqlAsync("insert into galmeliohrms_exceptionworkingdays (date, applicable, shifts, versionguid, tenantid) values (@d, 2, @s, @g, 1)", ("d", day), ("s", shift.ToString()), ("g", guid));
            // A stage named Confirmed, whose status comes from StageStatusAsync(2).
            var confirmed = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Confirmed', @ss, 1) returning stageid", ("ss", await StageStatusAsync(2)));
            // The field route reports a stage change from 0 to the Confirmed stage for the record
            // with this versionguid.
            await _host.PostAsync("/field/Galmelio.HRMS.Providers.ActionProviders.ExceptionalWorkingDayStageChangeActionProvider?event=changed", new { versionguid = guid, oldId = 0, newId = confirmed });
            // The weekend day becomes a working day and loses its weekend flag.
            Assert.True((bool)await SqlAsync("select isworkingday from galmeliohrms_holidays where shiftid = @s", ("s", shift)));
            Assert.False((bool)await SqlAsync("select isweekend from galmeliohrms_holidays where shiftid = @s", ("s", shift)));
        }

        [Fact]
        public async Task HolidayRequestAndEmployeeFormsGiveTheirActionsTheColumnsTheyRead()
        {
            // 023 holiday dates: a holiday request saved through its form, new and again, names its days on the shift.
            var shift = NewId();
            // A random far-future year keeps these two days clear of other tests' rows.
            var day = new DateTime(2100 + Random.Shared.Next(0, 800), 3, 22);
            // Two system-generated working days, the chosen day and the day after, both covered by
            // the request below.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isworkingday, issytemgenerated, tenantid) values (@d, @s, true, true, 1), (@d::timestamp + interval '1 day', @s, true, true, 1)", ("d", day), ("s", shift));
            // Registers the form and its HolidayDates action, so saving through the form runs
            // HolidayDatesActionProvider.
            await AddFormAsync("HolidayRequests_Form", "galmeliohrms_holidayrequests", "holidayrequestid");
            await AddFormActionAsync("HolidayRequests_Form", "HolidayDates", "Galmelio.HRMS.Providers.ActionProviders.HolidayDatesActionProvider");
            // Id 0 asks for a new request. The request covers both days on the shift, with
            // branches empty.
            object Request(long id) => new { holidayrequestid = id, holidayname = "Holi", fromdate = day.ToString("yyyy-MM-dd"), todate = day.AddDays(1).ToString("yyyy-MM-dd"), applicablefor = 2, shifts = shift.ToString(), branches = "" };
            // A new save answers with the new request id as Result.
            var request = (long)(await _host.PostAsync("/forms/HolidayRequests_Form/save", Request(0)))["Result"];
            Assert.Equal("Saved", (string)(await _host.PostAsync("/forms/HolidayRequests_Form/save", Request(request)))["Message"]);
            // initcap turns false into False. Both days carry the request's name and id and are no
            // longer working days.
            Assert.Equal($"Holi:False:{request},Holi:False:{request}", (string)await SqlAsync("select string_agg(holidayname || ':' || initcap(isworkingday::text) || ':' || holidayrequestid, ',') from galmeliohrms_holidays where shiftid = @s", ("s", shift)));

            // 017 employee form: an employee saved again gets its designation's default role, once.
            var role = NewId();
            // defaultroles holds the role id between pipes.
            var designation = await IdAsync("insert into galmeliocrm_designations (designationname, defaultroles, tenantid) values ('Sales', @r, 1) returning designationid", ("r", $"|{role}|"));
            // The insert is skipped when the form already exists, so reruns add no second
            // Employees_Form.
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, parenttablename, parentpkcolumn, tenantid) select 'Employees_Form', 'galmeliocrm_employees', 'employeeid', 'galmeliocrm_contacts', 'contactid', 1 " +
                "where not exists (select 1 from unibase_forms where uniquename = 'Employees_Form')");
            // Registers the action that runs before an employee save.
            await AddFormActionAsync("Employees_Form", "EmployeeValidtePre", "Galmelio.CRM.Contacts.ActionProviders.EmployeeValidtePreActionProvider");
            // A unique contact name, and a stage from StageAsync(1, "Active").
            var (name, active) = ("Emp " + Guid.NewGuid().ToString("N"), await StageAsync(1, "Active"));
            // employeeid and contactid get the same id, which is 0 for a new employee.
            object Employee(long id, string first) => new { employeeid = id, contactid = id, contactname = name, firstname = first, lastname = "K", phonenumber = "9800000000", managerid = 7,
                designationid = designation, dob = "1990-01-01", joindate = "2020-01-01", emailaddress = "", Address = "", stageid = active };
            // A new save answers with the employee id as Result.
            var employee = (long)(await _host.PostAsync("/forms/Employees_Form/save", Employee(0, name)))["Result"];
            // Two more saves of the existing employee with a new first name. The role must still
            // be granted only once.
            await _host.PostAsync("/forms/Employees_Form/save", Employee(employee, name + " 2"));
            await _host.PostAsync("/forms/Employees_Form/save", Employee(employee, name + " 2"));
            // The later saves updated the first name.
            Assert.Equal(name + " 2", await SqlAsync("select firstname from galmeliocrm_employees where employeeid = @e", ("e", employee)));
            // After three saves, exactly one user-role row ties the employee to the designation's
            // default role.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasepermissions_userroles where userid = @e and roleid = @r", ("e", employee), ("r", role)));
        }
    }
}
