/*
 * Drives the events endpoints of the communications module through the host: likes and shares of a
 * photo, the guest list, and the event-guests form post. It also makes one direct guest save
 * through the meeting manager. Rows are seeded with SQL and read back the same way. The host posts
 * as user 7, which is why the like and share rows are queried by likedby = 7 and sharedby = 7. The
 * event test seeds a meeting and an event with the same id and version guid, and expects the form
 * post to update both.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Communications
{
    /// <summary>016 events through the host: liking and sharing a photo, the guests list, an event's guests and stage on
    /// save, and a guest's user on save.</summary>
    [Collection("host")]
    public class EventsTests
    {
        /// <summary>
        /// The shared host of the "host" collection, given by xUnit.
        /// </summary>
        private readonly HostFixture _host;

        public EventsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task LikeAndShareAPhotoOnceEachUser()
        {
            // No photo row is inserted: likes and shares are stored against this id alone.
            var photo = NewId();

            var liked = await _host.PostAsync("/action/galmelio/communications/events/likedphoto", new { PhotoId = photo, Liked = true });
            Assert.Equal("Photo Liked Saved", (string)liked["Message"]);
            // The like is stored for the posting user, 7.
            Assert.Equal(true, await SqlAsync("select liked from galmeliocommunications_likedphotos where photoid = @p and likedby = 7", ("p", photo)));

            // Shares the photo with users 7 and 8, giving one row for each user.
            var shared = await _host.PostAsync("/action/galmelio/communications/events/sharedphotos", new { ImageId = photo, UserIds = new[] { 7, 8 } });
            Assert.Equal("Photo Shared Sucesfull", (string)shared["Message"]);
            // Sharing again with one of the users updates that user's row: still one row a user.
            await _host.PostAsync("/action/galmelio/communications/events/sharedphotos", new { ImageId = photo, UserIds = new[] { 8 } });
            // The ordered aggregate is exactly "7,8", so the second share of user 8 left no second
            // row for that user.
            Assert.Equal("7,8", await SqlAsync("select string_agg(sharedto::text, ',' order by sharedto) from galmeliocommunications_sharedimages where imageid = @p and sharedby = 7", ("p", photo)));
        }

        [Fact]
        public async Task GuestUsersListTheGuestsNewestFirst()
        {
            // Guid-based names keep these guests apart from those of other runs.
            var first = "G" + Guid.NewGuid().ToString("N");
            var second = "G" + Guid.NewGuid().ToString("N");
            await SqlAsync("insert into galmeliocommunications_guests (guestname, tenantid, statusid) values (@a, 1, 1)", ("a", first));
            // Inserted second, so it is expected first in the newest-first list.
            await SqlAsync("insert into galmeliocommunications_guests (guestname, tenantid, statusid) values (@b, 1, 1)", ("b", second));

            // Result holds the rows as a JSON string, which is parsed here.
            var guests = JArray.Parse((string)(await _host.GetAsync("/select/galmelio/communications/events/getguestusers"))["Result"]);

            // Only the two newest rows are compared; older guests from other tests follow them.
            Assert.Equal(new[] { second, first }, guests.Take(2).Select(g => (string)g["guestname"]));
        }

        [Fact]
        public async Task EventGuestsPostAddsTheGuestsSetsTheCodeAndMovesTheEventToItsStage()
        {
            // The stages below belong to the app with this unique name, whose table is the
            // meetings table.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values ('Galmelio_Platform_Communication_Events_App_Events', 'galmeliocommunications_meetings', 1) returning installedappid");
            // Created is the meeting's starting stage. Completed is the one an ended event should
            // reach; each takes its status id from StageStatusAsync.
            var created = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Created', @ss, 1) returning stageid", ("ss", await StageStatusAsync(1)), ("a", app));
            var completed = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Completed', @ss, 1) returning stageid", ("ss", await StageStatusAsync(3)), ("a", app));
            // The meeting and the event are given the same version guid, and the form post sends
            // it back.
            var guid = Guid.NewGuid().ToString();
            // An event is the meeting of its id.
            var evt = NewId();
            // The meeting starts in the Created stage of the app.
            await SqlAsync("insert into galmeliocommunications_meetings (meetingid, meetingsubject, installedappid, stageid, versionguid, tenantid) values (@e, 'Launch', @a, @s, @g, 1)", ("e", evt), ("a", app), ("s", created), ("g", guid));
            await SqlAsync("insert into galmeliocommunications_events (eventid, eventname, versionguid, tenantid) values (@e, 'Launch', @g, 1)", ("e", evt), ("g", guid));
            var a = await IdAsync("insert into galmeliocommunications_guests (guestname, tenantid) values ('A', 1) returning guestid");
            var b = await IdAsync("insert into galmeliocommunications_guests (guestname, tenantid) values ('B', 1) returning guestid");

            // guests is a pipe-joined list of guest ids. The meeting's end date lies in the past,
            // which is what moves it to the Completed stage.
            await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.EventGuestsPostActionProvider", new
            {
                defaultPKValue = evt,
                requestObject = new
                {
                    RequestObj = new { TagControl = "[]" },
                    DocParameters = new object[]
                    {
                        new { DocType = "galmeliocommunications_events", PrimaryKeyColumn = "eventid", Pk_DatatypeUniqueKey = "System.Int64",
                            Parameters = new { __Id = evt, eventid = evt, eventname = "Launch", eventdescription = "Spring launch", scansetting = 2, guests = a + "|" + b, versionguid = guid } },
                        new { DocType = "galmeliocommunications_meetings", Parameters = new { startdate = "2020-01-01T10:00:00", enddate = "2020-01-01T12:00:00" } }
                    }
                }
            });

            // One event-guest row for each id in the pipe list, stored under the event and the
            // meeting's app.
            Assert.Equal(a + "," + b, await SqlAsync("select string_agg(guestid::text, ',' order by guestid) from galmeliocommunications_eventguests where eventid = @e and installedappid = @a", ("e", evt), ("a", app)));
            // Only the length of the generated code is checked, since its value is not fixed.
            Assert.Equal(6, ((string)await SqlAsync("select qrcodepath from galmeliocommunications_events where eventid = @e", ("e", evt))).Length);
            // An event that ended is moved to the app's Completed stage.
            Assert.Equal(completed, await IdAsync("select stageid from galmeliocommunications_meetings where meetingid = @e", ("e", evt)));
            // A guest saved again under a key that no event guest has is refused, not answered as saved.
            var missing = await Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Communication.Managers.IMeetingManager>().SaveGuestAsync(new Unibase.Platform.Data.ActionRequest { Identity = new Unibase.Platform.Data.AppIdentity { UserId = 7, TenantId = 1 } },
                new Galmelio.Communication.Requests.EventGuest { EventGuestId = NewId(), EventId = evt, GuestId = b, InstalledappId = app });
            // The EventGuestId comes from NewId, so no row matches it and the manager answers with
            // this message.
            Assert.Equal("Guest not found", missing.Message);
        }
    }
}
