using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS employees through the host.</summary>
    [Collection("host")]
    public class EmployeesTests
    {
        private readonly HostFixture _host;

        public EmployeesTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task StatutoryComponentsAreTheEmployeesOwn()
        {
            var employee = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliohrms_statutorycomponents (employeeid, pfaccountnumber, uannumber, pfenabled, statusid, tenantid) values (@e, 'PF-1', 100200300, true, 1, 1), (@o, 'PF-2', 1, false, 1, 1)",
                ("e", employee), ("o", employee + 1));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/employees/getstatutorycomponentsbyemployeeid?employeeid={employee}"))["Result"];
            var row = Assert.Single(rows);
            Assert.Equal("PF-1", (string)row["PFAccountNumber"]);
            Assert.Equal(100200300, (long)row["UANNumber"]);
            Assert.True((bool)row["PFEnabled"]);
        }
    }
}
