/*
 * Runs meeting routes and providers through the host against rows the tests insert. One test reads
 * a meeting back and removes a co-host and an invitee from its pipe-joined id and name lists.
 * Another fires the meeting "changed" field event and checks that the app's target achievements
 * are rebuilt from a stored query. The last posts a saved meeting and checks that its followers
 * are replaced and its tag is linked. Apps are keyed by NewId and meetings by new GUIDs, so runs
 * do not see each other's rows.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Communications
{
    /// <summary>016 meetings through the host: reading one, removing a co-host and an invitee, the followers and tag of a saved
    /// meeting, and the targets a meeting's change recalculates.</summary>
    [Collection("host")]
    public class MeetingsTests
    {
        private readonly HostFixture _host;

        public MeetingsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task ReadAMeetingThenRemoveACohostAndAnInvitee()
        {
            // Each id list is pipe-separated with a parallel list of names in the same order, for
            // example cohosts 3|8|9 with Asha|Ravi|Meera.
            var meeting = await IdAsync("insert into galmeliocommunications_meetings (meetingsubject, startdate, enddate, cohosts, cohosts_text, meetingfollowers, meetingfollowers_text, assignedcolleagues, assignedcolleagues_text, tenantid, versionguid) " +
                "values ('Review', '2026-03-01 10:00', '2026-03-01 11:00', '3|8|9', 'Asha|Ravi|Meera', '5|7', 'Kiran|Asha', '7|9', 'Asha|Meera', 1, @g) returning meetingid", ("g", Guid.NewGuid().ToString()));

            var read = (await _host.GetAsync($"/select/galmelio/communications/meetings/getmeeting?meetingid={meeting}"))["Result"];
            Assert.Equal("Review", (string)read["MeetingSubject"]);
            Assert.Equal("3|8|9", (string)read["Cohosts"]);

            // Removes co-host 8 together with its name Ravi from both lists.
            await _host.PostAsync($"/action/galmelio/communications/meetings/deletecohost?meetingid={meeting}&cohostid=8&cohost_text=Ravi");
            // Contact 7 (Asha) is both a follower and an assigned colleague, and is removed from
            // both lists.
            await _host.PostAsync($"/action/galmelio/communications/meetings/removeinvitepeople?meetingid={meeting}&contactid=7&contactname=Asha");

            // concat_ws joins with spaces: the co-hosts lose 8/Ravi (3|9, Asha|Meera), the
            // followers lose 7/Asha (5, Kiran), and the colleagues lose 7/Asha (9, Meera).
            Assert.Equal("3|9 Asha|Meera 5 Kiran 9 Meera", await SqlAsync("select concat_ws(' ', cohosts, cohosts_text, meetingfollowers, meetingfollowers_text, assignedcolleagues, assignedcolleagues_text) from galmeliocommunications_meetings where meetingid = @m", ("m", meeting)));
        }

        [Fact]
        public async Task AChangedMeetingRecalculatesTheTargetsOfItsApp()
        {
            var app = NewId();
            var guid = Guid.NewGuid().ToString();
            // Two meetings of one new app, both created by user 7. Only the first one's
            // versionguid is posted below.
            await SqlAsync("insert into galmeliocommunications_meetings (meetingsubject, installedappid, createdby, tenantid, versionguid) values ('A', @a, 7, 1, @g), ('B', @a, 7, 1, @h)", ("a", app), ("g", guid), ("h", Guid.NewGuid().ToString()));
            // The stored update query has placeholders for the achieved columns and the definition
            // id. The app id is concatenated into its text, so it counts this app's meetings per
            // creator.
            var provider = await IdAsync("insert into galmeliotm_targetproviders (providername, targettype, updatetargetquery, tenantid) values ('Meetings held', @a, " +
                "'insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, {{breakupAchievedcolumns}}, tenantid) select {{TargetDefinitionId}}, createdby, count(*), 1 from galmeliocommunications_meetings where installedappid = ' || @a || ' group by createdby', 1) returning targetproviderid", ("a", app));
            // breakupachievedcolumns 'achieved1' is the column name that replaces the placeholder.
            var definition = await IdAsync("insert into galmeliotm_targetdefinitions (targetdefinitionname, providerid, breakupcolumns, breakupachievedcolumns, breakuptenureid, tagparentid, tenantid) values ('Q1', @p, 'achieved1,', 'achieved1', 1, 0, 1) returning targetdefinitionid", ("p", provider));
            // A stale achievement for salesperson 99 that the recalculation must clear.
            await SqlAsync("insert into galmeliotm_targetsvsachieve (targetdefinitionid, salespersonid, achieved1, tenantid) values (@d, 99, 42, 1)", ("d", definition));

            // The "changed" field event, with the meeting's versionguid and old and new ids.
            await _host.PostAsync("/field/Galmelio_Service_Communication_Communication_Action_MeetingsUpdateTarget?event=changed", new { versionguid = guid, oldId = 1, newId = 2 });

            // Only one row remains. Salesperson 99 is gone and user 7 counts both meetings, shown
            // as 2.00.
            Assert.Equal("7:2.00", await SqlAsync("select string_agg(salespersonid || ':' || achieved1, ',') from galmeliotm_targetsvsachieve where targetdefinitionid = @d", ("d", definition)));
        }

        [Fact]
        public async Task MeetingPostReplacesTheFollowersAndLinksTheTag()
        {
            // Ensures the meetings app is installed, keyed to the meetings table; the followers
            // are later checked against it.
            await AppAsync("Galmelio_Platform_Communication_Meetings_App_Meetings", "galmeliocommunications_meetings");
            var guid = Guid.NewGuid().ToString();
            var meeting = await IdAsync("insert into galmeliocommunications_meetings (meetingsubject, tenantid, versionguid) values ('Review', 1, @g) returning meetingid", ("g", guid));
            // An existing follower 99 that the post must replace.
            await SqlAsync("insert into unibase_followers (followid, refguid, contactid, tenantid) values (@m, @g, 99, 1)", ("m", meeting), ("g", guid));
            var tag = NewId();

            // The meeting's doc parameters sit inside requestObject. TagControl is JSON whose
            // TagItems value is itself a JSON string, hence the double escaping.
            await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.MeetingPostActionProvider", new
            {
                defaultPKValue = meeting,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliocommunications_meetings", PrimaryKeyColumn = "meetingid", Pk_DatatypeUniqueKey = "System.Int64",
                        Parameters = new { __Id = meeting, meetingid = meeting, versionguid = guid, meetingfollowers = "5", assignedcolleagues = "3" } } },
                    RequestObj = new { assignedcolleagues = "3", meetingfollowers = "5", TagControl = "[{\"TagItems\":\"[{\\\"TagId\\\":" + tag + "}]\"}]" }
                }
            });

            // Follower 99 is replaced by the posted colleague 3 and follower 5, ordered by contact
            // id.
            Assert.Equal("3,5", await SqlAsync("select string_agg(contactid::text, ',' order by contactid) from unibase_followers where refguid = @g", ("g", guid)));
            // The followers are of the meetings app.
            Assert.Equal(2L, await IdAsync("select count(*) from unibase_followers where refguid = @g and installedappid in " +
                "(select installedappid from unibase_installedapps where uniquename = 'Galmelio_Platform_Communication_Meetings_App_Meetings')", ("g", guid)));
            // The tag item for this run's tag points at the meeting, matched through its
            // versionguid.
            Assert.Equal(meeting, await IdAsync("select refid from unibasecmn_tagitems where tagid = @t and refguid = @g", ("t", tag), ("g", guid)));
        }
    }
}
