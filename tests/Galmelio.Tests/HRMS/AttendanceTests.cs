/*
 * Exercises the HRMS attendance features through the host: regularizations, biometric punches,
 * attendance logs and payable-day counts, attendance rules that deduct leave, and forms for
 * absentees, rules and shift timings. It also covers geofence users and default attendance groups,
 * onboarding and shift assignment. Tests seed rows with SQL through the fixture's static helpers,
 * mostly keyed by NewId values, and read the results back the same way. NewEmployeeAsync builds an
 * employee in an Approved stage, and EmployeeOnShiftAsync adds a branch and a shift of that same
 * stage. Some endpoints scan every employee or shift of the tenant, so two tests move or delete
 * rows to keep their results fixed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS attendance (AttendenceManager, reached through IAttendenceManager) through the host.</summary>
    [Collection("host")]
    public class AttendanceTests
    {
        /// <summary>
        /// The "host" collection's fixture, given by xUnit.
        /// </summary>
        private readonly HostFixture _host;

        public AttendanceTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task RegularizationByIdIsThatRequestOnly()
        {
            // The request asked for, with its check-in, check-out and reason.
            var id = await IdAsync("insert into galmeliohrms_attendanceregularization (employeeid, checkin, checkout, reason, statusid, tenantid) values (7, '2026-03-02 09:00', '2026-03-02 18:00', 'Missed punch', 1, 1) returning regularizationid");
            // A second request of another employee, which must not appear in the result.
            await SqlAsync("insert into galmeliohrms_attendanceregularization (employeeid, reason, statusid, tenantid) values (8, 'Other', 1, 1)");
            var result = await _host.GetAsync($"/select/galmelio/hrms/regularization/getregularizationbyid?regularizationid={id}");
            var rows = (JArray)result["Result"];
            Assert.Single(rows);
            Assert.Equal("Missed punch", (string)rows[0]["reason"]);
            // TotalRecords counts only the matching request, not every row of the table.
            Assert.Equal(1, (long)result["TotalRecords"]);
        }

        [Fact]
        public async Task BiometricAttendanceStoresTheDevicePunch()
        {
            // "B" plus eight hex characters of a guid keys this punch's row.
            var code = "B" + Guid.NewGuid().ToString("N")[..8];
            var result = await _host.PostAsync("/action/galmelio/hrms/attendance/biometericattendance",
                new { checkin = "2026-03-03T09:05:00", checkout = "2026-03-03T18:10:00", date = "2026-03-03", employeecode = code, attendancedeviceid = 4 });
            // Only an error status is ruled out; no particular success status is required.
            Assert.NotEqual("Error", (string)result["Status"]);
            Assert.Equal(4L, await IdAsync("select attendancedeviceid from galmeliohrms_biometricattendance where employeecode = @c", ("c", code)));
            // The check-out is read back at the posted time, unshifted.
            Assert.Equal(new DateTime(2026, 3, 3, 18, 10, 0), Convert.ToDateTime(await SqlAsync("select checkout from galmeliohrms_biometricattendance where employeecode = @c", ("c", code))));
        }

        [Fact]
        public async Task TodaysLogsGiveTheClosedLogTheLastLogAndTheOpenLoginPostedOnce()
        {
            // The attendance and logs are placed on the current UTC date because the endpoints
            // read today's logs.
            var employee = NewId();
            var today = DateTime.UtcNow.Date;
            // The day's attendance row, checked in at 9:00, which both logs belong to.
            var attendance = await IdAsync("insert into galmeliohrms_attendance (employeeid, checkin, ispresent, tenantid) values (@e, @c, true, 1) returning attendanceid", ("e", employee), ("c", today.AddHours(9)));
            // A closed log: 9:00 to 11:00, 120 minutes, created an hour before now.
            var closed = await IdAsync("insert into galmeliohrms_attendancelogs (attendanceid, checkin, checkout, totalminutes, tenantid, createddate) values (@a, @i, @o, 120, 1, now() - interval '1 hour') returning attendancelogid", ("a", attendance), ("i", today.AddHours(9)), ("o", today.AddHours(11)));
            // The open log is AttendancePost's, with no check-out (DateTime's default); posted again, it adds no log.
            var post = new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_attendance", Parameters = new { attendanceid = attendance, checkin = today.AddHours(12).ToString("s"), checkout = "0001-01-01T00:00:00", totalminutes = 0 } } }, RequestObj = new { employeeid = employee } } };
            await _host.PostAsync(Forms + "AttendancePostActionProvider", post);
            // The same post a second time, which must not open another log.
            await _host.PostAsync(Forms + "AttendancePostActionProvider", post);
            // The closed log plus one open log: two in all.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliohrms_attendancelogs where attendanceid = @a", ("a", attendance)));
            // The newest log id is the open one the post created.
            var open = await IdAsync("select max(attendancelogid) from galmeliohrms_attendancelogs where attendanceid = @a", ("a", attendance));
            var log = await _host.GetAsync($"/select/galmelio/Hrms/attendence/GetAttendanceLog?employeeid={employee}");
            // GetAttendanceLog answers with the closed log.
            Assert.Equal(closed, (long)log["Result"]["AttendancelogId"]);
            var last = await _host.GetAsync($"/select/galmelio/Hrms/attendence/GetAttendanceLogLastRecord?employeeid={employee}");
            // GetAttendanceLogLastRecord answers with the newest log, the open one.
            Assert.Equal(open, (long)last["Result"]["AttendancelogId"]);
            var login = (JArray)(await _host.GetAsync($"/select/galmelio/Hrms/attendence/getLogindata?employeeid={employee}"))["Result"];
            // getLogindata lists only the open log, not the closed one.
            Assert.Equal(new[] { open }, login.Select(r => (long)r["AttendancelogId"]).ToArray());
        }

        [Fact]
        public async Task AttendanceByUserCountsPayableAndLopDaysOfTheShift()
        {
            var employee = NewId();
            var shift = NewId();
            // Gives the employee a shift that has no row of its own; only its holiday rows matter
            // here.
            await SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", shift));
            // Two system-generated working days, plus a day that is neither system-generated nor a
            // working day.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, issytemgenerated, isworkingday, tenantid) values ('2026-05-04', @s, true, true, 1), ('2026-05-05', @s, true, true, 1), ('2026-05-10', @s, false, false, 1)", ("s", shift));
            var row = Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/Hrms/attendence/getAttendanceByUser?employeeid={employee}"))["Result"]);
            Assert.Equal(2, (int)row["payabledays"]);
            Assert.Equal(0, (int)row["lopdays"]);
            // Only the two working days count: payable 2 and actual 2, with no loss-of-pay day
            // when there are no attendance rows.
            Assert.Equal(2, (int)row["actualdays"]);
        }

        [Fact]
        public async Task AttendanceByUserCountsEachDayOnceWhateverTheAttendanceRows()
        {
            var (employee, shift) = (NewId(), NewId());
            await SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", shift));
            // The same two working days as the test above.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, issytemgenerated, isworkingday, tenantid) values ('2026-05-04', @s, true, true, 1), ('2026-05-05', @s, true, true, 1)", ("s", shift));
            // One day present and not loss of pay, the other absent and loss of pay.
            await SqlAsync("insert into galmeliohrms_attendance (employeeid, checkin, ispresent, islop, tenantid) values (@e, '2026-05-04 09:00', true, false, 1), (@e, '2026-05-05 09:00', false, true, 1)", ("e", employee));
            var row = Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/Hrms/attendence/getAttendanceByUser?employeeid={employee}"))["Result"]);
            // Worked: 2 payable days, 1 loss-of-pay day and 1 actual day, each day counted once.
            Assert.Equal((2, 1, 1), ((int)row["payabledays"], (int)row["lopdays"], (int)row["actualdays"]));
        }

        [Fact]
        public async Task RegularizationCheckinCheckoutDetailsAreTheEmployeesWithinTheDates()
        {
            var employee = NewId();
            // Two approvals of the employee, one inside the range and one two months later, plus
            // one of the next id inside the range.
            await SqlAsync("insert into galmeliohrms_regularizationapproval (employeeid, checkin, checkout, totalminutes, tenantid) values (@e, '2026-04-02 09:00', '2026-04-02 18:00', 540, 1), (@e, '2026-06-02 09:00', '2026-06-02 18:00', 540, 1), (@o, '2026-04-03 09:00', '2026-04-03 18:00', 540, 1)",
                ("e", employee), ("o", employee + 1));
            // The range runs from the first to the last day of one month, so only the first
            // approval lies inside it.
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/regularization/getregularizationcheckincheckoutdetails?employeeid={employee}&checkin=2026-04-01&checkout=2026-04-30"))["Result"];
            var row = Assert.Single(rows);
            // 9:00 to 18:00 is 540 minutes, as stored.
            Assert.Equal(540, (int)row["totalminutes"]);
        }

        /// <summary>
        /// Builds an employee whose contact id is also its employee id, in a stage named Approved
        /// with status 3 from StageAsync. Its code is "E" plus the id, and its default branch
        /// defaults to 0.
        /// </summary>
        private static async Task<long> NewEmployeeAsync(long branch = 0)
        {
            var stage = await StageAsync(3, "Approved");
            var contact = NewId();
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, isemployee, tenantid) values (@c, 'Ravi', @b, true, 1)", ("c", contact), ("b", branch));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, code, stageid, statusid, tenantid) values (@c, 'Ravi', @code, @s, 1, 1)", ("c", contact), ("code", "E" + contact), ("s", stage));
            return contact;
        }

        [Fact]
        public async Task AttendanceRulesDeductLeaveFromAnEmployeeLateTooOften()
        {
            var employee = await NewEmployeeAsync();
            var leaveType = NewId();
            // A 9:00 to 18:00 shift, the one the rule names and the employee works.
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, fromtime, totime, tenantid) values ('Day', '2000-01-01 09:00', '2000-01-01 18:00', 1) returning shiftid");
            await SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", shift));
            // Deviation type 1, three deviations allowed, one leave deducted, late check-in
            // counted beyond 15 minutes.
            var rule = await IdAsync("insert into galmeliohrms_attendancerules (shifts, deviationtype, numberofdeviations, absent, deductleaves, enablefcilateby, fcilatebytime, tenantid) values (@s, 1, 3, false, 1, true, 15, 1) returning attendanceruleid", ("s", shift.ToString()));
            // The leave type the rule deducts from.
            await SqlAsync("insert into galmeliohrms_attendanceruletypes (attendanceruleid, leavetypeid, tenantid) values (@r, @t, 1)", ("r", rule), ("t", leaveType));
            // Five leaves of this type for the current year.
            var balance = await IdAsync("insert into galmeliohrms_userleaves (userid, leavetypeid, applicableyear, availableleaves, balanceleaves, tenantid) values (@e, @t, @y, 5, 5, 1) returning userleaveid", ("e", employee), ("t", leaveType), ("y", DateTime.Now.Year));
            // Three past days checked in at 10:00, each 60 minutes after the shift start and so
            // beyond the 15-minute allowance.
            for (int day = 1; day <= 3; day++)
                await SqlAsync("insert into galmeliohrms_attendance (employeeid, checkin, checkout, ispresent, tenantid) values (@e, @c, @o, true, 1)", ("e", employee), ("c", DateTime.Today.AddDays(-day).AddHours(10)), ("o", DateTime.Today.AddDays(-day).AddHours(18)));
            var result = await _host.PostAsync("/action/galmelio/hrms/attendance/attendancerules");
            // The rules run reports this message when it completes.
            Assert.Equal("Successfully", (string)result["Message"]);
            Assert.Equal(4m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            // Three late days reach the rule's count, so one leave is deducted: available 5
            // becomes 4 and used becomes 1.
            Assert.Equal(1m, Convert.ToDecimal(await SqlAsync("select usedleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            // The rule log keeps the count of deviations that triggered the deduction, 3.
            Assert.Equal(3L, await IdAsync("select numberofdeviations from galmeliohrms_attendancerulelogs where employeeid = @e and leavetypeid = @t", ("e", employee), ("t", leaveType)));
        }

        [Fact]
        public async Task AttendanceRulesOfSeveralShiftsJudgeTheEmployeeOnItsOwnShiftAndUseUpABalanceBeforeTheNext()
        {
            // A rule of a shift that no longer exists, the employee's day shift and an early shift, checking late check-in and early check-out;
            // 2 leaves to deduct, 0.5 of the first leave type left.
            var employee = await NewEmployeeAsync();
            long casual = NewId(), sick = NewId();
            var day = await IdAsync("insert into galmeliohrms_shifts (shiftname, fromtime, totime, tenantid) values ('Day', '2000-01-01 09:00', '2000-01-01 18:00', 1) returning shiftid");
            var early = await IdAsync("insert into galmeliohrms_shifts (shiftname, fromtime, totime, tenantid) values ('Early', '2000-01-01 07:00', '2000-01-01 16:00', 1) returning shiftid");
            await SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", day));
            // Two leaves are deducted. Late check-in is counted beyond 15 minutes and early
            // check-out beyond 30.
            var rule = await IdAsync("insert into galmeliohrms_attendancerules (shifts, deviationtype, numberofdeviations, absent, deductleaves, enablefcilateby, fcilatebytime, enablelcoearlyby, lcoearlybytime, tenantid) values (@s, 1, 3, false, 2, true, 15, true, 30, 1) returning attendanceruleid",
                ("s", NewId() + "|" + day + "|" + early));
            // Two leave types, which the deduction draws from one after the other.
            await SqlAsync("insert into galmeliohrms_attendanceruletypes (attendanceruleid, leavetypeid, tenantid) values (@r, @c, 1), (@r, @k, 1)", ("r", rule), ("c", casual), ("k", sick));
            const string balance = "insert into galmeliohrms_userleaves (userid, leavetypeid, applicableyear, availableleaves, balanceleaves, tenantid) values (@e, @t, @y, @a, @a, 1) returning userleaveid";
            var casualLeft = await IdAsync(balance, ("e", employee), ("t", casual), ("y", DateTime.Now.Year), ("a", 0.5m));
            var sickLeft = await IdAsync(balance, ("e", employee), ("t", sick), ("y", DateTime.Now.Year), ("a", 5m));
            // Each day runs 10:00 to 18:00, so on the day shift every day is late and none leaves
            // early.
            for (int d = 1; d <= 3; d++)
                await SqlAsync("insert into galmeliohrms_attendance (employeeid, checkin, checkout, ispresent, tenantid) values (@e, @c, @o, true, 1)", ("e", employee), ("c", DateTime.Today.AddDays(-d).AddHours(10)), ("o", DateTime.Today.AddDays(-d).AddHours(18)));

            // The shift id with no row does not make the run fail.
            Assert.Equal("Successfully", (string)(await _host.PostAsync("/action/galmelio/hrms/attendance/attendancerules"))["Message"]);
            // late three times on the day shift, once: the 0.5 casual leave left, then 1.5 sick leave
            Assert.Equal(0m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", casualLeft))));
            // Worked: 2 − 0.5 = 1.5 taken from sick leave, so 5 − 1.5 = 3.5 is left.
            Assert.Equal(3.5m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", sickLeft))));
        }

        /// <summary>
        /// The form route's prefix for the HRMS action providers; each test appends the provider
        /// class.
        /// </summary>
        private const string Forms = "/form/Galmelio.HRMS.Providers.ActionProviders.";

        [Fact]
        public async Task AbsenteeIsLossOfPayUnlessAnApprovedLeaveCoversTheDay()
        {
            var employee = NewId();
            // The leave request is in an Approved stage, which the absentee provider takes as
            // covering the day.
            var approved = await StageAsync(3, "Approved");
            // One day of leave, from and to the same date.
            await SqlAsync("insert into galmeliohrms_leaverequests (employeeid, leavetypeid, fromdate, todate, noofdays, durationtype, stageid, tenantid) values (@e, 1, '2026-02-10', '2026-02-10', 1, 1, @s, 1)", ("e", employee), ("s", approved));
            var onLeave = await _host.PostAsync(Forms + "AttendanceAbsenteesActionProvider", new { requestObject = new { employeeid = employee, empcode = "E1", checkin = "2026-02-10T00:00:00" } });
            // On the covered day islop is not set at all.
            Assert.Null(onLeave["Result"]["Obj"]["islop"]);
            var absent = await _host.PostAsync(Forms + "AttendanceAbsenteesActionProvider", new { requestObject = new { employeeid = employee, empcode = "E1", checkin = "2026-02-11T00:00:00" } });
            // The next day has no leave, so the absentee row is loss of pay.
            Assert.True((bool)absent["Result"]["Obj"]["islop"]);
        }

        [Fact]
        public async Task RegularizationRequestAndAttendanceLogOfTheDay()
        {
            var employee = await NewEmployeeAsync();
            // The day's attendance row, 9:00 to 18:00.
            var attendance = await IdAsync("insert into galmeliohrms_attendance (employeeid, checkin, checkout, ispresent, tenantid) values (@e, '2026-02-02 09:00', '2026-02-02 18:00', true, 1) returning attendanceid", ("e", employee));
            await _host.PostAsync(Forms + "AttendancePostActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_attendance", Parameters = new { attendanceid = attendance, checkin = "2026-02-02T09:00:00", checkout = "2026-02-02T18:00:00", totalminutes = 540 } } }, RequestObj = new { employeeid = employee } } });
            // The post writes the day's log with the posted 540 minutes.
            Assert.Equal(540, Convert.ToInt32(await SqlAsync("select totalminutes from galmeliohrms_attendancelogs where attendanceid = @a", ("a", attendance))));
            var regularization = await IdAsync("insert into galmeliohrms_attendanceregularization (employeeid, reason, statusid, tenantid) values (@e, 'Late bus', 1, 1) returning regularizationid", ("e", employee));
            // The requested times for that attendance: 9:30 to 18:00.
            var attendanceJson = "[{\"AttendanceId\":" + attendance + ",\"Date\":\"2026-02-02T00:00:00\",\"CheckIn\":\"2026-02-02T09:30:00\",\"CheckOut\":\"2026-02-02T18:00:00\",\"Description\":\"late\"}]";
            await _host.PostAsync(Forms + "AttendanceRequestActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_attendanceregularization", Parameters = new { regularizationid = regularization } } }, RequestObj = new { employeeid = employee, regularizationid = regularization, attendance = attendanceJson } } });
            // Worked: 9:30 to 18:00 is 8.5 hours, 510 minutes, stored on the approval row for that
            // request and attendance.
            Assert.Equal(510, Convert.ToInt32(await SqlAsync("select totalminutes from galmeliohrms_regularizationapproval where regularizationid = @r and attendanceid = @a", ("r", regularization), ("a", attendance))));
        }

        [Fact]
        public async Task AttendanceRuleAndShiftTimingsForms()
        {
            // Late check-in is enabled with 15 minutes; early check-out is disabled but posted
            // with 20.
            var rule = await _host.PostAsync(Forms + "AttendanceRuleActionProvider", new { requestObject = new { attendanceruleid = 0, absent = false, enablefcilateby = true, fcilatebytime = 15, enablelcoearlyby = false, lcoearlybytime = 20, enablewhlessby = false, whlessby = "2000-01-01T08:00:00" } });
            Assert.Equal(15, (int)rule["Result"]["Obj"]["fcilatebytime"]);
            // A disabled allowance comes back as 0, not as the posted 20.
            Assert.Equal(0, (int)rule["Result"]["Obj"]["lcoearlybytime"]);
            // Times posted as "HH:mm" text come back as date-times.
            var timings = await _host.PostAsync(Forms + "ShiftTimingsActionProvider", new { requestObject = new { fromtime = "09:00", totime = "18:00" } });
            Assert.Equal(9, ((DateTime)timings["Result"]["Obj"]["fromtime"]).Hour);
            Assert.Equal(18, ((DateTime)timings["Result"]["Obj"]["totime"]).Hour);
        }

        [Fact]
        public async Task GeofenceAndDefaultAttendanceGroupsTakeTheirEmployees()
        {
            var fence = await IdAsync("insert into galmeliohrms_geofencing (radius, tenantid) values (100, 1) returning geofencingid");
            // addgeofencinguser is given a form id, so the geofence-users table is registered as a
            // form first.
            var form = await IdAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, tenantid) values ('GeoFencingUsers', 'galmeliohrms_geofencingusers', 'geofencinguserid', 1) returning formid");
            long a = NewId(), b = NewId();
            var added = await _host.PostAsync("/action/galmelio/hrms/attendence/addgeofencinguser", new { formid = form, geofencingid = fence, userid = a });
            // The helper's answer reports success.
            Assert.True((bool)added["Success"]);
            Assert.Equal(a, await IdAsync("select userid from galmeliohrms_geofencingusers where geofencingid = @f", ("f", fence)));
            // applicablefor 2 with employee ids and no tags or departments applies the fence to
            // listed employees only.
            await _host.PostAsync(Forms + "GeoFencingUserPreActionProvider", new { requestObject = new { tagids = "0", departmentids = "0", employeeids = b.ToString(), geofencingid = fence, applicablefor = 2 } });
            // The aggregate is b alone, so the pre-action replaced the earlier user rather than
            // adding to it.
            Assert.Equal(b, await IdAsync("select string_agg(userid::text, ',') from galmeliohrms_geofencingusers where geofencingid = @f", ("f", fence)));
            var designation = NewId();
            var employee = await NewEmployeeAsync();
            await SqlAsync("update galmeliocrm_employees set designationid = @d where employeeid = @e", ("d", designation), ("e", employee));
            // A default attendance group defined by the designation given to the employee above.
            var group = await IdAsync("insert into galmeliohrms_defaultattendgroups (groupname, designations, tenantid) values ('Field', @d, 1) returning attendgroupid", ("d", designation.ToString()));
            // The provider takes the group's designations and adds each employee holding one of
            // them.
            await _host.PostAsync(Forms + "IncludedEmployeesActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_defaultattendgroups", Parameters = new { attendgroupid = group, designations = designation.ToString() } } }, RequestObj = new { designations = designation.ToString() } } });
            Assert.Equal(employee, await IdAsync("select employeeid from galmeliohrms_defaultattendees where attendgroupid = @g", ("g", group)));
        }

        private static async Task<(long Employee, long Shift)> EmployeeOnShiftAsync()
        {
            // A branch id that belongs to no other employee, so shifts of this branch reach only
            // this employee.
            var branch = NewId();
            var employee = await NewEmployeeAsync(branch);
            // The shift is put in the employee's own stage, the Approved one, and lists the branch
            // id as text in branches.
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, stageid, branches, fromtime, totime, tenantid) values ('Day', (select stageid from galmeliocrm_employees where employeeid = @e), @b, '2000-01-01 09:00', '2000-01-01 18:00', 1) returning shiftid", ("e", employee), ("b", branch.ToString()));
            return (employee, shift);
        }

        [Fact]
        public async Task AbsenteesOfAWorkingDayAreLossOfPayUnlessOnApprovedLeave()
        {
            var (absent, shift) = await EmployeeOnShiftAsync();
            var (onLeave, _) = await EmployeeOnShiftAsync();
            // A random day in a far-future year, so rows left by other runs are unlikely to fall
            // on it.
            var day = new DateTime(2100 + Random.Shared.Next(0, 800), 2, 3);
            // The day is a working day of the absent employee's shift.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, shiftid, isworkingday, issytemgenerated, tenantid) values (@d, @s, true, true, 1)", ("d", day), ("s", shift));
            // The leave request is in the employee's Approved stage and covers exactly that day.
            await SqlAsync("insert into galmeliohrms_leaverequests (employeeid, leavetypeid, fromdate, todate, noofdays, durationtype, stageid, tenantid) values (@e, 1, @d, @d, 1, 1, (select stageid from galmeliocrm_employees where employeeid = @e), 1)", ("e", onLeave), ("d", day));
            // The job goes over every approved employee of the database: other tests' employees are parked outside an approved stage.
            await SqlAsync("update galmeliocrm_employees set stageid = null where employeeid not in (@a, @l)", ("a", absent), ("l", onLeave));
            // The job writes an absentee row for each employee it judges absent on the given day.
            await _host.PostAsync($"/action/galmelio/hrms/Attendance/saveAbsentees?Date={day:yyyy-MM-dd}");
            // No attendance and no leave on a working day: the absentee row is loss of pay.
            Assert.True((bool)await SqlAsync("select islop from galmeliohrms_attendance where employeeid = @e and checkin = @d and not ispresent", ("e", absent), ("d", day)));
            // The covering leave keeps this absentee row out of loss of pay.
            Assert.False((bool)await SqlAsync("select islop from galmeliohrms_attendance where employeeid = @e and checkin = @d and not ispresent", ("e", onLeave), ("d", day)));
            // A loss-of-pay form for the same employee and day.
            await _host.PostAsync(Forms + "LopPreActionProvider", new { requestObject = new { employeeid = absent, description = "No show", checkin = day.AddDays(0).ToString("yyyy-MM-dd") } });
            // The form left one row for the day: it reused the absentee row rather than adding
            // another.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliohrms_attendance where employeeid = @e and checkin = @d", ("e", absent), ("d", day)));
        }

        [Fact]
        public async Task ManualAttendanceTakesItsMinutesAndLateCheckInFromTheShift()
        {
            var (employee, _) = await EmployeeOnShiftAsync();
            // Registers the form and its save action so the forms route can reach
            // AttendanceActionProvider.
            await AddFormAsync("T_Attendance", "galmeliohrms_attendance", "attendanceid");
            await AddFormActionAsync("T_Attendance", "Attendance", "Galmelio.HRMS.Providers.ActionProviders.AttendanceActionProvider");
            // The action writes its check-in back as text in the host's culture (day first), which the save reads back as 5 February;
            // the day's second post is that row again.
            long id = (long)(await _host.PostAsync("/forms/T_Attendance/save", new { attendanceid = 0, employeeid = employee, empcode = "E1", checkin = "2026-02-05T09:10:00", checkout = "2026-02-05T18:00:00" }))["Result"];
            // Builds "count|check-in|minutes|late N or on time" from the employee's rows.
            const string row = "select count(*) || '|' || string_agg(to_char(checkin, 'YYYY-MM-DD HH24:MI') || '|' || totalminutes || '|' || case when islatecheckin then 'late ' || latecheckin when isontimecheckin then 'on time' end, '') from galmeliohrms_attendance where employeeid = @e";
            // Worked: 9:10 to 18:00 is 530 minutes, and 10 minutes after the shift's 9:00 start is
            // a late check-in of 10.
            Assert.Equal("1|2026-02-05 09:10|530|late 10", (string)await SqlAsync(row, ("e", employee)));
            // The second post of the day answers with the first row's id.
            Assert.Equal(id, (long)(await _host.PostAsync("/forms/T_Attendance/save", new { attendanceid = 0, employeeid = employee, empcode = "E1", checkin = "2026-02-05T09:00:00", checkout = "2026-02-05T18:00:00" }))["Result"]);
            // The row now holds the second post: 540 minutes and an on-time check-in, still one
            // row.
            Assert.Equal("1|2026-02-05 09:00|540|on time", (string)await SqlAsync(row, ("e", employee)));
        }

        [Fact]
        public async Task ApprovedRegularizationMovesToTheApprovedStageAndWritesTheDay()
        {
            var (employee, _) = await EmployeeOnShiftAsync();
            // The attendance app is registered too, for the rows the approval writes.
            await AppAsync("Galmelio_Extension_HRMs_Attendance_App_Attendance", "galmeliohrms_attendance");
            var app = await AppAsync("Galmelio_Extension_HRMs_Regularization_App_Regularization", "galmeliohrms_attendanceregularization");
            // Draft and Approved stages of the regularization app; the request starts in Draft.
            var draft = await IdAsync("insert into unibase_stages (installedappid, stagename, tenantid) values (@a, 'Draft', 1) returning stageid", ("a", app));
            var approved = await IdAsync("insert into unibase_stages (installedappid, stagename, tenantid) values (@a, 'Approved', 1) returning stageid", ("a", app));
            var guid = Guid.NewGuid().ToString();
            var regularization = await IdAsync("insert into galmeliohrms_attendanceregularization (employeeid, reason, installedappid, stageid, versionguid, statusid, tenantid) values (@e, 'Forgot', @a, @s, @g, 1, 1) returning regularizationid", ("e", employee), ("a", app), ("s", draft), ("g", guid));
            // AttendanceId 0 means no existing attendance row; IsApproved true asks for that day
            // to be written.
            var attendanceJson = "[{\"AttendanceId\":0,\"Date\":\"2026-01-02T00:00:00\",\"CheckIn\":\"2026-01-02T09:00:00\",\"CheckOut\":\"2026-01-02T18:00:00\",\"IsApproved\":true,\"Description\":\"ok\"}]";
            await _host.PostAsync(Forms + "AttendanceApprovalActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_attendanceregularization", Parameters = new { regularizationid = regularization } } }, RequestObj = new { employeeid = employee, regularizationid = regularization, attendance = attendanceJson } } });
            // The approval moves the request to the app's Approved stage.
            Assert.Equal(approved, await IdAsync("select stageid from galmeliohrms_attendanceregularization where regularizationid = @r", ("r", regularization)));
            // The written day carries the request's id as refid and 9:00 to 18:00, 540 minutes.
            Assert.Equal(540, Convert.ToInt32(await SqlAsync("select totalminutes from galmeliohrms_attendance where employeeid = @e and refid = @r", ("e", employee), ("r", regularization))));
        }
        [Fact]
        public async Task GeofenceUserChecksInInsideTheFenceAndOutAwayFromIt()
        {
            var employee = await NewEmployeeAsync();
            // The attendance create form this route saves through.
            await AddFormAsync("Galmelio_Extension_HRMs_Regularization_App_Attendance_CreateForm", "galmeliohrms_attendance", "attendanceid");
            // addgeofencinguser is given a form id, so the geofence-users table is registered as a
            // form.
            var form = await IdAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, tenantid) values ('GeoFencingUsers', 'galmeliohrms_geofencingusers', 'geofencinguserid', 1) returning formid");
            // A fence of radius 200 around the given point.
            var fence = await IdAsync("insert into galmeliohrms_geofencing (radius, latitude, longitude, tenantid) values (200, 17.385, 78.4867, 1) returning geofencingid");
            var added = await _host.PostAsync("/action/galmelio/hrms/attendence/addgeofencinguser", new { formid = form, geofencingid = fence, userid = employee });
            Assert.True((bool)added["Success"]);
            // The first point is 0.0001° off in each coordinate, within the fence, so the user
            // checks in.
            await _host.PostAsync("/action/galmelio/hrms/attendence/saveattendancebygeofencing", new { UserId = employee, Locations = "[{\"Latitude\":17.3851,\"Longitude\":78.4868,\"TrackingTime\":\"2026-02-03T09:00:00\"}]" });
            var attendance = await IdAsync("select attendanceid from galmeliohrms_attendance where employeeid = @e and geofencingid = @f", ("e", employee), ("f", fence));
            // The check-in opens a log whose check-out is still DateTime's minimum.
            Assert.Equal(DateTime.MinValue, Convert.ToDateTime(await SqlAsync("select checkout from galmeliohrms_attendancelogs where attendanceid = @a", ("a", attendance))));
            // The log keeps the reported position as text.
            Assert.Equal("17.3851|78.4868", await SqlAsync("select latid || '|' || lngid from galmeliohrms_attendancelogs where attendanceid = @a", ("a", attendance)));
            // The second point is 0.01° of latitude north, about 1.1 km, so the user checks out.
            var result = await _host.PostAsync("/action/galmelio/hrms/attendence/saveattendancebygeofencing", new { UserId = employee, Locations = "[{\"Latitude\":17.3951,\"Longitude\":78.4867,\"TrackingTime\":\"2026-02-03T18:00:00\"}]" });
            Assert.Equal("Attendance saved for user location", (string)result["Message"]);
            Assert.True(Convert.ToDateTime(await SqlAsync("select checkout from galmeliohrms_attendancelogs where attendanceid = @a", ("a", attendance))) > DateTime.MinValue);
            // The check-out is written to both the log and the day's attendance row.
            Assert.True(Convert.ToDateTime(await SqlAsync("select checkout from galmeliohrms_attendance where attendanceid = @a", ("a", attendance))) > DateTime.MinValue);
        }

        [Fact]
        public async Task OnboardedEmployeeGetsThePolicyLeavesAndTheShiftOfItsBranch()
        {
            var (employee, shift) = await EmployeeOnShiftAsync();
            var guid = Guid.NewGuid().ToString();
            // The field route finds the employee by this version guid.
            await SqlAsync("update galmeliocrm_employees set versionguid = @g where employeeid = @e", ("g", guid), ("e", employee));
            var leaveType = NewId();
            // A policy for all employees, giving 12 days of the new leave type.
            var policy = await IdAsync("insert into galmeliohrms_leavepolicies (policyname, allemployees, tenantid) values ('All', true, 1) returning leavepolicyid");
            await SqlAsync("insert into galmeliohrms_policyleavetypes (leavepolicyid, leavetypeid, days, tenantid) values (@p, @t, 12, 1)", ("p", policy), ("t", leaveType));
            // The onboarding stage takes its status id from StageStatusAsync(3).
            var onboard = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Onboard', @s, 1) returning stageid", ("s", await StageStatusAsync(3)));
            // A stage change from 0 to the onboarding stage, posted as the field's changed event.
            await _host.PostAsync("/field/Galmelio.HRMS.Providers.ActionProviders.EmployeeShiftAndLeavePolicyAssignActionProvider?event=changed", new { versionguid = guid, oldId = 0, newId = onboard });
            // The policy's 12 days become the employee's available leaves of that type.
            Assert.Equal(12m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userid = @e and leavetypeid = @t", ("e", employee), ("t", leaveType))));
            // The employee gets the approved shift of its own branch.
            Assert.Equal(shift, await IdAsync("select shiftid from galmeliohrms_employeeshifts where employeeid = @e", ("e", employee)));
            var (other, otherShift) = await EmployeeOnShiftAsync();
            // Posted with branch and designation 0, the other employee still gets the shift of its
            // own default branch.
            await _host.PostAsync("/form/Galmelio.HRMS.Providers.EmployeeShiftAssignActionProvider", new { requestObject = new { DocParameters = new object[0], RequestObj = new { employeeid = other, designationid = 0, branchid = 0 } } });
            Assert.Equal(otherShift, await IdAsync("select shiftid from galmeliohrms_employeeshifts where employeeid = @e", ("e", other)));
        }

        /// <summary>
        /// Builds a 9:00 to 18:00 shift in the given stage, with branches and departments as id
        /// lists in text.
        /// </summary>
        private static Task<long> ShiftAsync(long stage, string branches, string departments = null) =>
            IdAsync("insert into galmeliohrms_shifts (shiftname, stageid, branches, departments, fromtime, totime, tenantid) values ('Shift', @s, @b, @d, '2000-01-01 09:00', '2000-01-01 18:00', 1) returning shiftid",
                ("s", stage), ("b", branches), ("d", departments));

        [Fact]
        public async Task ApplicableShiftsAreTheApprovedOnesOfTheEmployeesBranchOrDepartment_AndCheckInsThoseBetweenTheDatesNewestFirst()
        {
            long branch = NewId(), department = NewId();
            // The employee's branch and, through its designation, its department decide which
            // shifts apply.
            var employee = await NewEmployeeAsync(branch);
            var designation = await IdAsync("insert into galmeliocrm_designations (designationname, departmentid, tenantid) values ('Analyst', @d, 1) returning designationid", ("d", department));
            await SqlAsync("update galmeliocrm_employees set designationid = @d where employeeid = @e", ("d", designation), ("e", employee));
            var approved = await IdAsync("select stageid from galmeliocrm_employees where employeeid = @e", ("e", employee));
            // Applies through the employee's branch.
            var byBranch = await ShiftAsync(approved, branch.ToString());
            // Applies through the department of the employee's designation.
            var byDepartment = await ShiftAsync(approved, null, department.ToString());
            // Same branch but a Draft stage, so it must not be listed.
            await ShiftAsync(await StageAsync(1, "Draft"), branch.ToString());
            // Approved, but for another branch, so it must not be listed.
            await ShiftAsync(approved, (branch + 1).ToString());
            try
            {
                var shifts = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/attendence/getuserapplicableshifts?employeeid={employee}"))["Result"];
                // Only the two approved shifts that match, in this order.
                Assert.Equal(new[] { byBranch, byDepartment }, shifts.Select(shift => (long)shift["shiftid"]));
            }
            finally
            {
                // A shift of a department applies to every employee without one (the code's match on ""): it goes before other tests onboard theirs.
                await SqlAsync("delete from galmeliohrms_shifts where shiftid = @s", ("s", byDepartment));
            }

            const string attendance = "insert into galmeliohrms_attendance (employeeid, checkin, checkout, ispresent, createddate, tenantid) values (@e, @i, @o, true, @c, 1) returning attendanceid";
            // Created an hour ago, on the first day of the range.
            var first = await IdAsync(attendance, ("e", employee), ("i", new DateTime(2026, 3, 2, 9, 10, 0)), ("o", new DateTime(2026, 3, 2, 18, 0, 0)), ("c", DateTime.Now.AddHours(-1)));
            // Created now, on the range's end day, which the range includes.
            var last = await IdAsync(attendance, ("e", employee), ("i", new DateTime(2026, 3, 3, 9, 0, 0)), ("o", new DateTime(2026, 3, 3, 13, 0, 0)), ("c", DateTime.Now));
            // Three days past the range's end, so it is left out.
            await IdAsync(attendance, ("e", employee), ("i", new DateTime(2026, 3, 6, 9, 0, 0)), ("o", new DateTime(2026, 3, 6, 18, 0, 0)), ("c", DateTime.Now));
            var checkIns = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/attendence/getemployeecheckincheckoutdetails?employeeid={employee}&checkin=2026-03-01&checkout=2026-03-03"))["Result"];
            // Newest first: the later row before the earlier one.
            Assert.Equal(new[] { last, first }, checkIns.Select(row => (long)row["AttendanceId"]));
        }

        [Fact]
        public async Task DeletingAGroupsAttendeeOrAnEmployeesShiftRemovesThatRowOnly()
        {
            long branch = NewId(), designation = NewId();
            // Two employees of the same branch, each given the designation and a user-branch row
            // below.
            var employees = new[] { await NewEmployeeAsync(branch), await NewEmployeeAsync(branch) };
            foreach (var employee in employees)
            {
                await SqlAsync("update galmeliocrm_employees set designationid = @d where employeeid = @e", ("d", designation), ("e", employee));
                await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (@e, @b, 1)", ("e", employee), ("b", branch));
            }
            var group = await IdAsync("insert into galmeliohrms_defaultattendgroups (groupname, designations, tenantid) values ('Field', @d, 1) returning attendgroupid", ("d", designation.ToString()));
            // The group takes both employees through their shared designation.
            await _host.PostAsync(Forms + "IncludedEmployeesActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_defaultattendgroups", Parameters = new { attendgroupid = group, designations = designation.ToString() } } }, RequestObj = new { designations = designation.ToString() } } });
            var shift = await ShiftAsync(await IdAsync("select stageid from galmeliocrm_employees where employeeid = @e", ("e", employees[0])), branch.ToString());
            // applicablefor 2 with the branch assigns the shift to every employee of that branch,
            // both of these.
            await _host.PostAsync(Forms + "EmployeeShiftActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_shifts", Parameters = new { shiftid = shift, departments = "0", branches = branch.ToString(), applicablefor = 2 } } }, RequestObj = new { } } });

            // The first employee's attendee row in the group.
            var attendee = await IdAsync("select attendeeid from galmeliohrms_defaultattendees where attendgroupid = @g and employeeid = @e", ("g", group), ("e", employees[0]));
            await _host.PostAsync($"/action/galmelio/Hrms/presentbydefault/DeleteIncludedEmployees?id={attendee}");
            // The first employee's assignment to the shift.
            var employeeShift = await IdAsync("select employeeshiftid from galmeliohrms_employeeshifts where shiftid = @s and employeeid = @e", ("s", shift), ("e", employees[0]));
            await _host.PostAsync($"/action/galmelio/Hrms/shifts/deleteincludedemployeeshift?employeeshiftid={employeeShift}");

            Assert.Equal(employees[1].ToString(), await SqlAsync("select string_agg(employeeid::text, ',') from galmeliohrms_defaultattendees where attendgroupid = @g", ("g", group)));
            // After both deletes, only the second employee is left in the group and on the shift.
            Assert.Equal(employees[1].ToString(), await SqlAsync("select string_agg(employeeid::text, ',') from galmeliohrms_employeeshifts where shiftid = @s", ("s", shift)));
        }
    }
}
