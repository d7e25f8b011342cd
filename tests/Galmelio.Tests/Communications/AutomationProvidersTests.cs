/*
 * Runs the email and task automation providers through the host's provider route and checks the
 * rows they leave, then saves one task straight through the task manager. Each test seeds its own
 * rule provider, rule, recipients and mail account, keyed by a NewId number. It then posts a
 * rule-action payload made of tokens, the rule action's fields, listeners and the active rule's
 * old and new values. The mails or tasks are read back by the executed-action id that the test
 * chose for that post. That id is the only key the assertions filter on, so each post needs its
 * own.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Communications
{
    /// <summary>016's automation providers through the host (/provider/{Class}/{method}).</summary>
    [Collection("host")]
    public class AutomationProvidersTests
    {
        /// <summary>
        /// The "host" collection's fixture, handed in by xUnit; posts go through it, while
        /// SqlAsync, IdAsync and NewId are its static helpers imported above.
        /// </summary>
        private readonly HostFixture _host;

        public AutomationProvidersTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task SendEmailMailsTheRuleTemplatedToTheListenersOneMailEach()
        {
            // This number keys the run's listener user, the order token, both recipient addresses
            // and the action id, so the counts below see only this run's mails.
            var n = NewId();
            // The email action needs no document type or app here, so the rule provider carries 0
            // for both.
            var provider = await IdAsync("insert into unibase_ruleproviders (doctypeid, installedappid, tenantid) values (0, 0, 1) returning ruleproviderid");
            var rule = await IdAsync("insert into unibase_rules (rulename, ruleproviderid, tenantid) values ('Order placed', @p, 1) returning ruleid", ("p", provider));
            // The outgoing server and the account that sends; the account's id is passed as text
            // in String3 of the payload.
            var server = await IdAsync("insert into galmeliocommunications_mailservers (servername, outservername, outportno, tenantid) values ('Local', '127.0.0.1', 1, 1) returning mailserverid");
            var account = await IdAsync("insert into galmeliocommunications_mailaccounts (username, isdefault, mailserverid, userid, tenantid) values ('rules@example.com', false, @s, 0, 1) returning mailaccountid", ("s", server));
            // The user whose id is the value of the type 1 listener; its address is the first
            // recipient.
            await SqlAsync("insert into unibasecmn_users (userid, username, emailaddress) values (@u, 'Asha', @m)", ("u", n), ("m", "asha" + n + "@example.com"));
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Ravi', 1) returning contactid");
            // The contact's address is reached through the type 3 listener, whose value
            // "customerid" names the token carrying this contact's id.
            await SqlAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid, statusid) values (@c, @m, 1, 1)", ("c", contact), ("m", "ravi" + n + "@example.com"));
            // The executed-action id stamped on every mail of this post, and the key of every
            // assertion that follows.
            var action = "act-" + n;

            // Tokens fill the {{...}} placeholders, and newvalue comes from
            // activeRuleInfo.NewValue. BString4 carries the subject template and BString2 the
            // body.
            await _host.PostAsync("/provider/EmailAutomationProvider/ExecuteAsync", new
            {
                Tokens = new { orderid = n, code = "SO-" + n, customerid = contact },
                ruleActionInfo = new { RuleId = rule, RuleActionId = 7, ExecuteActionId = action, String3 = account.ToString(), String7 = false, BString4 = "<p>Order {{code}}</p>", BString2 = "Now%20{{newvalue}}" },
                Listeners = new object[] { new { ListenerTypeId = 1, Value = n.ToString() }, new { ListenerTypeId = 3, Value = "customerid" } },
                activeRuleInfo = new { OldValue = "Draft", NewValue = "Placed" }
            }, ok: false);

            // Two listeners give two rows: one mail for each recipient, not one mail addressed to
            // both.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliocommuncations_mails where executedactionid = @a", ("a", action)));
            // The subject is the template's text with its tags turned to spaces: with code SO-42,
            // "<p>Order {{code}}</p>" reads " Order SO-42 ".
            Assert.Equal(" Order SO-" + n + " ", await SqlAsync("select mailsubject from galmeliocommuncations_mails where executedactionid = @a and toemailaddress = @m", ("a", action), ("m", "asha" + n + "@example.com")));
            // The body is percent-decoded and filled in: "Now%20{{newvalue}}" with NewValue
            // "Placed" gives "Now Placed".
            Assert.Equal("Now Placed", await SqlAsync("select mailbody from galmeliocommuncations_mails where executedactionid = @a and toemailaddress = @m", ("a", action), ("m", "ravi" + n + "@example.com")));

            // An action with no subject of its own and no template still mails its body.
            await _host.PostAsync("/provider/EmailAutomationProvider/ExecuteAsync", new
            {
                Tokens = new { orderid = n },
                ruleActionInfo = new { RuleId = rule, RuleActionId = 8, ExecuteActionId = action + "b", String3 = account.ToString(), String7 = false, BString2 = "Now" },
                Listeners = new object[] { new { ListenerTypeId = 1, Value = n.ToString() } },
                activeRuleInfo = new { OldValue = "Draft", NewValue = "Placed" }
            }, ok: false);
            // The second post has its own action id, so this query finds only its mail.
            Assert.Equal("Now", await SqlAsync("select mailbody from galmeliocommuncations_mails where executedactionid = @a", ("a", action + "b")));
        }

        [Fact]
        public async Task SendTaskSavesOneTaskOfTheRuleForEachListenerUser()
        {
            var n = NewId();
            // The document type names the orders table and its key column orderid; the task's
            // refid is expected to be the token of that name.
            var doctype = await IdAsync("insert into unibase_doctypes (doctypename, tablename, primarykeycolumn, tenantid) values ('Orders', 'galmeliotransact_orders', 'orderid', 1) returning doctypeid");
            // Installed app 12 on the rule provider is what the saved tasks carry as
            // installedappid.
            var provider = await IdAsync("insert into unibase_ruleproviders (doctypeid, installedappid, tenantid) values (@d, 12, 1) returning ruleproviderid", ("d", doctype));
            var rule = await IdAsync("insert into unibase_rules (rulename, ruleproviderid, tenantid) values ('Order to approve', @p, 1) returning ruleid", ("p", provider));
            // Two listener users, with ids n and n + 1, so each task can be found by its assignee.
            await SqlAsync("insert into unibasecmn_users (userid, username, emailaddress) values (@u, 'Asha', 'asha@example.com'), (@v, 'Ravi', 'ravi@example.com')", ("u", n), ("v", n + 1));
            var action = "task-" + n;

            // BString1 is the task subject template and BString2 its description, both filled from
            // the tokens.
            await _host.PostAsync("/provider/TaskAutomationProvider/Execute", new
            {
                Tokens = new { orderid = n, code = "SO-" + n },
                ruleActionInfo = new { RuleId = rule, RuleActionId = 9, ExecuteActionId = action, BString1 = "Approve {{code}}", BString2 = "Now {{newvalue}}", String4 = "5" },
                Listeners = new object[] { new { ListenerTypeId = 1, Value = n.ToString() }, new { ListenerTypeId = 1, Value = (n + 1).ToString() } },
                activeRuleInfo = new { OldValue = "Draft", NewValue = "Placed" }
            });

            // One request object is saved for each user: two tasks, not one task updated twice.
            Assert.Equal(2L, await IdAsync("select count(*) from unibasecommunications_tasks where executedactionid = @a", ("a", action)));
            // The subject template "Approve {{code}}" filled with code SO-n.
            Assert.Equal("Approve SO-" + n, await SqlAsync("select subject from unibasecommunications_tasks where executedactionid = @a and assignedto = @u", ("a", action), ("u", n + 1)));
            // refid is the orderid token, which is the value of the document type's
            // primarykeycolumn.
            Assert.Equal(n.ToString(), await SqlAsync("select refid from unibasecommunications_tasks where executedactionid = @a and assignedto = @u", ("a", action), ("u", n)));
            // The app id reaches the task from the rule provider, not from the payload.
            Assert.Equal(12L, await IdAsync("select installedappid from unibasecommunications_tasks where executedactionid = @a and assignedto = @u", ("a", action), ("u", n)));
        }

        /// <summary>The task Send Task saves is answered back as read: its remarks, points, followers, actual duration and assignee too.</summary>
        [Fact]
        public async Task ASavedTaskIsAnsweredWithItsRemarksPointsFollowersAndAssignee()
        {
            // User 7 of tenant 1 is the identity of the save below; on conflict do nothing lets
            // the insert run when the row already exists.
            await SqlAsync("insert into unibasecmn_users (userid, username, tenantid) values (7, 'Asha', 1) on conflict do nothing");
            // Resolved from the dependency container, so this save does not go through the host's
            // routes.
            var manager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Communications.Managers.ITaskManager>();
            var saved = manager.SaveTask(new Unibase.Platform.Data.ActionRequest { Identity = new Unibase.Platform.Data.AppIdentity { UserId = 7, TenantId = 1 } },
                new Galmelio.Communications.Requests.Task { Subject = "Call Asha", Remarks = "Call back", Points = 3, Followers = "7|8", ActualDuration = 90, AssignedTo = 7 });
            // The :0 format prints Points and ActualDuration as whole numbers whatever their
            // numeric type. The pipes inside Followers "7|8" sit in the expected string as they
            // are.
            Assert.Equal("Call back|3|7|8|90|7", $"{saved.Result.Remarks}|{saved.Result.Points:0}|{saved.Result.Followers}|{saved.Result.ActualDuration:0}|{saved.Result.AssignedTo}");
        }
    }
}
