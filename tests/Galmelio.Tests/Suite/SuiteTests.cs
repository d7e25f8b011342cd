/*
 * Exercises action and select endpoints of the project, communications and CRM modules against the
 * shared host, and calls one step callback directly as a static method. Each test seeds rows with
 * raw SQL and calls one endpoint by its route, mostly with ids in the query string. It then checks
 * the rows the call changed rather than relying on the response alone. Where the status is
 * asserted, the whole JSON reply is passed as the assertion message so that a failure shows what
 * the host answered.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Support.Managers;
using Unibase.Dependency;
using Unibase.Platform.Automation.Requests;
using Unibase.Platform.Data;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>Support (004), CALBETRA (005), PM (006) and Communications (016) through the host.</summary>
    [Collection("host")]
    public class SuiteTests
    {
        /// <summary>
        /// Shared fixture of the "host" collection; these classes do not run in parallel with the
        /// others that use it.
        /// </summary>
        private readonly HostFixture _host;

        public SuiteTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task PmDeleteChecklistRemovesTheRow()
        {
            var id = await IdAsync("insert into galmeliocommunications_checklist (taskid, checklistname, tenantid) values (1, 'Check', 1) returning checklistid");
            var res = await _host.PostAsync("/action/unibase/pm/tasks/deletechecklist?checklistid=" + id);
            // Passing res.ToString() as the message prints the host's full reply when the delete
            // did not answer Success.
            Assert.True(Enum.Parse<ResponseStatus>((string)res["Status"]) == ResponseStatus.Success, res.ToString());
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocommunications_checklist where checklistid = @id", ("id", id)));
        }

        [Fact]
        public async Task PmGetDependentsGivesOnlyTheTasksDependents()
        {
            // Seeds two dependents for the task and one for the next id; the select must return
            // only the task's two, which shows it filters by taskid instead of returning the whole
            // table.
            var task = NewId();
            await SqlAsync("insert into galmeliocommunications_taskdependents (taskid, dependenttaskid, tenantid) values (@t, 1, 1), (@t, 2, 1), (@o, 3, 1)", ("t", task), ("o", task + 1));
            var res = await _host.GetAsync("/select/galmelio/pm/tasks/getdependents?taskid=" + task);
            // Result.Data is itself a JSON string, so it is parsed a second time to get the rows.
            var rows = Newtonsoft.Json.Linq.JArray.Parse((string)res["Result"]["Data"]);
            Assert.Equal(2, rows.Count);
            Assert.All(rows, r => Assert.Equal(task, (long)r["taskid"]));
        }

        [Fact]
        public async Task PmChangeProjectTeamStatusStoresTheStatus()
        {
            var team = await IdAsync("insert into galmeliopm_projectteams (teamname, statusid, tenantid) values ('Team', 1, 1) returning projectteamid");
            // Status 2 must be answered with the de-activation message and written to the team's
            // statusid; Convert.ToInt32 reads the value whatever integer type the query returns.
            var res = await _host.PostAsync("/action/unibase/pm/tasks/changeprojectteamstatus?projectteamid=" + team + "&statusid=2");
            Assert.Equal("ProjectTeam De-Activated successfully", (string)res["Message"]);
            Assert.Equal(2, Convert.ToInt32(await SqlAsync("select statusid from galmeliopm_projectteams where projectteamid = @t", ("t", team))));
        }

        [Fact]
        public async Task CommunicationsLikedPhotoSavesOneRowPerUserAndPhoto()
        {
            var photo = NewId();
            // No user is passed here, yet the checks below look for likedby 7, so the test expects
            // the host's default caller to be user 7.
            var first = await _host.PostAsync("/action/galmelio/communications/events/likedphoto", new { PhotoId = photo, Liked = true });
            Assert.True(Enum.Parse<ResponseStatus>((string)first["Status"]) == ResponseStatus.Success, first.ToString());
            // A second like of the same photo by the same user updates that row.
            var second = await _host.PostAsync("/action/galmelio/communications/events/likedphoto", new { PhotoId = photo, Liked = false });
            Assert.True(Enum.Parse<ResponseStatus>((string)second["Status"]) == ResponseStatus.Success, second.ToString());
            // One row for the user and photo after a like and then an unlike, with liked now
            // false, shows that the second call overwrote the first row instead of inserting a new
            // one.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliocommunications_likedphotos where photoid = @p and likedby = 7", ("p", photo)));
            Assert.False((bool)await SqlAsync("select liked from galmeliocommunications_likedphotos where photoid = @p", ("p", photo)));
        }

        [Fact]
        public async Task CommunicationsStartupCountsTheSmsOfAnExecutedStep()
        {
            // Two SMS rows carry the step's id as executedactionid; Executed is called directly
            // with an identity in tenant 1 and must store their count, 2, in ReminderCount.
            var step = Guid.NewGuid().ToString();
            for (int i = 0; i < 2; i++)
                await SqlAsync("insert into galmeliocommuncations_sms (smsid, executedactionid, tenantid) values (@id, @s, 1)", ("id", Guid.NewGuid().ToString()), ("s", step));
            var action = new ExecuteAction { ActionTypeName = "Send Sms", ExecuteActionId = step };
            ExecuteAction.Executed(new ActionRequest { Identity = new AppIdentity { UserId = 7, TenantId = 1 } }, action);
            Assert.Equal(2, action.ReminderCount);
            // Another step type leaves the count alone.
            var other = new ExecuteAction { ActionTypeName = "send sms", ExecuteActionId = step };
            ExecuteAction.Executed(new ActionRequest { Identity = new AppIdentity { UserId = 7, TenantId = 1 } }, other);
            // The type name differs from the first only in letter case, so the match on the step
            // type is case-sensitive.
            Assert.Equal(0, other.ReminderCount);
        }

        [Fact]
        public async Task CommunicationsDeleteTemplateRemovesTheRow()
        {
            var id = await IdAsync("insert into galmeliocommunications_templates (templatename, tenantid) values ('Welcome', 1) returning templateid");
            // Only the row count is checked; the delete's response is not read.
            await _host.PostAsync("/action/galmelio/communications/templates/deletetemplate?templateid=" + id);
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocommunications_templates where templateid = @id", ("id", id)));
        }

        [Fact]
        public async Task CalbetraPreActionRenamesTheOrganization()
        {
            var org = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Old', 1) returning contactid");
            // Only orgname is sent, and it must land in contactname; the apostrophe in the value
            // checks that the name is stored exactly as given.
            await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_SprlcPreAction", new { requestObject = new { orgname = "O'Neil Traders", organizationid = org.ToString() } });
            Assert.Equal("O'Neil Traders", (string)await SqlAsync("select contactname from galmeliocrm_contacts where contactid = @c", ("c", org)));
            // A changed customer name goes to the contact name, the organization name to the legal name.
            await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_SprlcPreAction", new { requestObject = new { chanedcustomername = "New Name", orgname = "Legal", organizationid = org.ToString() } });
            // Both columns are joined with a pipe in one query, so a single assertion checks
            // contactname and legalname together.
            Assert.Equal("New Name|Legal", (string)await SqlAsync("select contactname || '|' || legalname from galmeliocrm_contacts where contactid = @c", ("c", org)));
        }

    }
}
