/*
 * Runs the event pre-action through its form route and checks its effects in the database and on
 * disk. The first test links two guests to an event and posts a guest list that names only one of
 * them. The second writes a photo under the file root and expects a copy in the event's guestimage
 * folder, named by the guest id.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>016 EventPreActionProvider through the host (its RunAction, which the platform runs as the
    /// provider's action): the guests stored for the event but no longer on the form are removed; the guests' photos are
    /// copied into the event's folder.</summary>
    [Collection("host")]
    public class EventPreTests
    {
        private readonly HostFixture _host;

        public EventPreTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task GuestsDroppedFromTheFormLeaveTheEvent()
        {
            var evt = NewId();
            var kept = await IdAsync("insert into galmeliocommunications_guests (guestname, photourl, statusid, tenantid) values ('Kept', '', 1, 1) returning guestid");
            var dropped = await IdAsync("insert into galmeliocommunications_guests (guestname, photourl, statusid, tenantid) values ('Dropped', '', 1, 1) returning guestid");
            var keptRow = await IdAsync("insert into galmeliocommunications_eventguests (guestid, eventid, statusid, tenantid) values (@g, @e, 1, 1) returning eventguestid", ("g", kept), ("e", evt));
            var droppedRow = await IdAsync("insert into galmeliocommunications_eventguests (guestid, eventid, statusid, tenantid) values (@g, @e, 1, 1) returning eventguestid", ("g", dropped), ("e", evt));

            // guests is a list of ids separated by pipes. kept|0 names the kept guest plus a 0
            // that matches no seeded guest, so only the dropped guest's link should be removed.
            await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.EventPreActionProvider", new
            {
                requestObject = new { eventid = evt, scansetting = 1, guests = kept + "|0" }
            });

            Assert.Equal(1L, await IdAsync("select count(*) from galmeliocommunications_eventguests where eventguestid = @k", ("k", keptRow)));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocommunications_eventguests where eventguestid = @d", ("d", droppedRow)));
        }

        [Fact]
        public async Task GuestsPhotosAreCopiedIntoTheEventsFolder()
        {
            var evt = NewId();
            var name = Guid.NewGuid().ToString("N");
            // The photo lives under FileHelper.Root/_files/1/guests with a Guid name, so runs
            // don't overwrite each other's files.
            var photo = System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", "guests", name + ".jpg");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(photo));
            await System.IO.File.WriteAllTextAsync(photo, "photo");
            // photourl is stored app-relative, with ~/ and forward slashes, and points at the file
            // just written.
            var guest = await IdAsync("insert into galmeliocommunications_guests (guestname, photourl, statusid, tenantid) values ('Meera', @u, 1, 1) returning guestid", ("u", "~/_files/1/guests/" + name + ".jpg"));

            await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.EventPreActionProvider", new
            {
                requestObject = new { eventid = evt, scansetting = 1, guests = guest.ToString() }
            });

            // The copy is expected under guestimage in a folder named by the event id. It is
            // renamed to the guest id, keeps the .jpg extension, and its text stays unchanged.
            var copy = System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", "guestimage", evt.ToString(), guest + ".jpg");
            Assert.Equal("photo", await System.IO.File.ReadAllTextAsync(copy));
        }
    }
}
