/*
 * Covers the support module's form pre- and post-steps and its stage-change field providers
 * through the shared host. Tickets, levels, level members, settings, tags, contacts and users are
 * seeded with raw SQL, mostly keyed by fresh NewId values so that each test finds only its own
 * rows. Two private builders chain those inserts into a ticket reached from a level member, or
 * into an employee on a stage. Field providers are driven by posting a versionguid with old and
 * new stage ids, form steps by posting requestObject, RequestObj and docParametersList shapes, and
 * whole-form saves go through forms registered with AddFormAsync and AddFormActionAsync. Results
 * are read back as ordered comma- or pipe-joined strings, or from the help-desk records kept in
 * OutsideServices.Store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>Support (004): tickets, levels, followers and contacts through the host.</summary>
    [Collection("host")]
    public class SupportTests
    {
        /// <summary>
        /// Shared fixture of the "host" collection; these classes do not run in parallel with the
        /// others that use it.
        /// </summary>
        private readonly HostFixture _host;

        public SupportTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Inserts a ticket with a fresh id in tenant 1 and status 1, under the given ticket group
        /// and stage (0 when none is given), and returns its id; the field-provider tests post the
        /// versionguid to reach this ticket, and the group lets the builders reach the ticket
        /// through that group's levels.
        /// </summary>
        private static Task<long> TicketAsync(long ticketGroupId, string guid, long stageId = 0) =>
            IdAsync("insert into galmeliosupport_tickets (ticketid, ticketno, ticketgroupid, stageid, versionguid, tenantid, statusid) values (@t, 'T1', @g, @s, @v, 1, 1) returning ticketid",
                ("t", NewId()), ("g", ticketGroupId), ("s", stageId), ("v", guid));

        [Fact]
        public async Task TicketStageChangeStampsTheClosingAndClearsItOnReopening()
        {
            var guid = Guid.NewGuid().ToString();
            var ticket = await TicketAsync(0, guid);
            var closed = await StageAsync(6);
            var active = await StageAsync(3);
            // The field route names the provider class and the changed event; each body carries
            // the ticket's versionguid and the old and new stage ids.
            var path = "/field/Galmelio.Support.Providers.ActionProviders.TicketStageChangeActionProvider?event=changed";

            // Moving from the active stage to the closed one as user 7 must stamp closedby with
            // that user and closeddate near now; Duration makes the gap absolute, so a database
            // clock a little ahead of or behind the test still passes the five-minute window.
            var res = await _host.PostAsync(path, new { versionguid = guid, oldId = active, newId = closed }, user: 7);
            Assert.Equal("Success", (string)res["Message"]);
            Assert.Equal(7L, await IdAsync("select closedby from galmeliosupport_tickets where ticketid = @t", ("t", ticket)));
            var closedDate = (DateTime)await SqlAsync("select closeddate from galmeliosupport_tickets where ticketid = @t", ("t", ticket));
            Assert.True((DateTime.UtcNow - closedDate).Duration() < TimeSpan.FromMinutes(5));

            // Moving back from closed to active must clear the stamp: closedby returns to 0 and
            // closeddate to DateTime.MinValue rather than to null.
            await _host.PostAsync(path, new { versionguid = guid, oldId = closed, newId = active }, user: 7);
            Assert.Equal(0L, await IdAsync("select closedby from galmeliosupport_tickets where ticketid = @t", ("t", ticket)));
            Assert.Equal(DateTime.MinValue, (DateTime)await SqlAsync("select closeddate from galmeliosupport_tickets where ticketid = @t", ("t", ticket)));
        }

        [Fact]
        public async Task LevelMemberMakesEveryHolderOfTheRoleAFollowerOfTheGroup()
        {
            // Two fresh users hold a fresh role, and the group id is fresh too, so any follower
            // row for the group was written by this request.
            var role = NewId();
            var group = NewId();
            foreach (var user in new[] { NewId(), NewId() })
                await SqlAsync("insert into unibasecmn_userroles (userid, roleid, tenantid) values (@u, @r, 1)", ("u", user), ("r", role));
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.LevelMember, new { defaultPKValue = 0, requestObject = new { roleid = role.ToString(), ticketgroupid = group.ToString() } });
            Assert.Equal("Success", (string)res["Message"]);
            // The join to userroles limits the count to holders of this role, so 2 means each
            // holder got exactly one active follower row for the group.
            Assert.Equal(2L, await IdAsync("select count(*) from unibasecmn_followers f join unibasecmn_userroles r on r.userid = f.userid and r.roleid = @r where f.followid = @g and f.statusid = 1",
                ("r", role), ("g", group)));
        }

        [Fact]
        public async Task LevelMemberPostKeepsTheGivenMembersAndMakesThemFollowTheGroupsTickets()
        {
            // Both apps are installed before the post; each posted member names the phone book
            // app's id as UserInstalledAppId.
            await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers");
            var phonebook = await AppAsync("Galmelio_Platform_CRM_PhoneBook_App_PhoneBook");
            var issueGroup = await IdAsync("insert into galmeliosupport_issuegroups (issuegroupname, tenantid) values ('Billing', 1) returning issuegroupid");
            var levelGroup = await IdAsync("insert into galmeliosupport_levelgroups (levelgroupname, issuegroupid, tenantid) values ('First line', @i, 1) returning levelgroupid", ("i", issueGroup));
            var level = await IdAsync("insert into galmeliosupport_levels (levelname, levelgroupid, levelmembertypeid, tenantid) values ('L1', @g, 1, 1) returning levelid", ("g", levelGroup));
            // The ticket group stores its issue group as a pipe-wrapped id, for example |12| for
            // issue group 12, which is how the post reaches the group's tickets from the level's
            // issue group.
            var ticketGroup = await IdAsync("insert into galmeliosupport_ticketgroups (ticketgroupname, issuegroupid, tenantid) values ('Desk', @i, 1) returning ticketgroupid", ("i", "|" + issueGroup + "|"));
            var guid = Guid.NewGuid().ToString();
            await TicketAsync(ticketGroup, guid);
            // Seeds a member already on the level whose user is not in the posted list; the post
            // must delete it.
            var gone = await IdAsync("insert into galmeliosupport_levelmembers (levelid, levelgroupid, userid, levelmembertypeid, tenantid) values (@l, @g, @u, 1, 1) returning levelmemberid",
                ("l", level), ("g", levelGroup), ("u", NewId()));
            var (first, second) = (NewId(), NewId());
            // LevelMemberId 0 marks both posted members as new rows; the list is sent as a JSON
            // string, not as an array.
            var members = JsonConvert.SerializeObject(new[] { new { LevelMemberId = 0, UserId = first, UserInstalledAppId = phonebook }, new { LevelMemberId = 0, UserId = second, UserInstalledAppId = phonebook } });

            // levelid reaches the step only through the galmeliosupport_levels entry of
            // docParametersList, while RequestObj carries the level group and the member list.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.LevelMemberPost, new
            {
                defaultPKValue = 0,
                requestObject = new { RequestObj = new { levelgroupid = levelGroup.ToString(), levelmembers = members } },
                docParametersList = new[] { new { DocType = "galmeliosupport_levels", Parameters = new { levelid = level, levelmembertypeid = 1, installedappid = 1 } } }
            });

            Assert.Equal("Success", (string)res["Message"]);
            // string_agg ordered by userid yields the two ids in ascending order, which is why the
            // expected text is built with Math.Min and then Math.Max; for users 40 and 31 it reads
            // 31,40.
            Assert.Equal($"{Math.Min(first, second)},{Math.Max(first, second)}",
                await SqlAsync("select string_agg(userid::text, ',' order by userid) from galmeliosupport_levelmembers where levelid = @l", ("l", level)));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliosupport_levelmembers where levelmemberid = @m", ("m", gone)));
            // The same two users, and only they, must follow the ticket with its versionguid as
            // refguid; the removed member must not.
            Assert.Equal($"{Math.Min(first, second)},{Math.Max(first, second)}",
                await SqlAsync("select string_agg(contactid::text, ',' order by contactid) from unibase_followers where refguid = @g", ("g", guid)));
        }

        [Fact]
        public async Task UpdateEmailPhonePostCarriesTheContactsNewEmailToTheLoginUser()
        {
            // The tenant is looked up by its fixed name and inserted with a fresh id only when the
            // select returns null, so repeated runs reuse one tenant.
            var tenant = await SqlAsync("select tenantid from unibase_tenants where tenantname = 'Galmelio App' order by tenantid limit 1")
                ?? await SqlAsync("insert into unibase_tenants (tenantid, tenantname) values (@t, 'Galmelio App') returning tenantid", ("t", NewId()));
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Asha', @t) returning contactid", ("t", tenant));
            var email = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@c, 'old@x.in', @t) returning contactemailid", ("c", contact), ("t", tenant));
            await SqlAsync("update galmeliocrm_contacts set defaultemailid = @e where contactid = @c", ("e", email), ("c", contact));
            // The login user takes the contact's id as its userid and starts out with the
            // contact's old address.
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, emailaddress, tenantid) values (@c, 'Asha', @u, 'old@x.in', @t)", ("c", contact), ("u", "u-" + contact), ("t", tenant));

            // Only the contactemails entry of docParametersList carries data, namely the email
            // row's id, its contact and the new address; RequestObj is empty.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.UpdateEmailPhonePost, new
            {
                defaultPKValue = 0,
                requestObject = new { RequestObj = new { } },
                docParametersList = new[] { new { DocType = "galmeliocrm_contactemails", Parameters = new { contactemailid = email, contactid = contact, emailaddress = "new@x.in" } } }
            });

            Assert.Equal("Success", (string)res["Message"]);
            // The new address must reach the contact's email row.
            Assert.Equal("new@x.in", await SqlAsync("select emailaddress from galmeliocrm_contactemails where contactemailid = @e", ("e", email)));
            // It must also reach the login user whose userid equals the contact id.
            Assert.Equal("new@x.in", await SqlAsync("select emailaddress from unibasecmn_users where userid = @c", ("c", contact)));
        }
        [Fact]
        public async Task SupportSettingTagPreRefusesATagAnotherSettingUses()
        {
            var tag = NewId();
            // The setting holds the tag as |id| in tagids and its display name in tagids_text; the
            // refusal message is built from tagids_text and settingname.
            var setting = await IdAsync("insert into galmeliosupport_settings (settingname, tagids, tagids_text, tenantid) values ('Retail', @t, 'Gold', 1) returning settingid", ("t", "|" + tag + "|"));
            // A settingid one past the real one stands for a different setting, which must be
            // refused, while the same tag under the owning setting's own id passes.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.SupportSettingTagPre, new { defaultPKValue = 0, requestObject = new { tagids = tag.ToString(), settingid = (setting + 1).ToString() } }, ok: false);
            Assert.Equal("Gold Tag has been assigned to Retail", (string)res["Message"]);
            res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.SupportSettingTagPre, new { defaultPKValue = 0, requestObject = new { tagids = tag.ToString(), settingid = setting.ToString() } });
            Assert.Equal("Success", (string)res["Message"]);
        }

        [Fact]
        public async Task TicketGroupTagItemPreRefusesATagOfAnotherGroupAndAMissingSetting()
        {
            var setting = await IdAsync("insert into galmeliosupport_settings (settingname, tenantid) values ('Retail', 1) returning settingid");
            // The fresh suffix makes the group name unique, so the expected message can only come
            // from this test's group.
            var name = "Desk " + NewId();
            var other = await IdAsync("insert into galmeliosupport_ticketgroups (ticketgroupname, supportsettingid, tenantid) values (@n, @s, 1) returning ticketgroupid", ("n", name), ("s", setting));
            var tag = await IdAsync("insert into unibasecmn_tags (tagname, tenantid) values ('Gold', 1) returning tagid");
            // The tag item links the tag to the other group through refid.
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, tenantid) values (@t, @r, 1)", ("t", tag), ("r", other));
            // TagControl is a JSON string of tag groups whose TagItems is itself a serialized JSON
            // string, so the inner array is encoded twice.
            var control = JsonConvert.SerializeObject(new[] { new { TagGroupId = 1, TagItems = JsonConvert.SerializeObject(new[] { new { TagId = tag } }) } });
            // ticketgroupid "0" posts a group that is not saved yet; only the support setting
            // changes between the two calls.
            object Form(string settingId) => new { defaultPKValue = 0, requestObject = new { TagControl = control, ticketgroupid = "0", supportsettingid = settingId, issuegroupid = "" } };

            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.TicketGroupTagItemPre, Form(setting.ToString()), ok: false);
            Assert.Equal("Gold Tag has been assigned to " + name, (string)res["Message"]);
            // An empty supportsettingid must fail with its own message; ToUpperInvariant accepts
            // the status in any letter case.
            res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.TicketGroupTagItemPre, Form(""), ok: false);
            Assert.Equal("ERROR", ((string)res["Status"]).ToUpperInvariant());
            Assert.Equal("Support Setting is Required", (string)res["Message"]);
        }

        /// <summary>A ticket of a group whose issue group has a level of the given member; answers the ticket's version guid.</summary>
        private static async Task<string> TicketWithMemberAsync(long user, long role, long settingId = 0)
        {
            // The chain runs from issue group to level group to level to ticket group; the ticket
            // group stores the issue group pipe-wrapped, together with the setting id, which is 0
            // when none is given.
            var issueGroup = await IdAsync("insert into galmeliosupport_issuegroups (issuegroupname, tenantid) values ('Billing', 1) returning issuegroupid");
            var levelGroup = await IdAsync("insert into galmeliosupport_levelgroups (levelgroupname, issuegroupid, tenantid) values ('First line', @i, 1) returning levelgroupid", ("i", issueGroup));
            var level = await IdAsync("insert into galmeliosupport_levels (levelname, levelgroupid, levelmembertypeid, tenantid) values ('L1', @g, 1, 1) returning levelid", ("g", levelGroup));
            var ticketGroup = await IdAsync("insert into galmeliosupport_ticketgroups (ticketgroupname, issuegroupid, supportsettingid, tenantid) values ('Desk', @i, @s, 1) returning ticketgroupid",
                ("i", "|" + issueGroup + "|"), ("s", settingId));
            // The member row holds both the user and the role, and repeats the level group that
            // the level already has.
            await SqlAsync("insert into galmeliosupport_levelmembers (levelid, levelgroupid, userid, roleid, levelmembertypeid, tenantid) values (@l, @g, @u, @r, 1, 1)",
                ("l", level), ("g", levelGroup), ("u", user), ("r", role));
            var guid = Guid.NewGuid().ToString();
            // The ticket goes into the new group, and the returned guid is what the callers look
            // followers up by.
            await TicketAsync(ticketGroup, guid);
            return guid;
        }

        [Fact]
        public async Task TagLevelMemberPostMakesTheContactFollowTheTicketsOfItsTagGroups()
        {
            // The tickets app must be installed; the contact holds a role, and the ticket built
            // below has that contact and role as its level member, under a setting of the fresh
            // tag group.
            await AppAsync("Galmelio_Extension_Support_Tickets_App_Tickets");
            var (contact, role, tagGroup) = (NewId(), NewId(), NewId());
            await SqlAsync("insert into unibasecmn_userroles (userid, roleid, tenantid) values (@u, @r, 1)", ("u", contact), ("r", role));
            var setting = await IdAsync("insert into galmeliosupport_settings (settingname, taggroupid, tenantid) values ('Retail', @g, 1) returning settingid", ("g", tagGroup));
            var guid = await TicketWithMemberAsync(contact, role, setting);

            // TagControl names only the tag group; afterwards the contact, and no one else, must
            // follow the ticket by refguid.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.TagLevelMemberPost, new
            {
                defaultPKValue = 0,
                requestObject = new { RequestObj = new { contactid = contact.ToString(), TagControl = JsonConvert.SerializeObject(new[] { new { TagGroupId = tagGroup } }) } }
            });

            Assert.Equal("Success", (string)res["Message"]);
            Assert.Equal(contact.ToString(), await SqlAsync("select string_agg(contactid::text, ',') from unibase_followers where refguid = @g", ("g", guid)));
        }
        /// <summary>A ticket's followers, given by AutoAllocateFollowerPost or TicketFollowerPost after the tickets form's save: the group's
        /// member who holds a tag of the setting's tag group and the signed-in user's branch, and the ticket's contact; once each, new and saved again,
        /// whatever another app's record of the same key has, and once more when the level of the ticket's group is saved (the levels form, LevelMemberPost).</summary>
        [Theory]
        [InlineData("AutoAllocateFollowerPostActionProvider")]
        [InlineData("TicketFollowerPostActionProvider")]
        public async Task ATicketIsFollowedOnceByItsQualifiedMembersAndItsContactNewSavedAgainAndWhenItsLevelIsSaved(string action)
        {
            // The signed-in contact's default branch gets a branch row and an address row with the
            // same id; the member and the outsider both belong to that branch, but at first only
            // the member holds a tag of the setting's tag group.
            var (branch, tagGroup, contact) = (NewId(), NewId(), NewId());
            var signedIn = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, tenantid) values ('Desk lead', @b, 1) returning contactid", ("b", branch));
            var member = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Ravi', 1) returning contactid");
            var outsider = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Mina', 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_branches (branchid) values (@b)", ("b", branch));
            await SqlAsync("insert into galmeliocrm_contactaddress (contactaddressid, contactid, aliasname) values (@b, @s, 'Main')", ("b", branch), ("s", signedIn));
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (@m, @b, 1), (@o, @b, 1)", ("m", member), ("o", outsider), ("b", branch));
            await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, tagid, refid, tenantid) values (@g, 1, @m, 1)", ("g", tagGroup), ("m", member));
            var setting = await IdAsync("insert into galmeliosupport_settings (settingname, taggroupid, tenantid) values ('Retail', @g, 1) returning settingid", ("g", tagGroup));
            var guid = await TicketWithMemberAsync(member, 0, setting);
            var group = await IdAsync("select ticketgroupid from galmeliosupport_tickets where versionguid = @g", ("g", guid));
            // Copies the member's level and level group into a second row for the outsider, so
            // both are members of the ticket group's level.
            await SqlAsync("insert into galmeliosupport_levelmembers (levelid, levelgroupid, userid, levelmembertypeid, tenantid) select levelid, levelgroupid, @o, 1, 1 from galmeliosupport_levelmembers where userid = @m",
                ("o", outsider), ("m", member));
            // Registers a tickets form over galmeliosupport_tickets with the provider under test
            // as its action, so that each save runs it.
            var form = "Galmelio_Support_Tickets_" + action;
            await AddFormAsync(form, "galmeliosupport_tickets", "ticketid");
            await AddFormActionAsync(form, action, "Galmelio.Support.Providers.ActionProviders." + action);
            // Builds the ticket to save: id 0 creates it and a real id saves it again;
            // navigationtag names the ticket group as a JSON string, and contact_type is sent as
            // text.
            object Ticket(long id) => new { ticketid = id, ticketgroupid = group, contactid = contact, contact_type = "0", navigationtag = JsonConvert.SerializeObject(new[] { new { TicketGroupId = group } }) };

            // The first save answers the new ticketid in Result; the second save repeats the same
            // ticket unchanged.
            var ticket = (long)(await _host.PostAsync($"/forms/{form}/save", Ticket(0), user: signedIn))["Result"];
            await _host.PostAsync($"/forms/{form}/save", Ticket(ticket), user: signedIn);
            // Reads the followers by ticketid with no app or app 0, limited to the three contacts
            // of interest and sorted; a repeated row would show as a repeated id, so a match also
            // proves each follower appears once.
            Task<object> Followers() => SqlAsync("select string_agg(contactid::text, ',' order by contactid) from unibase_followers where followid = @t and coalesce(installedappid, 0) = 0 and contactid in (@m, @o, @c)",
                ("t", ticket), ("m", member), ("o", outsider), ("c", contact));
            // The member qualifies and the contact is the ticket's own, while the outsider,
            // lacking the tag, is left out even though it sits on the level.
            Assert.Equal(string.Join(",", new[] { member, contact }.OrderBy(i => i)), await Followers());

            // The outsider, qualified now, already follows another app's record of the ticket's key: it follows the ticket too.
            await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, tagid, refid, tenantid) values (@g, 1, @o, 1)", ("g", tagGroup), ("o", outsider));
            // This row has a fresh installedappid, so Followers ignores it; the outsider showing
            // up afterwards means the save wrote its own app-less row instead of skipping the
            // outsider for already following the key.
            await SqlAsync("insert into unibase_followers (followid, contactid, installedappid, tenantid) values (@t, @o, @a, 1)", ("t", ticket), ("o", outsider), ("a", NewId()));
            await _host.PostAsync($"/forms/{form}/save", Ticket(ticket), user: signedIn);
            var following = string.Join(",", new[] { member, outsider, contact }.OrderBy(i => i));
            Assert.Equal(following, await Followers());

            // The level's save makes its members follow the group's tickets under their guid: those following by key are not written again.
            await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers");
            await AppAsync("Galmelio_Platform_CRM_PhoneBook_App_PhoneBook");
            // A levels form with the level member post as its action, so that saving the level
            // runs that provider.
            var levels = "Galmelio_Support_Levels_Form";
            await AddFormAsync(levels, "galmeliosupport_levels", "levelid");
            await AddFormActionAsync(levels, "Level Member Post", "Galmelio.Support.Providers.ActionProviders.LevelMemberPostActionProvider");
            var level = await IdAsync("select levelid from galmeliosupport_levelmembers where userid = @m", ("m", member));
            // levelmembers is the level's current member list, built in SQL as JSON text of
            // LevelMemberId and UserId, so the save keeps both the member and the outsider.
            await _host.PostAsync($"/forms/{levels}/save", new
            {
                levelid = level, levelname = "L1", levelgroupid = await IdAsync("select levelgroupid from galmeliosupport_levels where levelid = @l", ("l", level)), levelmembertypeid = 1, installedappid = 0,
                levelmembers = await SqlAsync("select json_agg(json_build_object('LevelMemberId', levelmemberid, 'UserId', userid))::text from galmeliosupport_levelmembers where levelid = @l", ("l", level))
            });
            // The followers by ticketid are unchanged after the level save, with no duplicate
            // rows.
            Assert.Equal(following, await Followers());
            // By refguid the level's two members follow the ticket, but the ticket's contact does
            // not, since it is not a level member.
            Assert.Equal(string.Join(",", new[] { member, outsider }.OrderBy(i => i)),
                await SqlAsync("select string_agg(contactid::text, ',' order by contactid) from unibase_followers where refguid = @g", ("g", guid)));
        }
        [Fact]
        public async Task ServiceCallStageChangeStartsTheCallAndAllocatesItsTicket()
        {
            // The ticket gets an unrelated guid, so only the service call is found by the posted
            // guid; the call starts out assigned to a fresh agent id.
            var (guid, agent) = (Guid.NewGuid().ToString(), NewId());
            var ticket = await TicketAsync(0, Guid.NewGuid().ToString());
            var call = await IdAsync("insert into galmeliosupport_servicecalls (servicecallno, ticketid, serviceagentid, versionguid, tenantid) values ('SC1', @t, @a, @g, 1) returning servicecallid",
                ("t", ticket), ("a", agent), ("g", guid));
            var started = await StageAsync(3);

            // Moves the call from no stage to the started stage as user 7.
            var res = await _host.PostAsync("/field/Galmelio.Support.Providers.ActionProviders.ServiceCallStageChangeActionProvider?event=changed", new { versionguid = guid, oldId = 0, newId = started }, user: 7);

            Assert.Equal("Success", (string)res["Message"]);
            // The call must take status 3, user 7 as its service agent and a start within five
            // minutes, all read in one pipe-joined string; the ticket is then allocated to the
            // agent the call held before the post.
            Assert.Equal("3|7|true", await SqlAsync("select servicecallstatusid || '|' || serviceagentid || '|' || (startdate > now() - interval '5 minutes') from galmeliosupport_servicecalls where servicecallid = @c", ("c", call)));
            Assert.Equal(agent, await IdAsync("select allocatedto from galmeliosupport_tickets where ticketid = @t", ("t", ticket)));
        }

        /// <summary>An employee of the support app's stages, holding the role; answers the employee's id.</summary>
        private static async Task<long> EmployeeAsync(string guid, long role, int refStatusId)
        {
            // The employee row reuses the contact's id as employeeid, and the same id carries the
            // role and the login user, whose unibaseid is "u-" plus that id.
            var employee = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Asha', 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, versionguid, statusid, tenantid) values (@e, 'Asha', @s, @g, 1, 1)",
                ("e", employee), ("s", await StageAsync(refStatusId)), ("g", guid));
            await SqlAsync("insert into unibasecmn_userroles (userid, roleid, tenantid) values (@u, @r, 1)", ("u", employee), ("r", role));
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, tenantid) values (@u, 'Asha', @n, 1)", ("u", employee), ("n", "u-" + employee));
            return employee;
        }

        [Fact]
        public async Task ContactStageChangeAddsTheEmployeeToTheLevelsOfItsRoleAndRemovesItWhenInactive()
        {
            // All three apps are installed before the stage change is posted.
            foreach (var app in new[] { "Galmelio_Extension_Support_Tickets_App_Tickets", "Galmelio_Platform_Crm_Customers_App_Customers", "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook" })
                await AppAsync(app);
            var (guid, role) = (Guid.NewGuid().ToString(), NewId());
            var employee = await EmployeeAsync(guid, role, 3);
            // The level lists the role pipe-wrapped in roleids, under a fresh level group, and has
            // no member row yet.
            var level = await IdAsync("insert into galmeliosupport_levels (levelname, levelgroupid, roleids, levelmembertypeid, tenantid) values ('L1', @g, @r, 1, 1) returning levelid", ("g", NewId()), ("r", "|" + role + "|"));
            var path = "/field/Galmelio.Support.Providers.ActionProviders.ContactStageChangeActionProvider?event=changed";

            // Posting the stage from StageAsync(3), the same value the employee was seeded with,
            // must add a member row that carries the role.
            var res = await _host.PostAsync(path, new { versionguid = guid, oldId = 0, newId = await StageAsync(3) });
            Assert.Equal("Success", (string)res["Message"]);
            Assert.Equal(role, await IdAsync("select roleid from galmeliosupport_levelmembers where levelid = @l and userid = @u", ("l", level), ("u", employee)));

            // Posting the stage from StageAsync(5) must delete that row; oldId stays 0 in both
            // calls, so only newId decides the outcome.
            await _host.PostAsync(path, new { versionguid = guid, oldId = 0, newId = await StageAsync(5) });
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliosupport_levelmembers where levelid = @l and userid = @u", ("l", level), ("u", employee)));
        }

        /// <summary>The help desk's user of the contact, as the help desk keeps it, with no phone number.</summary>
        private static string HelpDeskUser(long contact)
        {
            // The record is kept under the supportuser kind and keyed by unibaseid, with
            // phonenumber as a JSON null, which lets the tests tell a pushed record, where the
            // value becomes an empty string, from an untouched one.
            var unibaseId = "u-" + contact;
            OutsideServices.Store.Keep("supportuser", unibaseId, new JObject { ["unibaseid"] = unibaseId, ["contactid"] = contact.ToString(), ["contactname"] = "Asha", ["phonenumber"] = null });
            return unibaseId;
        }

        [Fact]
        public async Task SupportEmployeeStageSyncsTheHelpDeskUserOnlyOnAnInactiveStage()
        {
            var guid = Guid.NewGuid().ToString();
            var employee = await EmployeeAsync(guid, NewId(), 3);
            var unibaseId = HelpDeskUser(employee);
            var path = "/field/Galmelio.Support.Providers.ActionProviders.SupportEmployeeStageActionProvider?event=changed";

            // After the stage from StageAsync(3), the kept phonenumber is still JSON null, so
            // nothing was pushed.
            await _host.PostAsync(path, new { versionguid = guid, oldId = 0, newId = await StageAsync(3) });
            Assert.Equal(JTokenType.Null, OutsideServices.Store.Find("supportuser", unibaseId)["phonenumber"].Type);

            // After the stage from StageAsync(5), the record has been rewritten: the name is kept,
            // and the phone number, which the contact lacks, is sent as an empty string.
            var res = await _host.PostAsync(path, new { versionguid = guid, oldId = 0, newId = await StageAsync(5) });
            Assert.Equal("Success", (string)res["Message"]);
            Assert.Equal("Asha", (string)OutsideServices.Store.Find("supportuser", unibaseId)["contactname"]);
            Assert.Equal("", (string)OutsideServices.Store.Find("supportuser", unibaseId)["phonenumber"]);
        }

        [Fact]
        public async Task UpdateSupportUserPushesTheContactsHelpDeskUserBack()
        {
            var contact = NewId();
            var unibaseId = HelpDeskUser(contact);
            // defaultPKValue and the single contacts doc parameter both carry the contact id, with
            // the key column and key type named; the phonenumber changing from null to an empty
            // string shows that the push happened.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.UpdateSupportUser, new
            {
                defaultPKValue = contact,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliocrm_contacts", PrimaryKeyColumn = "contactid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { contactid = contact } } },
                    RequestObj = new { contactname = "Asha" }
                }
            });
            Assert.Equal("Success", (string)res["Message"]);
            Assert.Equal("", (string)OutsideServices.Store.Find("supportuser", unibaseId)["phonenumber"]);
        }
        [Fact]
        public async Task UpdateContactPreFillsTheTicketsContactOrTheSettingsOrganizationType()
        {
            // The setting carries organization type 4, the contact has a default number and a
            // default email, and navigationtag names the setting.
            var setting = await IdAsync("insert into galmeliosupport_settings (settingname, orgtypeid, tenantid) values ('Retail', 4, 1) returning settingid");
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Asha', 1) returning contactid");
            var number = await IdAsync("insert into galmeliocrm_contactnumbers (contactid, phonenumber, tenantid) values (@c, '9000000001', 1) returning contactnumberid", ("c", contact));
            var email = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@c, 'asha@x.in', 1) returning contactemailid", ("c", contact));
            await SqlAsync("update galmeliocrm_contacts set defaultnumberid = @n, defaultemailid = @e where contactid = @c", ("n", number), ("e", email), ("c", contact));
            // The two requests differ only in userid and address; phonenumber is always empty and
            // roleid is always "0".
            object Form(long user, string mail) => new
            {
                defaultPKValue = 0,
                requestObject = new { navigationtag = JsonConvert.SerializeObject(new[] { new { SupportSettingId = setting, TicketGroupId = 1 } }), userid = user.ToString(), emailaddress = mail, phonenumber = "", roleid = "0" }
            };

            // With the contact's id and its own address, the pre-step must fill the name, the
            // default number, the email row's id and contact_type 0, compared as one tuple.
            var obj = (await _host.PostAsync("/form/Galmelio.Support.Providers.ActionProviders.UpdateContactPreActionProvider", Form(contact, "asha@x.in")))["Result"]["Obj"];
            Assert.Equal(("Asha", "9000000001", email, 0), ((string)obj["contactname"], (string)obj["phonenumber"], (long)obj["contactemailid"], (int)obj["contact_type"]));

            // With userid 0 and an address no contact has, contact_type is still 0, and
            // organizationtypeid comes from the setting's value of 4.
            obj = (await _host.PostAsync("/form/Galmelio.Support.Providers.ActionProviders.UpdateContactPreActionProvider", Form(0, Guid.NewGuid() + "@x.in")))["Result"]["Obj"];
            Assert.Equal((0, 4), ((int)obj["contact_type"], (int)obj["organizationtypeid"]));
        }
        [Fact]
        public async Task UpdateContactPostGivesTheTicketItsContactIssuesAndTheLoginItsNumber()
        {
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Asha', 1) returning contactid");
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, tenantid) values (@c, 'Asha', @u, 1)", ("c", contact), ("u", "u-" + contact));
            var email = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@c, 'asha@x.in', 1) returning contactemailid", ("c", contact));
            var number = await IdAsync("insert into galmeliocrm_contactnumbers (contactid, phonenumber, tenantid) values (@c, '9000000001', 1) returning contactnumberid", ("c", contact));
            // The group's appid of 101 matches the ticket's installedappid in docParametersList,
            // while the contact is posted with con_installedappid 102.
            var group = await IdAsync("insert into galmeliosupport_ticketgroups (ticketgroupname, appid, tenantid) values ('Desk', 101, 1) returning ticketgroupid");
            var issue = await IdAsync("insert into galmeliosupport_issues (issuename, tenantid) values ('Login', 1) returning issueid");
            var ticket = await TicketAsync(0, Guid.NewGuid().ToString());

            // docParametersList carries the contact, its email and number rows and the ticket;
            // RequestObj carries the contact fields, issueids as a pipe-terminated list,
            // supportmap as a JSON array with one point, and navigationtag naming the group.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.UpdateContactMailAndPhoneNo, new
            {
                defaultPKValue = ticket,
                docParametersList = new object[]
                {
                    new { DocType = "galmeliocrm_contacts", Parameters = new { contactid = contact } },
                    new { DocType = "galmeliocrm_contactemails", Parameters = new { contactemailid = email, emailaddress = "asha@x.in" } },
                    new { DocType = "galmeliocrm_contactnumbers", Parameters = new { contactnumberid = number, phonenumber = "9000000001" } },
                    new { DocType = "galmeliosupport_tickets", Parameters = new { ticketid = ticket, reftenantid = 1, installedappid = 101 } }
                },
                requestObject = new
                {
                    RequestObj = new
                    {
                        contactname = "Asha", contact_type = 2, con_installedappid = 102, unibaseid = "u-" + contact, issueids = issue + "|",
                        supportmap = "[{\"Latitude\":\"12.97\",\"Longitude\":\"77.59\"}]", navigationtag = JsonConvert.SerializeObject(new[] { new { TagId = 0, TicketGroupId = group } })
                    }
                }
            });

            Assert.Equal("Success", (string)res["Message"]);
            // The ticket must take the contact, the group from navigationtag and the latitude of
            // the first supportmap point.
            Assert.Equal($"{contact}|{group}|12.97", await SqlAsync("select contactid || '|' || ticketgroupid || '|' || latitude from galmeliosupport_tickets where ticketid = @t", ("t", ticket)));
            // issueids of one id followed by a pipe must yield exactly one ticket issue row.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliosupport_ticketissues where ticketid = @t and issueid = @i", ("t", ticket), ("i", issue)));
            // The contact's defaults must point at the posted email and number rows, and its
            // installedappid must take con_installedappid 102.
            Assert.Equal($"{email}|{number}|102", await SqlAsync("select defaultemailid || '|' || defaultnumberid || '|' || installedappid from galmeliocrm_contacts where contactid = @c", ("c", contact)));
            // The login user whose userid is the contact id must get the number and the address.
            Assert.Equal("9000000001|asha@x.in", await SqlAsync("select phonenumber || '|' || emailaddress from unibasecmn_users where userid = @c", ("c", contact)));
        }

        [Fact]
        public async Task ServiceCallStageChangeKeepsTheStartOnCompletionAndAStageNotFoundClosesNothing()
        {
            // A fresh app key ties an installed tickets app to a stage status with ref status 17
            // and to a Done stage of that app; the ticket belongs to that app and starts at stage
            // 0.
            var (guid, appKey) = (Guid.NewGuid().ToString(), NewId());
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, appkeyid, tenantid) values ('Tickets', 'galmeliosupport_tickets', @k, 1) returning installedappid", ("k", appKey));
            var status = await IdAsync("insert into unibase_stagestatus (refstatusid, stagestatusname, appkeyid) values (17, @n, @k) returning stagestatusid", ("n", "Done " + appKey), ("k", appKey));
            var done = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Done', @s, 1) returning stageid", ("a", app), ("s", status));
            var ticket = await IdAsync("insert into galmeliosupport_tickets (ticketno, installedappid, stageid, versionguid, tenantid, statusid) values ('T1', @a, 0, @v, 1, 1) returning ticketid", ("a", app), ("v", Guid.NewGuid().ToString()));
            var start = new DateTime(2026, 3, 5, 9, 30, 0);
            // The call is already at status 3 with a fixed start time, which the assertions
            // require to survive both posts.
            var call = await IdAsync("insert into galmeliosupport_servicecalls (servicecallno, ticketid, startdate, servicecallstatusid, versionguid, tenantid) values ('SC1', @t, @d, 3, @g, 1) returning servicecallid",
                ("t", ticket), ("d", start), ("g", guid));
            var path = "/field/Galmelio.Support.Providers.ActionProviders.ServiceCallStageChangeActionProvider?event=changed";
            // Joins the status, the closeddate (empty when null) and the startdate with pipes.
            Task<object> Call() => SqlAsync("select servicecallstatusid || '|' || coalesce(closeddate::text, '') || '|' || startdate from galmeliosupport_servicecalls where servicecallid = @c", ("c", call));

            // A fresh id as newId matches no stage row; the provider still answers Success but
            // leaves the status, closeddate, start and the ticket's stage alone.
            var res = await _host.PostAsync(path, new { versionguid = guid, oldId = 0, newId = NewId() }, user: 7);
            Assert.Equal("Success", (string)res["Message"]);
            Assert.Equal("3||2026-03-05 09:30:00", await Call());
            Assert.Equal(0L, await IdAsync("select stageid from galmeliosupport_tickets where ticketid = @t", ("t", ticket)));

            // The stage from StageAsync(17) must set status 17 and a closed date, keep the start,
            // and move the ticket to its app's Done stage, found through the matching ref status
            // under the app key.
            res = await _host.PostAsync(path, new { versionguid = guid, oldId = 0, newId = await StageAsync(17) }, user: 7);
            Assert.Equal("Success", (string)res["Message"]);
            // The pattern requires a closed date beginning with a four-digit year that starts with
            // 2, between status 17 and the unchanged start.
            Assert.Matches(@"^17\|2\d{3}-.+\|2026-03-05 09:30:00$", (string)await Call());
            Assert.Equal(done, await IdAsync("select stageid from galmeliosupport_tickets where ticketid = @t", ("t", ticket)));
        }

        [Fact]
        public async Task SupportSettingTagPreLetsATagThatIsOnlyPartOfAnotherSettingsTagThrough_AndRefusesTheSettingHoldingIt()
        {
            var tag = NewId();
            // tagids holds the tag id followed by 5, for example |1235| when the tag is 123, which
            // is a different id that only begins with the tag's digits.
            await SqlAsync("insert into galmeliosupport_settings (settingname, tagids, tagids_text, tenantid) values ('Part', @t, 'Silver', 1)", ("t", "|" + tag + "5|"));
            object Form() => new { defaultPKValue = 0, requestObject = new { tagids = tag.ToString(), settingid = "0" } };

            // That setting must not match, so the check compares whole pipe-delimited ids, not a
            // prefix.
            Assert.Equal("Success", (string)(await _host.PostAsync("/form/" + Galmelio.Support.Actions.SupportSettingTagPre, Form()))["Message"]);
            // Once a setting holds exactly |id|, the same request with settingid 0 must be refused
            // with that setting's name.
            await SqlAsync("insert into galmeliosupport_settings (settingname, tagids, tagids_text, tenantid) values ('Whole', @t, 'Gold', 1)", ("t", "|" + tag + "|"));
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.SupportSettingTagPre, Form(), ok: false);
            Assert.Equal("Gold Tag has been assigned to Whole", (string)res["Message"]);
        }

        [Fact]
        public async Task TicketGroupTagItemPreKeepsTheGroupsOwnTagByNameAndMakesTheNewLevelsMemberFollowItsTickets()
        {
            // The ticket's first level member is a fresh id with no tag and no branch, so it never
            // qualifies to follow.
            var (branch, tagGroup) = (NewId(), NewId());
            var signedIn = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, tenantid) values ('Desk lead', @b, 1) returning contactid", ("b", branch));
            await SqlAsync("insert into galmeliocrm_branches (branchid) values (@b)", ("b", branch));
            await SqlAsync("insert into galmeliocrm_contactaddress (contactaddressid, contactid, aliasname) values (@b, @s, 'Main')", ("b", branch), ("s", signedIn));
            var setting = await IdAsync("insert into galmeliosupport_settings (settingname, taggroupid, tenantid) values ('Retail', @g, 1) returning settingid", ("g", tagGroup));
            var guid = await TicketWithMemberAsync(NewId(), 0, setting);
            var (group, ticket) = (await IdAsync("select ticketgroupid from galmeliosupport_tickets where versionguid = @g", ("g", guid)), await IdAsync("select ticketid from galmeliosupport_tickets where versionguid = @g", ("g", guid)));
            // A unique tag name, linked to the ticket's own group through a tag item.
            var tagName = "Gold " + NewId();
            var tag = await IdAsync("insert into unibasecmn_tags (tagname, tenantid) values (@n, 1) returning tagid", ("n", tagName));
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, tenantid) values (@t, @r, 1)", ("t", tag), ("r", group));
            // The level the group is given now: its member holds a tag of the setting's tag group and the signed-in user's branch.
            var member = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Ravi', 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (@m, @b, 1)", ("m", member), ("b", branch));
            await SqlAsync("insert into unibasecmn_groupwisetags (taggroupid, tagid, refid, tenantid) values (@g, 1, @m, 1)", ("g", tagGroup), ("m", member));
            // A second issue group with its own level group and level, holding the qualifying
            // member; the issuegroupid posted below names only this issue group.
            var issueGroup = await IdAsync("insert into galmeliosupport_issuegroups (issuegroupname, tenantid) values ('Returns', 1) returning issuegroupid");
            var levelGroup = await IdAsync("insert into galmeliosupport_levelgroups (levelgroupname, issuegroupid, tenantid) values ('Second line', @i, 1) returning levelgroupid", ("i", issueGroup));
            var level = await IdAsync("insert into galmeliosupport_levels (levelname, levelgroupid, levelmembertypeid, tenantid) values ('L2', @g, 1, 1) returning levelid", ("g", levelGroup));
            await SqlAsync("insert into galmeliosupport_levelmembers (levelid, levelgroupid, userid, levelmembertypeid, tenantid) values (@l, @g, @u, 1, 1)", ("l", level), ("g", levelGroup), ("u", member));
            // The tag is given by name through TagNames with IsPortabilityProvider set, not by id.
            var control = JsonConvert.SerializeObject(new[] { new { IsPortabilityProvider = true, TagNames = tagName } });

            // The post is for the existing group, so its own tag, matched by name, must not count
            // as another group's tag.
            var res = await _host.PostAsync("/form/" + Galmelio.Support.Actions.TicketGroupTagItemPre, new
            {
                defaultPKValue = group,
                requestObject = new { TagControl = control, ticketgroupid = group.ToString(), supportsettingid = setting.ToString(), issuegroupid = "|" + issueGroup + "|" }
            }, user: signedIn);

            Assert.Equal("Success", (string)res["Message"]);
            // Exactly the new level's member must follow the ticket; the first member, with no tag
            // or branch, must not.
            Assert.Equal(member.ToString(), await SqlAsync("select string_agg(contactid::text, ',') from unibase_followers where followid = @t", ("t", ticket)));
        }

        [Fact]
        public async Task UpdateContactPreFillsTheContactOfAUserWithoutADefaultNumber()
        {
            // As in the earlier pre-fill test, except that the contact has a default email and no
            // default number.
            var setting = await IdAsync("insert into galmeliosupport_settings (settingname, orgtypeid, tenantid) values ('Retail', 4, 1) returning settingid");
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Ravi', 1) returning contactid");
            var email = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@c, 'ravi@x.in', 1) returning contactemailid", ("c", contact));
            await SqlAsync("update galmeliocrm_contacts set defaultemailid = @e where contactid = @c", ("e", email), ("c", contact));

            var obj = (await _host.PostAsync("/form/Galmelio.Support.Providers.ActionProviders.UpdateContactPreActionProvider", new
            {
                defaultPKValue = 0,
                requestObject = new { navigationtag = JsonConvert.SerializeObject(new[] { new { SupportSettingId = setting, TicketGroupId = 1 } }), userid = contact.ToString(), emailaddress = "ravi@x.in", phonenumber = "", roleid = "0" }
            }))["Result"]["Obj"];

            // The phone must come back empty, and contactid must be the contact's id as text.
            Assert.Equal(("Ravi", "", email, contact.ToString()), ((string)obj["contactname"], (string)obj["phonenumber"], (long)obj["contactemailid"], (string)obj["contactid"]));
        }
    }
}
