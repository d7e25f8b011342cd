using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS attendance (AttendenceManager, reached through IAttendenceManager) through the host.</summary>
    [Collection("host")]
    public class AttendanceTests
    {
        private readonly HostFixture _host;

        public AttendanceTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        [Fact]
        public async Task RegularizationByIdIsThatRequestOnly()
        {
            var id = Convert.ToInt64(await Sql("insert into galmeliohrms_attendanceregularization (employeeid, checkin, checkout, reason, statusid, tenantid) values (7, '2026-03-02 09:00', '2026-03-02 18:00', 'Missed punch', 1, 1) returning regularizationid"));
            await Sql("insert into galmeliohrms_attendanceregularization (employeeid, reason, statusid, tenantid) values (8, 'Other', 1, 1)");
            var result = await _host.GetAsync($"/select/galmelio/hrms/regularization/getregularizationbyid?regularizationid={id}");
            var rows = (JArray)result["Result"];
            Assert.Single(rows);
            Assert.Equal("Missed punch", (string)rows[0]["reason"]);
            Assert.Equal(1, (long)result["TotalRecords"]);
        }

        [Fact]
        public async Task BiometricAttendanceStoresTheDevicePunch()
        {
            var code = "B" + Guid.NewGuid().ToString("N")[..8];
            var result = await _host.PostAsync("/action/galmelio/hrms/attendance/biometericattendance",
                new { checkin = "2026-03-03T09:05:00", checkout = "2026-03-03T18:10:00", date = "2026-03-03", employeecode = code, attendancedeviceid = 4 });
            Assert.NotEqual("Error", (string)result["Status"]);
            Assert.Equal(4L, Convert.ToInt64(await Sql("select attendancedeviceid from galmeliohrms_biometricattendance where employeecode = @c", ("c", code))));
            Assert.Equal(new DateTime(2026, 3, 3, 18, 10, 0), Convert.ToDateTime(await Sql("select checkout from galmeliohrms_biometricattendance where employeecode = @c", ("c", code))));
        }

        private static long NewId() => Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        [Fact]
        public async Task TodaysLogsGiveTheClosedLogTheLastLogAndTheOpenLogin()
        {
            var employee = NewId();
            var today = DateTime.UtcNow.Date;
            var attendance = Convert.ToInt64(await Sql("insert into galmeliohrms_attendance (employeeid, checkin, checkout, ispresent, tenantid) values (@e, @c, '-infinity', true, 1) returning attendanceid", ("e", employee), ("c", today.AddHours(9))));
            var closed = Convert.ToInt64(await Sql("insert into galmeliohrms_attendancelogs (attendanceid, checkin, checkout, totalminutes, tenantid, createddate) values (@a, @i, @o, 120, 1, now() - interval '1 hour') returning attendancelogid", ("a", attendance), ("i", today.AddHours(9)), ("o", today.AddHours(11))));
            var open = Convert.ToInt64(await Sql("insert into galmeliohrms_attendancelogs (attendanceid, checkin, checkout, totalminutes, tenantid, createddate) values (@a, @i, '-infinity', 0, 1, now()) returning attendancelogid", ("a", attendance), ("i", today.AddHours(12))));
            var log = await _host.GetAsync($"/select/galmelio/Hrms/attendence/GetAttendanceLog?employeeid={employee}");
            Assert.Equal(closed, (long)log["Result"]["AttendancelogId"]);
            var last = await _host.GetAsync($"/select/galmelio/Hrms/attendence/GetAttendanceLogLastRecord?employeeid={employee}");
            Assert.Equal(open, (long)last["Result"]["AttendancelogId"]);
            var login = (JArray)(await _host.GetAsync($"/select/galmelio/Hrms/attendence/getLogindata?employeeid={employee}"))["Result"];
            Assert.Equal(new[] { open }, login.Select(r => (long)r["AttendancelogId"]).ToArray());
        }

        [Fact]
        public async Task AttendanceByUserCountsPayableAndLopDaysOfTheShift()
        {
            var employee = NewId();
            var shift = NewId();
            await Sql("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@e, @s, 1)", ("e", employee), ("s", shift));
            await Sql("insert into galmeliohrms_holidays (holidaydate, shiftid, issytemgenerated, isworkingday, tenantid) values ('2026-05-04', @s, true, true, 1), ('2026-05-05', @s, true, true, 1), ('2026-05-10', @s, false, false, 1)", ("s", shift));
            var row = Assert.Single((JArray)(await _host.GetAsync($"/select/galmelio/Hrms/attendence/getAttendanceByUser?employeeid={employee}"))["Result"]);
            Assert.Equal(2, (int)row["payabledays"]);
            Assert.Equal(0, (int)row["lopdays"]);
            Assert.Equal(2, (int)row["actualdays"]);
        }

        [Fact]
        public async Task RegularizationCheckinCheckoutDetailsAreTheEmployeesWithinTheDates()
        {
            var employee = NewId();
            await Sql("insert into galmeliohrms_regularizationapproval (employeeid, checkin, checkout, totalminutes, tenantid) values (@e, '2026-04-02 09:00', '2026-04-02 18:00', 540, 1), (@e, '2026-06-02 09:00', '2026-06-02 18:00', 540, 1), (@o, '2026-04-03 09:00', '2026-04-03 18:00', 540, 1)",
                ("e", employee), ("o", employee + 1));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/regularization/getregularizationcheckincheckoutdetails?employeeid={employee}&checkin=2026-04-01&checkout=2026-04-30"))["Result"];
            var row = Assert.Single(rows);
            Assert.Equal(540, (int)row["totalminutes"]);
        }

        private static async Task<long> NewEmployeeAsync(long branch = 0)
        {
            var status = Convert.ToInt64(await Sql("insert into unibase_stagestatus (refstatusid, stagestatusname) values (3, 'Approved') returning stagestatusid"));
            var stage = Convert.ToInt64(await Sql("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Approved', @s, 1) returning stageid", ("s", status)));
            var contact = NewId();
            await Sql("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, isemployee, tenantid) values (@c, 'Ravi', @b, true, 1)", ("c", contact), ("b", branch));
            await Sql("insert into galmeliocrm_employees (employeeid, firstname, code, stageid, statusid, tenantid) values (@c, 'Ravi', @code, @s, 1, 1)", ("c", contact), ("code", "E" + contact), ("s", stage));
            return contact;
        }

        [Fact]
        public async Task AttendanceRulesDeductLeaveFromAnEmployeeLateTooOften()
        {
            var employee = await NewEmployeeAsync();
            var leaveType = NewId();
            var shift = Convert.ToInt64(await Sql("insert into galmeliohrms_shifts (shiftname, fromtime, totime, tenantid) values ('Day', '2000-01-01 09:00', '2000-01-01 18:00', 1) returning shiftid"));
            var rule = Convert.ToInt64(await Sql("insert into galmeliohrms_attendancerules (shifts, deviationtype, numberofdeviations, absent, deductleaves, enablefcilateby, fcilatebytime, tenantid) values (@s, 1, 3, false, 1, true, 15, 1) returning attendanceruleid", ("s", shift.ToString())));
            await Sql("insert into galmeliohrms_attendanceruletypes (attendanceruleid, leavetypeid, tenantid) values (@r, @t, 1)", ("r", rule), ("t", leaveType));
            var balance = Convert.ToInt64(await Sql("insert into galmeliohrms_userleaves (userid, leavetypeid, applicableyear, availableleaves, balanceleaves, tenantid) values (@e, @t, @y, 5, 5, 1) returning userleaveid", ("e", employee), ("t", leaveType), ("y", DateTime.Now.Year)));
            for (int day = 1; day <= 3; day++)
                await Sql("insert into galmeliohrms_attendance (employeeid, checkin, checkout, ispresent, tenantid) values (@e, @c, @o, true, 1)", ("e", employee), ("c", DateTime.Today.AddDays(-day).AddHours(10)), ("o", DateTime.Today.AddDays(-day).AddHours(18)));
            var result = await _host.PostAsync("/action/galmelio/hrms/attendance/attendancerules");
            Assert.Equal("Successfully", (string)result["Message"]);
            Assert.Equal(4m, Convert.ToDecimal(await Sql("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            Assert.Equal(1m, Convert.ToDecimal(await Sql("select usedleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            Assert.Equal(3L, Convert.ToInt64(await Sql("select numberofdeviations from galmeliohrms_attendancerulelogs where employeeid = @e and leavetypeid = @t", ("e", employee), ("t", leaveType))));
        }

        [Fact]
        public async Task SaveDefaultAttendanceAnswersUpdated()
        {
            var result = await _host.PostAsync("/action/galmelio/hrms/attendence/savedefaultattendance?attendancedate=2026-02-03");
            Assert.Equal(" Updated successfully", (string)result["Message"]);
        }

        private const string Forms = "/form/Galmelio.HRMS.Providers.ActionProviders.";

        [Fact]
        public async Task AbsenteeIsLossOfPayUnlessAnApprovedLeaveCoversTheDay()
        {
            var employee = NewId();
            var status = Convert.ToInt64(await Sql("insert into unibase_stagestatus (refstatusid, stagestatusname) values (3, 'Approved') returning stagestatusid"));
            var approved = Convert.ToInt64(await Sql("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Approved', @s, 1) returning stageid", ("s", status)));
            await Sql("insert into galmeliohrms_leaverequests (employeeid, leavetypeid, fromdate, todate, noofdays, durationtype, stageid, tenantid) values (@e, 1, '2026-02-10', '2026-02-10', 1, 1, @s, 1)", ("e", employee), ("s", approved));
            var onLeave = await _host.PostAsync(Forms + "AttendanceAbsenteesActionProvider", new { requestObject = new { employeeid = employee, empcode = "E1", checkin = "2026-02-10T00:00:00" } });
            Assert.Null(onLeave["Result"]["Obj"]["islop"]);
            var absent = await _host.PostAsync(Forms + "AttendanceAbsenteesActionProvider", new { requestObject = new { employeeid = employee, empcode = "E1", checkin = "2026-02-11T00:00:00" } });
            Assert.True((bool)absent["Result"]["Obj"]["islop"]);
        }

        [Fact]
        public async Task RegularizationRequestAndAttendanceLogOfTheDay()
        {
            var employee = await NewEmployeeAsync();
            var attendance = Convert.ToInt64(await Sql("insert into galmeliohrms_attendance (employeeid, checkin, checkout, ispresent, tenantid) values (@e, '2026-02-02 09:00', '2026-02-02 18:00', true, 1) returning attendanceid", ("e", employee)));
            await _host.PostAsync(Forms + "AttendancePostActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_attendance", Parameters = new { attendanceid = attendance, checkin = "2026-02-02T09:00:00", checkout = "2026-02-02T18:00:00", totalminutes = 540 } } }, RequestObj = new { employeeid = employee } } });
            Assert.Equal(540, Convert.ToInt32(await Sql("select totalminutes from galmeliohrms_attendancelogs where attendanceid = @a", ("a", attendance))));
            var regularization = Convert.ToInt64(await Sql("insert into galmeliohrms_attendanceregularization (employeeid, reason, statusid, tenantid) values (@e, 'Late bus', 1, 1) returning regularizationid", ("e", employee)));
            var attendanceJson = "[{\"AttendanceId\":" + attendance + ",\"Date\":\"2026-02-02T00:00:00\",\"CheckIn\":\"2026-02-02T09:30:00\",\"CheckOut\":\"2026-02-02T18:00:00\",\"Description\":\"late\"}]";
            await _host.PostAsync(Forms + "AttendanceRequestActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_attendanceregularization", Parameters = new { regularizationid = regularization } } }, RequestObj = new { employeeid = employee, regularizationid = regularization, attendance = attendanceJson } } });
            Assert.Equal(510, Convert.ToInt32(await Sql("select totalminutes from galmeliohrms_regularizationapproval where regularizationid = @r and attendanceid = @a", ("r", regularization), ("a", attendance))));
        }

        [Fact]
        public async Task AttendanceRuleAndShiftTimingsForms()
        {
            var rule = await _host.PostAsync(Forms + "AttendanceRuleActionProvider", new { requestObject = new { attendanceruleid = 0, absent = false, enablefcilateby = true, fcilatebytime = 15, enablelcoearlyby = false, lcoearlybytime = 20, enablewhlessby = false, whlessby = "2000-01-01T08:00:00" } });
            Assert.Equal(15, (int)rule["Result"]["Obj"]["fcilatebytime"]);
            Assert.Equal(0, (int)rule["Result"]["Obj"]["lcoearlybytime"]);
            var timings = await _host.PostAsync(Forms + "ShiftTimingsActionProvider", new { requestObject = new { fromtime = "09:00", totime = "18:00" } });
            Assert.Equal(9, ((DateTime)timings["Result"]["Obj"]["fromtime"]).Hour);
            Assert.Equal(18, ((DateTime)timings["Result"]["Obj"]["totime"]).Hour);
        }

        [Fact]
        public async Task GeofenceAndDefaultAttendanceGroupsTakeTheirEmployees()
        {
            var fence = Convert.ToInt64(await Sql("insert into galmeliohrms_geofencing (radius, tenantid) values (100, 1) returning geofencingid"));
            var form = Convert.ToInt64(await Sql("insert into unibase_forms (uniquename, tablename, pkcolumn, tenantid) values ('GeoFencingUsers', 'galmeliohrms_geofencingusers', 'geofencinguserid', 1) returning formid"));
            long a = NewId(), b = NewId();
            var added = await _host.PostAsync("/action/galmelio/hrms/attendence/addgeofencinguser", new { formid = form, geofencingid = fence, userid = a });
            Assert.True((bool)added["Success"]);
            Assert.Equal(a, Convert.ToInt64(await Sql("select userid from galmeliohrms_geofencingusers where geofencingid = @f", ("f", fence))));
            await _host.PostAsync(Forms + "GeoFencingUserPreActionProvider", new { requestObject = new { tagids = "0", departmentids = "0", employeeids = b.ToString(), geofencingid = fence, applicablefor = 2 } });
            Assert.Equal(b, Convert.ToInt64(await Sql("select string_agg(userid::text, ',') from galmeliohrms_geofencingusers where geofencingid = @f", ("f", fence))));
            var designation = NewId();
            var employee = await NewEmployeeAsync();
            await Sql("update galmeliocrm_employees set designationid = @d where employeeid = @e", ("d", designation), ("e", employee));
            var group = Convert.ToInt64(await Sql("insert into galmeliohrms_defaultattendgroups (groupname, designations, tenantid) values ('Field', @d, 1) returning attendgroupid", ("d", designation.ToString())));
            await _host.PostAsync(Forms + "IncludedEmployeesActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_defaultattendgroups", Parameters = new { attendgroupid = group, designations = designation.ToString() } } }, RequestObj = new { designations = designation.ToString() } } });
            Assert.Equal(employee, Convert.ToInt64(await Sql("select employeeid from galmeliohrms_defaultattendees where attendgroupid = @g", ("g", group))));
        }
    }
}
