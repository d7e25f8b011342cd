/*
 * Drives the meeting pre-step, the help pre-step and the support user login post through the
 * shared host, and checks both the JSON each returns and the rows each leaves behind. Each test
 * seeds the rows it needs with raw SQL through the fixture's static helpers, posts a form request
 * whose requestObject has the shape a form would send, and reads the outcome from the response's
 * Status, Message and Result fields or with a follow-up query. Failure cases pass ok: false to
 * PostAsync and assert on the returned message.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Communications.Resources;
using Unibase.Platform.Data;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>Communications (016) and Support (004) providers through the host.</summary>
    [Collection("host")]
    public class ProvidersTests
    {
        /// <summary>
        /// xUnit gives every class in the "host" collection the same HostFixture and does not run
        /// those classes in parallel, so rows seeded here are visible to the host these tests post
        /// to.
        /// </summary>
        private readonly HostFixture _host;

        public ProvidersTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Builds the meeting request with 5 as both defaultPKValue and meetingid, with empty
        /// latitude, longitude and planned expense and the caller's city; ok is passed straight to
        /// PostAsync, and the rejection test passes false.
        /// </summary>
        private Task<Newtonsoft.Json.Linq.JToken> MeetingPre(string city, string start, string end, bool ok = true) =>
            _host.PostAsync("/form/" + Actions.MeetingsPre, new
            {
                defaultPKValue = 5,
                requestObject = new
                {
                    meetingid = 5, startdate = start, enddate = end, plannedexpense = "", actualexpense = "12",
                    cityname = city, meetinglatid = "", meetinglngid = ""
                }
            }, ok: ok);

        [Fact]
        public async Task MeetingPreFillsTheCoordinatesTheCityCarries()
        {
            // The city here is a latitude and a longitude joined by a comma; the assertions expect
            // the pre-step to split it into meetinglatid and meetinglngid, to turn the empty
            // planned expense into 0, and to answer the defaultPKValue of 5 as PkValue.
            var res = await MeetingPre("12.9716,77.5946", "2026-01-05 10:00", "2026-01-05 11:00");
            var obj = res["Result"]["Obj"];
            Assert.Equal("12.9716", (string)obj["meetinglatid"]);
            Assert.Equal("77.5946", (string)obj["meetinglngid"]);
            Assert.Equal(0, (int)obj["plannedexpense"]);
            Assert.Equal(5L, (long)res["Result"]["PkValue"]);
        }

        [Fact]
        public async Task MeetingPreRejectsAnEndBeforeTheStart()
        {
            // The end is one day before the start, so the pre-step must answer with an Error
            // status and the fixed message below instead of a filled object.
            var res = await MeetingPre("Pune", "2026-01-05 10:00", "2026-01-04 10:00", ok: false);
            Assert.Equal(ResponseStatus.Error, Enum.Parse<ResponseStatus>((string)res["Status"]));
            Assert.Equal("End Date  cannot be less than Start  Date", (string)res["Message"]);
        }

        [Fact]
        public async Task HelpPreEnablesSupportOnTheConnectedTenant()
        {
            // Seeds a connected-tenant row under parent tenant 1 for a fresh child id; the Help
            // post names that child as commontenantid, and the two queries read the same row back
            // to see supportenabled set to true and supportname stored.
            var child = NewId();
            var id = await IdAsync("insert into unibase_connectedtenants (parenttenantid, tenantid, statusid) values (1, @t, 1) returning connectedtenantid", ("t", child));
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.Help, new { requestObject = new { commontenantid = child, supportname = "Desk" } });
            Assert.Equal(ResponseStatus.Success, Enum.Parse<ResponseStatus>((string)res["Status"]));
            Assert.Equal(true, await SqlAsync("select supportenabled from unibase_connectedtenants where connectedtenantid = @id", ("id", id)));
            Assert.Equal("Desk", await SqlAsync("select supportname from unibase_connectedtenants where connectedtenantid = @id", ("id", id)));
        }

        [Fact]
        public async Task HelpPreFailsWithoutAConnectedTenant()
        {
            // No connected-tenant row is seeded for this commontenantid, so the pre-step has
            // nothing to update and must answer with its configuration message.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.Help, new { requestObject = new { commontenantid = 987654321012, supportname = "Desk" } }, ok: false);
            Assert.Equal("Please Configure Connected Tenants to this Tenant", (string)res["Message"]);
        }

        /// <summary>
        /// Seeds a user in tenant 1 with login disabled and the anonymous flag taken from the
        /// argument, and returns its unibaseid, "u-" followed by the new id, which the login tests
        /// use to find the user.
        /// </summary>
        private async Task<string> NewUser(bool anonymous)
        {
            var id = NewId();
            var unibaseId = "u-" + id;
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, loginenabled, isanonymoususer, tenantid) values (@id, 'Guest', @u, false, @a, 1)",
                ("id", id), ("u", unibaseId), ("a", anonymous));
            return unibaseId;
        }

        [Fact]
        public async Task SupportUserLoginPostGivesTheUserTheTenantAndEnablesLogin()
        {
            var unibaseId = await NewUser(false);
            // The tenant and user are nested under requestObject.RequestObj; success must leave
            // exactly one autologin row linking the user to tenant 1 and flip loginenabled from
            // the seeded false to true.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.SupportUserLoginPost, new { requestObject = new { RequestObj = new { reftenantid = 1, unibaseid = unibaseId } } });
            Assert.Equal(ResponseStatus.Success, Enum.Parse<ResponseStatus>((string)res["Status"]));
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_usertenants where unibaseid = @u and tenantid = 1 and autologin", ("u", unibaseId)));
            Assert.Equal(true, await SqlAsync("select loginenabled from unibasecmn_users where unibaseid = @u", ("u", unibaseId)));
        }

        [Fact]
        public async Task SupportUserLoginPostRefusesAnAnonymousUser()
        {
            var unibaseId = await NewUser(true);
            // An anonymous user must be refused with the message below, and the count of 0 shows
            // that no tenant link of any kind was written for it.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.SupportUserLoginPost, new { requestObject = new { RequestObj = new { reftenantid = 1, unibaseid = unibaseId } } }, ok: false);
            Assert.Equal("Anonymous User Login!", (string)res["Message"]);
            Assert.Equal(0L, await IdAsync("select count(*) from unibasecmn_usertenants where unibaseid = @u", ("u", unibaseId)));
        }
    }
}
