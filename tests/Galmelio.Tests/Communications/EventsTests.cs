using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Communications
{
    /// <summary>016 events through the host: liking and sharing a photo, and the guests list.</summary>
    [Collection("host")]
    public class EventsTests
    {
        private readonly HostFixture _host;

        public EventsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task LikeAndShareAPhotoOnceEachUser()
        {
            var photo = Random.Shared.NextInt64(1_000_000, 1_000_000_000);

            var liked = await _host.PostAsync("/action/galmelio/communications/events/likedphoto", new { PhotoId = photo, Liked = true });
            Assert.Equal("Photo Liked Saved", (string)liked["Message"]);
            Assert.Equal(true, await HostFixture.SqlAsync("select liked from galmeliocommunications_likedphotos where photoid = @p and likedby = 7", ("p", photo)));

            var shared = await _host.PostAsync("/action/galmelio/communications/events/sharedphotos", new { ImageId = photo, UserIds = new[] { 7, 8 } });
            Assert.Equal("Photo Shared Sucesfull", (string)shared["Message"]);
            // Sharing again with one of the users updates that user's row: still one row a user.
            await _host.PostAsync("/action/galmelio/communications/events/sharedphotos", new { ImageId = photo, UserIds = new[] { 8 } });
            Assert.Equal("7,8", await HostFixture.SqlAsync("select string_agg(sharedto::text, ',' order by sharedto) from galmeliocommunications_sharedimages where imageid = @p and sharedby = 7", ("p", photo)));
        }

        [Fact]
        public async Task GuestUsersListTheGuestsNewestFirst()
        {
            var first = "G" + Guid.NewGuid().ToString("N");
            var second = "G" + Guid.NewGuid().ToString("N");
            await HostFixture.SqlAsync("insert into galmeliocommunications_guests (guestname, tenantid, statusid) values (@a, 1, 1)", ("a", first));
            await HostFixture.SqlAsync("insert into galmeliocommunications_guests (guestname, tenantid, statusid) values (@b, 1, 1)", ("b", second));

            var guests = JArray.Parse((string)(await _host.GetAsync("/select/galmelio/communications/events/getguestusers"))["Result"]);

            Assert.Equal(new[] { second, first }, guests.Take(2).Select(g => (string)g["guestname"]));
        }
    }
}
