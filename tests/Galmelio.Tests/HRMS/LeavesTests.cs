using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS leave balances: the manual balance form action through the host.</summary>
    [Collection("host")]
    public class LeavesTests
    {
        private const string ManualBalance = "/form/Galmelio_Objects_HRMS_HRMS_Action_UpdateManualLeaveBalance";
        private readonly HostFixture _host;

        public LeavesTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        private static async Task<long> NewBalanceAsync(long user, long leaveType, decimal available, int year) =>
            Convert.ToInt64(await Sql("insert into galmeliohrms_userleaves (userid, leavetypeid, leavepolicyid, applicableyear, availableleaves, balanceleaves, usedleaves, currentlybooked, tenantid) values (@u, @t, 1, @y, @a, @a, 0, 0, 1) returning userleaveid",
                ("u", user), ("t", leaveType), ("y", year), ("a", available)));

        private static long NewUser() => 900000 + new Random().Next(90000);

        [Fact]
        public async Task ManualBalanceTakesTheIdOfThisYearsBalance()
        {
            var user = NewUser();
            await NewBalanceAsync(user, 3, 4, DateTime.Now.Year - 1);
            var current = await NewBalanceAsync(user, 3, 6, DateTime.Now.Year);
            var result = await _host.PostAsync(ManualBalance, new { requestObject = new { leavetypeid = 3, userid = user, userleaveid = 0 } });
            Assert.Equal(current, (long)result["Result"]["Obj"]["userleaveid"]);
        }

        [Fact]
        public async Task ManualBalanceIsRefusedForAnEmployeeUnderNoPolicyOrLeaveType()
        {
            var user = NewUser();
            var none = await _host.PostAsync(ManualBalance, new { requestObject = new { leavetypeid = 3, userid = user } }, ok: false);
            Assert.Equal("This Employee is not under any Policy.", (string)none["Message"]);
            await NewBalanceAsync(user, 5, 2, DateTime.Now.Year);
            var otherType = await _host.PostAsync(ManualBalance, new { requestObject = new { leavetypeid = 3, userid = user } }, ok: false);
            Assert.Equal("This Leave Type is not applicable for This Employee.", (string)otherType["Message"]);
        }

        [Fact]
        public async Task ManualBalancesAreKeptWithTheirLog()
        {
            var user = NewUser();
            var balance = await NewBalanceAsync(user, 3, 5, DateTime.Now.Year);
            var batch = "[{\"EmployeeId\":" + user + ",\"LeaveTypeId\":3,\"ExistingBalance\":5,\"NewBalance\":14,\"Reason\":\"carry forward\"}]";
            await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.EmployeeManualBalanceActionProvider", new { requestObject = new { DocParameters = new object[0], RequestObj = new { ManualBalance = batch } } });
            Assert.Equal(14m, Convert.ToDecimal(await Sql("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            Assert.Equal(5m, Convert.ToDecimal(await Sql("select existingbalance from galmeliohrms_userleavebalancelog where userid = @u and newbalance = 14", ("u", user))));
        }

        [Fact]
        public async Task LeavePolicyDatesMustRunForward()
        {
            const string Path = "/form/Galmelio.HRMS.Providers.ActionProviders.LeavePolicyPreActionProvider";
            var backwards = await _host.PostAsync(Path, new { requestObject = new { fromdate = "2026-04-01", todate = "2026-03-31", istodateeffective = false } }, ok: false);
            Assert.Equal("To Date cannot be lesser than From Date", (string)backwards["Message"]);
            var open = await _host.PostAsync(Path, new { requestObject = new { fromdate = "2026-04-01", todate = "2027-03-31", istodateeffective = true } });
            Assert.Equal(DateTime.MinValue, (DateTime)open["Result"]["Obj"]["todate"]);
        }

        [Fact]
        public async Task PolicyLeaveTypeDaysResetTheBalancesHeldUnderIt()
        {
            var user = NewUser();
            var policy = NewUser();
            var balance = Convert.ToInt64(await Sql("insert into galmeliohrms_userleaves (userid, leavetypeid, leavepolicyid, applicableyear, totalleaves, availableleaves, balanceleaves, usedleaves, tenantid) values (@u, 4, @p, @y, 10, 8, 8, 2, 1) returning userleaveid", ("u", user), ("p", policy), ("y", DateTime.Now.Year)));
            await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.LeavePolicyActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_policyleavetypes", Parameters = new Dictionary<string, object> { ["days"] = 12, ["leavetypeid"] = 4, ["leavepolicyid"] = policy, ["__Id"] = 1 } } }, RequestObj = new { oldleavetypeid = 4 } } });
            Assert.Equal(12m, Convert.ToDecimal(await Sql("select totalleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            Assert.Equal(10m, Convert.ToDecimal(await Sql("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
        }
    }
}
