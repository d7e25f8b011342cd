/*
 * These tests drive leave-balance, leave-policy, leave-request and leave-type actions by posting
 * request objects through the shared host fixture. They then read the resulting rows back with
 * SQL. Each test seeds its own rows under fresh ids from NewId or database-generated keys. Within
 * a test the order is fixed: seed rows, post, then assert on the response's Result/Obj, its
 * Message, or the table contents. Posts made with ok: false expect a refusal, and its Message text
 * is compared word for word.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS leave balances: the manual balance form action through the host.</summary>
    [Collection("host")]
    public class LeavesTests
    {
        /// <summary>
        /// Form route of the manual leave-balance update action, shared by the first two tests.
        /// </summary>
        private const string ManualBalance = "/form/Galmelio_Objects_HRMS_HRMS_Action_UpdateManualLeaveBalance";
        /// <summary>
        /// The fixture is injected by xUnit through the "host" collection and is used only for HTTP
        /// posts. The SQL and id helpers come in statically through the using static directive.
        /// </summary>
        private readonly HostFixture _host;

        public LeavesTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Inserts a userleaves row whose available and balance columns both get `available`, with
        /// zero used and booked, policy 1 and tenant 1. It returns the generated userleaveid. For
        /// example, (user, 3, 6, this year) yields a row holding 6 available and 6 balance.
        /// </summary>
        private static async Task<long> NewBalanceAsync(long user, long leaveType, decimal available, int year) =>
            await IdAsync("insert into galmeliohrms_userleaves (userid, leavetypeid, leavepolicyid, applicableyear, availableleaves, balanceleaves, usedleaves, currentlybooked, tenantid) values (@u, @t, 1, @y, @a, @a, 0, 0, 1) returning userleaveid",
                ("u", user), ("t", leaveType), ("y", year), ("a", available));

        /// <summary>
        /// Seeds two balances for the same user and leave type, one for last year and one for this
        /// year, so that the action has to pick between them by year.
        /// </summary>
        [Fact]
        public async Task ManualBalanceTakesTheIdOfThisYearsBalance()
        {
            var user = NewId();
            await NewBalanceAsync(user, 3, 4, DateTime.Now.Year - 1);
            var current = await NewBalanceAsync(user, 3, 6, DateTime.Now.Year);
            // The request sends userleaveid 0. The assertion shows the action replaces it with the
            // id of the stored balance it matched.
            var result = await _host.PostAsync(ManualBalance, new { requestObject = new { leavetypeid = 3, userid = user, userleaveid = 0 } });
            // The returned id must be the current-year row (6 available), not last year's (4
            // available).
            Assert.Equal(current, (long)result["Result"]["Obj"]["userleaveid"]);
        }

        /// <summary>
        /// Two refusals are checked in sequence, and the second depends on a row added after the
        /// first.
        /// </summary>
        [Fact]
        public async Task ManualBalanceIsRefusedForAnEmployeeUnderNoPolicyOrLeaveType()
        {
            var user = NewId();
            // The user has no userleaves rows at all at this point, which gives the "no policy"
            // message.
            var none = await _host.PostAsync(ManualBalance, new { requestObject = new { leavetypeid = 3, userid = user } }, ok: false);
            Assert.Equal("This Employee is not under any Policy.", (string)none["Message"]);
            // Adds a balance only for leave type 5. The next request still asks for type 3, so the
            // message switches to the leave-type one.
            await NewBalanceAsync(user, 5, 2, DateTime.Now.Year);
            var otherType = await _host.PostAsync(ManualBalance, new { requestObject = new { leavetypeid = 3, userid = user } }, ok: false);
            Assert.Equal("This Leave Type is not applicable for This Employee.", (string)otherType["Message"]);
        }

        /// <summary>
        /// A batch of manual balances must update the balance row and also write a log row that
        /// keeps the previous figure.
        /// </summary>
        [Fact]
        public async Task ManualBalancesAreKeptWithTheirLog()
        {
            var user = NewId();
            var balance = await NewBalanceAsync(user, 3, 5, DateTime.Now.Year);
            // The batch travels as a JSON array string in the ManualBalance field. Its single
            // entry moves the employee's type-3 balance from 5 to 14.
            var batch = "[{\"EmployeeId\":" + user + ",\"LeaveTypeId\":3,\"ExistingBalance\":5,\"NewBalance\":14,\"Reason\":\"carry forward\"}]";
            await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.EmployeeManualBalanceActionProvider", new { requestObject = new { DocParameters = new object[0], RequestObj = new { ManualBalance = batch } } });
            // availableleaves is overwritten with NewBalance (14), not incremented by it.
            Assert.Equal(14m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            // The log row is located by user and new balance. It must still carry the old balance
            // of 5.
            Assert.Equal(5m, Convert.ToDecimal(await SqlAsync("select existingbalance from galmeliohrms_userleavebalancelog where userid = @u and newbalance = 14", ("u", user))));
        }

        [Fact]
        public async Task LeavePolicyDatesMustRunForward()
        {
            const string Path = "/form/Galmelio.HRMS.Providers.ActionProviders.LeavePolicyPreActionProvider";
            // A to-date earlier than the from-date is refused.
            var backwards = await _host.PostAsync(Path, new { requestObject = new { fromdate = "2026-04-01", todate = "2026-03-31", istodateeffective = false } }, ok: false);
            Assert.Equal("To Date cannot be lesser than From Date", (string)backwards["Message"]);
            // With istodateeffective true the same kind of request succeeds. The returned todate
            // comes back as DateTime.MinValue even though 2027-03-31 was sent.
            var open = await _host.PostAsync(Path, new { requestObject = new { fromdate = "2026-04-01", todate = "2027-03-31", istodateeffective = true } });
            Assert.Equal(DateTime.MinValue, (DateTime)open["Result"]["Obj"]["todate"]);
        }

        [Fact]
        public async Task PolicyLeaveTypeDaysResetTheBalancesHeldUnderIt()
        {
            var user = NewId();
            var policy = NewId();
            // The balance row starts at 10 total, 8 available and 2 used, under a fresh policy id
            // with leave type 4.
            var balance = await IdAsync("insert into galmeliohrms_userleaves (userid, leavetypeid, leavepolicyid, applicableyear, totalleaves, availableleaves, balanceleaves, usedleaves, tenantid) values (@u, 4, @p, @y, 10, 8, 8, 2, 1) returning userleaveid", ("u", user), ("p", policy), ("y", DateTime.Now.Year));
            // Saves the policy's leave-type row with 12 days. oldleavetypeid 4 matches the type
            // being saved.
            await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.LeavePolicyActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_policyleavetypes", Parameters = new Dictionary<string, object> { ["days"] = 12, ["leavetypeid"] = 4, ["leavepolicyid"] = policy, ["__Id"] = 1 } } }, RequestObj = new { oldleavetypeid = 4 } } });
            // The total is replaced by the policy's new 12 days.
            Assert.Equal(12m, Convert.ToDecimal(await SqlAsync("select totalleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            // The expected 10 equals the new 12 days less the 2 already used.
            Assert.Equal(10m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
        }

        /// <summary>
        /// Route prefix; each test appends a provider class name to it.
        /// </summary>
        private const string Forms = "/form/Galmelio.HRMS.Providers.ActionProviders.";

        /// <summary>
        /// Books a three-day request, checks the balance, day count and leave rows, then rejects
        /// the request through a stage change and checks the balance is restored.
        /// </summary>
        [Fact]
        public async Task LeaveBooksTheWorkingDaysAndRejectingItGivesThemBack()
        {
            var user = NewId();
            var policy = NewId();
            // Balance starts at 10 available with nothing used or booked, for leave type 1 under a
            // fresh policy.
            var balance = await IdAsync("insert into galmeliohrms_userleaves (userid, leavetypeid, leavepolicyid, applicableyear, availableleaves, balanceleaves, usedleaves, currentlybooked, tenantid) values (@u, 1, @p, @y, 10, 10, 0, 0, 1) returning userleaveid", ("u", user), ("p", policy), ("y", DateTime.Now.Year));
            await SqlAsync("insert into galmeliohrms_policysettings (leavepolicyid, isholidaycountasleave, isweekendcountasleave, tenantid) values (@p, 2, 2, 1)", ("p", policy));
            // A shift is created and assigned to the user so that holiday rows can be attached to
            // it.
            var shift = await IdAsync("insert into galmeliohrms_shifts (shiftname, statusid, tenantid) values ('Day', 1, 1) returning shiftid");
            await SqlAsync("insert into galmeliohrms_employeeshifts (employeeid, shiftid, tenantid) values (@u, @s, 1)", ("u", user), ("s", shift));
            // Every date of the request gets a holiday row on the user's shift. Only the middle
            // date has a holiday name.
            await SqlAsync("insert into galmeliohrms_holidays (holidaydate, holidayname, shiftid, tenantid) values ('2026-03-02', null, @s, 1), ('2026-03-03', 'Holi', @s, 1), ('2026-03-04', null, @s, 1)", ("s", shift));
            var guid = Guid.NewGuid().ToString();
            // The request is stored as 3 days. Its versionguid is what the later stage-change call
            // uses to find it.
            var request = await IdAsync("insert into galmeliohrms_leaverequests (employeeid, leavetypeid, fromdate, todate, noofdays, durationtype, versionguid, tenantid) values (@u, 1, '2026-03-02', '2026-03-04', 3, 1, @g, 1) returning leaverequestid", ("u", user), ("g", guid));
            await _host.PostAsync(Forms + "LeaveActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_leaverequests", Parameters = new Dictionary<string, object> { ["__Id"] = 0, ["leaverequestid"] = request, ["employeeid"] = user, ["leavetypeid"] = 1, ["fromdate"] = "2026-03-02", ["todate"] = "2026-03-04" } } }, RequestObj = new { fromdate = "2026-03-02", todate = "2026-03-04", durationtype = 1, noofdays = 3 } } });
            // Trace: 10 available minus 2 booked days gives 8, so only two of the three requested
            // dates are charged.
            Assert.Equal(8m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
            // The stored noofdays is rewritten from the posted 3 to 2.
            Assert.Equal(2m, Convert.ToDecimal(await SqlAsync("select noofdays from galmeliohrms_leaverequests where leaverequestid = @r", ("r", request))));
            // One leave row per charged date: 2 rows.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliohrms_leaves where leaverequestid = @r", ("r", request)));
            var rejected = await StageAsync(4, "Rejected");
            // The field-change route identifies the request by versionguid and moves it from stage
            // 0 to the Rejected stage id.
            await _host.PostAsync("/field/Galmelio.HRMS.Providers.ActionProviders.LeaveRequestStageChangeActionProvider?event=changed", new { versionguid = guid, oldId = 0, newId = rejected });
            // Rejection returns the two booked days: 8 + 2 = 10.
            Assert.Equal(10m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where userleaveid = @b", ("b", balance))));
        }

        [Fact]
        public async Task PolicyLeaveTypesReachTheirEmployees()
        {
            var policy = NewId();
            var leaveType = NewId();
            // The stored policy leave-type row gives 12 days to a fresh leave type.
            var policyType = await IdAsync("insert into galmeliohrms_policyleavetypes (leavepolicyid, leavetypeid, days, tenantid) values (@p, @t, 12, 1) returning policytypeid", ("p", policy), ("t", leaveType));
            // The pre-action receives a leavetypeid one higher than the stored one.
            var pre = await _host.PostAsync(Forms + "PolicyLeaveTypesPreActionProvider", new { requestObject = new { policytypeid = policyType, leavetypeid = leaveType + 1, leavepolicyid = policy } });
            // The response reports the stored leave type as oldleavetypeid, i.e. the value before
            // the edit.
            Assert.Equal(leaveType, (long)pre["Result"]["Obj"]["oldleavetypeid"]);
            var stage = await StageAsync(3, "Approved");
            var employee = NewId();
            // The employee is placed in an "Approved" stage so that the all-employees run can pick
            // them up.
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, tenantid) values (@e, 'Ravi', @s, 1)", ("e", employee), ("s", stage));
            // allemployees is sent as the string "true", not as a boolean.
            await _host.PostAsync(Forms + "LeaveApplicableUserActionProvider", new { requestObject = new { DocParameters = new object[0], RequestObj = new { allemployees = "true", leavepolicyid = policy } } });
            // The employee gets a userleaves row for the policy and type with the policy's 12 days
            // available.
            Assert.Equal(12m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where leavepolicyid = @p and leavetypeid = @t and userid = @e", ("p", policy), ("t", leaveType), ("e", employee))));
        }

        [Fact]
        public async Task LeaveTypeGoesToTheEmployeesOfItsDesignations()
        {
            var designation = NewId();
            var employee = NewId();
            // Creates a leave type, a policy pointing at it, and an accrual of 6 days on that
            // policy.
            var leaveType = await IdAsync("insert into galmeliohrms_leavetypes (leavetypename, tenantid) values ('Sick', 1) returning leavetypeid");
            var policy = await IdAsync("insert into galmeliohrms_leavepolicies (policyname, leavetypeid, tenantid) values ('P', @t, 1) returning leavepolicyid", ("t", leaveType));
            await SqlAsync("insert into galmeliohrms_policyaccurals (leavepolicyid, noofdays, tenantid) values (@p, 6, 1)", ("p", policy));
            // The employee carries the designation that the leave type is about to be applied to.
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, designationid, tenantid) values (@e, 'Ravi', @d, 1)", ("e", employee), ("d", designation));
            await AppAsync("Galmelio_Extension_Hrm_LeaveTypes_App_LeaveTypes", "galmeliohrms_leavetypes");
            // The designations field holds a single designation id as a string.
            await _host.PostAsync(Forms + "LeaveTypeActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_leaveapplicable", Parameters = new Dictionary<string, object> { ["__Id"] = 0, ["leavetypeid"] = leaveType, ["designations"] = designation.ToString() } } }, RequestObj = new { designations = designation.ToString() } } });
            // A link row between the designation and the leave type must exist.
            Assert.Equal(leaveType, await IdAsync("select leavetypeid from galmeliohrms_leavetypedesignations where designationid = @d", ("d", designation)));
            // The employee's applicable-leave count equals the accrual's 6 days.
            Assert.Equal(6, Convert.ToInt32(await SqlAsync("select leavecount from galmeliohrms_employeeapplicableleaves where employeeid = @e and leavetypeid = @t", ("e", employee), ("t", leaveType))));
        }

        [Fact]
        public async Task LeaveTypeSavedAgainGivesItsEmployeesNoSecondRowAndSkipsAnEmptyDesignation()
        {
            var (designation, employee) = (NewId(), NewId());
            var leaveType = await IdAsync("insert into galmeliohrms_leavetypes (leavetypename, tenantid) values ('Sick', 1) returning leavetypeid");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, designationid, tenantid) values (@e, 'Ravi', @d, 1)", ("e", employee), ("d", designation));
            await AppAsync("Galmelio_Extension_Hrm_LeaveTypes_App_LeaveTypes", "galmeliohrms_leavetypes");
            // Three saves run: the same designation twice, then that designation followed by "|",
            // which leaves an empty second entry.
            foreach (var designations in new[] { designation.ToString(), designation.ToString(), designation + "|" })
                await _host.PostAsync(Forms + "LeaveTypeActionProvider", new { requestObject = new { DocParameters = new[] { new { DocType = "galmeliohrms_leaveapplicable", Parameters = new Dictionary<string, object> { ["__Id"] = 0, ["leavetypeid"] = leaveType, ["designations"] = designations } } }, RequestObj = new { designations } } });
            // After all three saves the employee still has exactly one applicable-leave row for
            // the type.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliohrms_employeeapplicableleaves where employeeid = @e and leavetypeid = @t", ("e", employee), ("t", leaveType)));
        }

        [Fact]
        public async Task PolicyLeaveTypesReachAnEmployeeWhoHeldThemLastYear()
        {
            var (policy, leaveType, employee) = (NewId(), NewId(), NewId());
            await SqlAsync("insert into galmeliohrms_policyleavetypes (leavepolicyid, leavetypeid, days, tenantid) values (@p, @t, 12, 1)", ("p", policy), ("t", leaveType));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, tenantid) values (@e, 'Ravi', @s, 1)", ("e", employee), ("s", await StageAsync(3, "Approved")));
            // Only a last-year row exists, with 3 available. The current year has no row yet.
            await SqlAsync("insert into galmeliohrms_userleaves (userid, leavetypeid, leavepolicyid, applicableyear, availableleaves, tenantid) values (@e, @t, @p, @y, 3, 1)", ("e", employee), ("t", leaveType), ("p", policy), ("y", DateTime.Now.Year - 1));
            await _host.PostAsync(Forms + "LeaveApplicableUserActionProvider", new { requestObject = new { DocParameters = new object[0], RequestObj = new { allemployees = "true", leavepolicyid = policy } } });
            // A new current-year row is created with the policy's 12 days; last year's row does
            // not satisfy the query because of the year filter.
            Assert.Equal(12m, Convert.ToDecimal(await SqlAsync("select availableleaves from galmeliohrms_userleaves where leavepolicyid = @p and leavetypeid = @t and userid = @e and applicableyear = @y", ("p", policy), ("t", leaveType), ("e", employee), ("y", DateTime.Now.Year))));
        }
    }
}
