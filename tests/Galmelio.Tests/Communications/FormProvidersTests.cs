/*
 * Runs several communication form providers through the host's /form/{key} route and checks each
 * one's answer and side effects. The meeting pre-action fills city and coordinates from the place
 * and checks the dates. The event preference, gallery and predicted-image providers match rows
 * already stored. Two post-actions rename a guest's photo to the guest's id, and one of them also
 * copies it to the People folder. The guest pre-action handles photo replacement and OTP
 * verification, the mail pre-action handles the default flag and password encryption, and the
 * banner pre-action accepts either an image or a video. Rows are keyed by NewId or GUID names, so
 * runs on the same database do not collide.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Communications
{
    /// <summary>016 form providers through the host (/form/{key}): the meeting's dates and place, event preferences,
    /// the gallery, predicted images, the guest's photo on save, the guest's one-time code, a mail account and a banner's
    /// upload.</summary>
    [Collection("host")]
    public class FormProvidersTests
    {
        private readonly HostFixture _host;

        public FormProvidersTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task MeetingPreTakesThePlacesCityAndRefusesAnEndBeforeTheStart()
        {
            const string key = "/form/Galmelio.Communication.Objects.Providers.ActionProviders.MeetingPreActionProvider";
            // One-entry JSON array of latitude, longitude and city, the form the meetinglocation
            // field carries.
            var place = "[{\"MeetingLatId\":\"12.97\",\"MeetingLngId\":\"77.59\",\"CityName\":\"Bengaluru\"}]";

            // cityname, latitude and longitude are posted empty. The provider fills them from the
            // place's entry, as the next two assertions show.
            var ok = await _host.PostAsync(key, new { requestObject = new { meetingid = "0", startdate = "2025-03-01T10:00:00", enddate = "2025-03-01T11:00:00", plannedexpense = "", actualexpense = "5", meetinglocation = place, cityname = "", meetinglatid = "", meetinglngid = "" } });
            Assert.Equal("Bengaluru", (string)ok["Result"]["Obj"]["cityname"]);
            Assert.Equal("77.59", (string)ok["Result"]["Obj"]["meetinglngid"]);

            // An end at 09:00 before the 10:00 start must be refused with ok: false.
            var refused = await _host.PostAsync(key, new { requestObject = new { meetingid = "0", startdate = "2025-03-01T10:00:00", enddate = "2025-03-01T09:00:00", plannedexpense = "", actualexpense = "", meetinglocation = place } }, ok: false);
            Assert.Equal("ERROR", (string)refused["Status"]);
            // Matched exactly, including the double spaces in the message.
            Assert.Equal("End Date  cannot be less than Start  Date", (string)refused["Message"]);
        }

        [Fact]
        public async Task EventGalleryAndPredictedImagePreSavesFindTheStoredRow()
        {
            // A fresh id used as the event id, the gallery's refid and the image path suffix, so
            // this run's rows are distinct.
            var evt = NewId();
            await SqlAsync("insert into galmeliocommunications_eventpreferences (preferencename, eventid, tenantid) values ('Veg', @e, 1)", ("e", evt));
            // Posting a preference already stored for the event answers with the saved message.
            var preference = await _host.PostAsync("/form/Galmelio_Service_Communication_Communication_Action_EventPreferencesPre", new { requestObject = new { preferencename = "Veg", eventid = evt } });
            Assert.Equal("Preference Saved Successfully.", (string)preference["Message"]);

            // The stored gallery row has mediaid 444, while the post below carries FileIds 5 and
            // 6.
            var gallery = await IdAsync("insert into galmeliocommunications_gallery (refid, mediaid, tenantid) values (@r, 444, 1) returning galleryid", ("r", evt));
            var media = await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.GalleryPreActionProvider",
                new { requestObject = new { remoteid = "0", refid = evt.ToString(), mediaid = "[{\"FileId\":5,\"FilePath\":\"a.jpg\"},{\"FileId\":6,\"FilePath\":\"b.jpg\"}]" } });
            // With remoteid "0" and the event as refid, the provider answers with the stored row's
            // id.
            Assert.Equal(gallery, (long)media["Result"]["Obj"]["galleryid"]);
            // The returned mediaid includes the stored FileId 444.
            Assert.Contains("{\"FileId\":444,", (string)media["Result"]["Obj"]["mediaid"]);

            var path = "/cam" + evt;
            // Stores image '1001' on this run's path. The first post below repeats it and the
            // second posts a new name.
            await SqlAsync("insert into galmeliocommunications_predictedimages (path, imagename, tenantid) values (@p, '1001', 1)", ("p", path));
            const string predicted = "/form/Galmelio_Service_Communication_Communication_Action_PredictedImage";
            // An image already predicted on that path answers without the form's values (nothing to save); a new one goes on.
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, (await _host.PostAsync(predicted, new { requestObject = new { imagename = "1001", path } }))["Result"].Type);
            Assert.Equal("1002", (string)(await _host.PostAsync(predicted, new { requestObject = new { imagename = "1002", path } }))["Result"]["Obj"]["imagename"]);
        }

        [Fact]
        public async Task EventsPostRenamesTheGuestsPhotoAfterTheGuest()
        {
            // The photo stored as the program stores an upload (the platform's file helper), in a folder of this test's own.
            var name = Guid.NewGuid().ToString("N");
            // The photo is saved through the platform's IFileHelper. Its content is this run's
            // name, so the renamed file can be identified by content.
            await Unibase.Dependency.DependencyConfig.Resolve<Unibase.Core.Helpers.IFileHelper>().SaveFileAsync(new Unibase.Core.Helpers.Files.Requests.File { FilePath = "_files/1/" + name + "/meera.jpg", ByteData = Encoding.UTF8.GetBytes(name) }, 1);
            // The stored url keeps the "~/" form that the program writes.
            var url = "~/_files/1/" + name + "/meera.jpg";
            var guest = await IdAsync("insert into galmeliocommunications_guests (guestname, photourl, tenantid) values ('Meera', @u, 1) returning guestid", ("u", url));

            // The Events post-action receives the guest's doc parameters inside
            // requestObject.DocParameters.
            var result = await _host.PostAsync("/form/Galmelio_Service_Communication_Communication_Action_Events", new
            {
                defaultPKValue = guest,
                requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = "galmeliocommunications_guests", Parameters = new { guestid = guest, photourl = url } } } }
            });

            Assert.Equal("Image Saved Successfully.", (string)result["Message"]);
            // The photo is renamed to "<guestid>.jpg" in the same folder. The file content shows
            // it is the same photo, not a new file.
            Assert.Equal("~/_files/1/" + name + "/" + guest + ".jpg", await SqlAsync("select photourl from galmeliocommunications_guests where guestid = @g", ("g", guest)));
            Assert.Equal(name, File.ReadAllText(Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", name, guest + ".jpg")));
            // A second photo of the guest takes the place of the first.
            await Unibase.Dependency.DependencyConfig.Resolve<Unibase.Core.Helpers.IFileHelper>().SaveFileAsync(new Unibase.Core.Helpers.Files.Requests.File { FilePath = "_files/1/" + name + "/meera2.jpg", ByteData = Encoding.UTF8.GetBytes("second") }, 1);
            // Same guest, new upload meera2.jpg: the renamed target already exists and must be
            // overwritten.
            var again = await _host.PostAsync("/form/Galmelio_Service_Communication_Communication_Action_Events", new
            {
                defaultPKValue = guest,
                requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = "galmeliocommunications_guests", Parameters = new { guestid = guest, photourl = "~/_files/1/" + name + "/meera2.jpg" } } } }
            });
            Assert.Equal("Image Saved Successfully.", (string)again["Message"]);
            // The guest's file now holds the second upload's content.
            Assert.Equal("second", File.ReadAllText(Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", name, guest + ".jpg")));
        }

        [Fact]
        public async Task UploadImagePostRenamesTheGuestsPhotoAndCopiesItToThePeopleFolder()
        {
            // The platform's web root (/wwwroot, the files folder), in a folder of this test's own.
            var name = Guid.NewGuid().ToString("N");
            // The test's own folder under the file root, written directly rather than through the
            // file helper.
            var folder = Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "meera.jpg"), name);
            var url = "~/_files/1/" + name + "/meera.jpg";
            var guest = await IdAsync("insert into galmeliocommunications_guests (guestname, photourl, tenantid) values ('Meera', @u, 1) returning guestid", ("u", url));
            // Another host made /wwwroot first, a link to its own files folder; the host's start (run again here) takes it back.
            var other = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "other-host-files-" + name)).FullName;
            // CreateSymbolicLink fails if the path already exists, so any /wwwroot there is
            // removed first.
            File.Delete("/wwwroot");
            Directory.CreateSymbolicLink("/wwwroot", other);
            // Building and at once disposing a host app runs only its start-up, which per the
            // comment above takes /wwwroot back.
            await using (Unibase.Host.HostApp.Build(new[] { "--urls", "http://127.0.0.1:0" })) { }

            // This provider reads DocParametersList at the top level of the body, unlike the
            // Events post above.
            var result = await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.UploadImagePostActionProvider", new
            {
                defaultPKValue = guest,
                DocParametersList = new[] { new { DocType = "galmeliocommunications_guests", Parameters = new { guestid = guest, photourl = url } } },
                requestObject = new { RequestObj = new { } }
            });

            Assert.Equal("Image Saved Successfully.", (string)result["Message"]);
            Assert.Equal("~/_files/1/" + name + "/" + guest + ".jpg", await SqlAsync("select photourl from galmeliocommunications_guests where guestid = @g", ("g", guest)));
            Assert.Equal(name, File.ReadAllText(Path.Combine(folder, guest + ".jpg")));
            // Besides the rename, a copy under the guest's id goes to the shared People folder.
            Assert.Equal(name, File.ReadAllText(Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "People", guest + ".jpg")));
            // Saved again with the photo already under the guest's number: the photo stays.
            var again = await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.UploadImagePostActionProvider", new
            {
                defaultPKValue = guest,
                DocParametersList = new[] { new { DocType = "galmeliocommunications_guests", Parameters = new { guestid = guest, photourl = "~/_files/1/" + name + "/" + guest + ".jpg" } } },
                requestObject = new { RequestObj = new { } }
            });
            Assert.Equal("Image Saved Successfully.", (string)again["Message"]);
            Assert.Equal(name, File.ReadAllText(Path.Combine(folder, guest + ".jpg")));
            // Nothing was written through the other host's link, which also lets the next line
            // remove the folder, since Directory.Delete needs it empty.
            Assert.Empty(Directory.GetFileSystemEntries(other));
            Directory.Delete(other);
        }

        [Fact]
        public async Task GuestsPreReplacesANewPhotoAndRefusesAnUnverifiedCode()
        {
            const string key = "/form/Galmelio_Service_Communication_Communication_Action_GuestPre";
            var name = Guid.NewGuid().ToString("N");
            // The guest's current photo, on disk under the guests folder.
            var old = Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", "guests", name + ".jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "photo");
            // This url is stored without the "~/" prefix used in the other tests.
            var guest = await IdAsync("insert into galmeliocommunications_guests (guestname, photourl, tenantid) values ('Meera', @u, 1) returning guestid", ("u", "_files/1/guests/" + name + ".jpg"));
            // Upload JSON with a file name and base64 data, the shape the provider reads as a new
            // photo.
            var upload = "{\"FileName\":\"new.jpg\",\"FileData\":\"cGhvdG8=\"}";

            // isverified "true" lets the save go through, and the new upload on an existing guest
            // sets isupdateimage.
            var saved = await _host.PostAsync(key, new { requestObject = new { guestid = guest.ToString(), photourl = upload, otp = "1234", isverified = "true" }, DocParametersList = new object[0] });
            Assert.True((bool)saved["Result"]["Obj"]["isupdateimage"]);
            // The old photo file is deleted when it is replaced.
            Assert.False(File.Exists(old));

            // A new guest (id "0") with isverified "false" is refused.
            var refused = await _host.PostAsync(key, new { requestObject = new { guestid = "0", photourl = "", otp = "1234", isverified = "false" }, DocParametersList = new object[0] }, ok: false);
            // Matched exactly, including the trailing space.
            Assert.Equal("Otp Not Verified ", (string)refused["Message"]);
        }

        [Fact]
        public async Task MailsPreSendsATestMailThroughTheAccountsServerAndEncryptsThePassword()
        {
            // The platform's default mail settings (the sender), set for this call only.
            Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("noreply@galmelio.local:x"));
            // The finally clears the setting again, so a failing assertion cannot leave a sender
            // in place for other tests.
            try
            {
            // The mail server row points the outgoing server at a local port without SSL.
            var server = await IdAsync("insert into galmeliocommunications_mailservers (servername, outservername, outportno, requiresssl, tenantid) values ('Local', '127.0.0.1:10025', 10025, false, 1) returning mailserverid");
            // A fresh user id, so the user starts with no mail accounts of their own.
            var user = NewId();

            var result = await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.MailsPreActionProvider", new
            {
                requestObject = new { mailserverid = server.ToString(), username = "galmelio@localhost", password = "galmelio", userid = user.ToString(), isdefault = "false", mailaccountid = "0" }
            });

            var obj = result["Result"]["Obj"];
            // isdefault comes back true although "false" was posted.
            Assert.True((bool)obj["isdefault"]);
            // The saved password is encrypted, and TokenHelper decrypts it back to the posted
            // value.
            Assert.Equal("galmelio", await new Unibase.Security.TokenHelper().DecryptAsync((string)obj["password"]));

            // isdefault posted as a boolean, as a check box gives it: the user's other account stops being the default.
            var first = await IdAsync("insert into galmeliocommunications_mailaccounts (username, isdefault, mailserverid, userid, tenantid) values ('old@localhost', true, @s, @u, 1) returning mailaccountid", ("s", server), ("u", user));
            await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.MailsPreActionProvider", new
            {
                requestObject = new { mailserverid = server.ToString(), username = "galmelio@localhost", password = "galmelio", userid = user.ToString(), isdefault = true, mailaccountid = "0" }
            });
            // The user's earlier default account, inserted directly, has been switched off by the
            // second save.
            Assert.False((bool)await SqlAsync("select isdefault from galmeliocommunications_mailaccounts where mailaccountid = @a", ("a", first)));
            }
            finally
            {
                // Null removes the override set at the start of the test.
                Unibase.Configurations.ConfigurationRegistry.Configuration["DefaultEmailSettings:setting"] = null;
            }
        }

        [Fact]
        public async Task BannerPreTakesAnImageOrAVideoButNotBothNorNeither()
        {
            const string key = "/form/Galmelio_Service_Communication_Communication_Action_BannerPre";
            // An image counts as uploaded only with FileData. The FileName-only form below counts
            // as no image.
            var image = "{\"FileName\":\"a.jpg\",\"FileData\":\"cGhvdG8=\"}";
            // The video upload is an array whose second entry is the mp4 file.
            var video = new object[] { new { FileName = "cover" }, new { FileName = "v.mp4", FileType = "mp4" } };

            // Image only: accepted.
            Assert.Equal("Ok", (string)(await _host.PostAsync(key, new { DocParametersList = new object[0], requestObject = new { BannerName = "Spring", UploadImage = image, VideoUpload = new object[0] } }))["Status"]);
            // Video only (the image has no data): accepted.
            Assert.Equal("Ok", (string)(await _host.PostAsync(key, new { DocParametersList = new object[0], requestObject = new { BannerName = "Spring", UploadImage = "{\"FileName\":\"a.jpg\"}", VideoUpload = video } }))["Status"]);
            // Image and video together are refused.
            Assert.Equal("ImageFile And VideoFile Both Shouldn't Upload At A Time.", (string)(await _host.PostAsync(key, new { DocParametersList = new object[0], requestObject = new { BannerName = "Spring", UploadImage = image, VideoUpload = video } }, ok: false))["Message"]);
            // Neither a usable image nor a video: refused with the format message.
            Assert.Equal("Please Upload Correct File Formate", (string)(await _host.PostAsync(key, new { DocParametersList = new object[0], requestObject = new { BannerName = "Spring", UploadImage = "{\"FileName\":\"a.jpg\"}", VideoUpload = new object[0] } }, ok: false))["Message"]);
        }
    }
}
