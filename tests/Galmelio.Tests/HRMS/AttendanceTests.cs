using System;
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
    }
}
