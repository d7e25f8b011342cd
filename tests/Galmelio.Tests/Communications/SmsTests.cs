/*
 * Exercises the SMS routes of the running host end to end. Each test writes its own rows straight
 * into the database through the static HostFixture helpers, calls a route through the shared
 * fixture, and checks the answer or the rows the route left behind. SenderAsync builds a fresh
 * provider and sender pair with unique names, so a route can be pointed at that pair and its
 * results told apart from other tests' rows. Message bodies built from a Guid do the same for the
 * SMS rows that sending writes, which keeps counts exact on a shared database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Communications
{
    /// <summary>016 SMS through the host: sending to several contacts, the senders and providers, the SMS of a rule
    /// action, the SMS data list and the SMS detail widget.</summary>
    [Collection("host")]
    public class SmsTests
    {
        /// <summary>
        /// Shared with every other class in the host collection. xUnit gives all classes of one
        /// collection the same fixture instance and runs them one after another.
        /// </summary>
        private readonly HostFixture _host;

        public SmsTests(HostFixture host) { _host = host; }

        /// <summary>A sender of a new provider whose URL is the outside services' SMS gateway.</summary>
        private async Task<(long Provider, long Sender, string Name)> SenderAsync(bool isDefault)
        {
            // A ten-character slice of a fresh Guid keeps the sender and provider names unique, so
            // the autocomplete lookups by name find exactly one row.
            var name = "S" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // The sender's password column gets the output of TokenHelper.EncryptAsync rather than
            // the plain text.
            var password = await new Unibase.Security.TokenHelper().EncryptAsync("secret");
            // The outgoing URL points at the outside services' /sms route and carries the
            // {{mobileno}} and {{message}} placeholders. The provider name is the sender name
            // prefixed with P, which the senders test relies on.
            var provider = await IdAsync("insert into galmeliocommunications_smsproviders (smsprovidername, outgoingurl, tenantid) values (@n, @u, 1) returning smsproviderid",
                ("n", "P" + name), ("u", _host.Services.BaseAddress.ToString().TrimEnd('/') + "/sms?to={{mobileno}}&text={{message}}"));
            // The same unique name fills both smssendername and name. isDefault is passed through
            // so a caller can make this the default sender.
            var sender = await IdAsync("insert into galmeliocommunications_smssenders (smssendername, name, smsproviderid, username, password, apikey, isdefault, tenantid) values (@n, @n, @p, 'acme', @w, 'k1', @d, 1) returning smssenderid",
                ("n", name), ("p", provider), ("w", password), ("d", isDefault));
            return (provider, sender, name);
        }

        [Fact]
        public async Task SaveSmsSavesOneSmsForEachContactToItsDefaultNumber()
        {
            // This sender is not made default, so the SMS rows can reach this provider only
            // through the SmsSenderId posted below.
            var (provider, sender, name) = await SenderAsync(false);
            var asha = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Asha', 1) returning contactid");
            var ravi = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Ravi', 1) returning contactid");
            // Each contact gets one number, which is then set as its defaultnumberid. That default
            // is the number the send route must use.
            foreach (var (contact, phone) in new[] { (asha, "9000000007"), (ravi, "9000000008") })
            {
                var number = await IdAsync("insert into galmeliocrm_contactnumbers (contactid, phonenumber, tenantid) values (@c, @p, 1) returning contactnumberid", ("c", contact), ("p", phone));
                await SqlAsync("update galmeliocrm_contacts set defaultnumberid = @n where contactid = @c", ("n", number), ("c", contact));
            }
            // A Guid in the body makes every row this test writes findable by body alone.
            var body = "Ticket " + Guid.NewGuid().ToString("N");

            // One post names two contacts, so one SMS row per contact is expected.
            var result = await _host.PostAsync("/action/galmelio/sms/communications/savesms", new { SmsSenderId = sender, ToUserId = new[] { asha, ravi }, SmsBody = body });

            Assert.Equal("Sent", (string)result["Message"]);
            // Exactly 2 rows carry this body, both tied to this sender and to its provider.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliocommuncations_sms where smsbody = @b and smssenderid = @s and smsproviderid = @p", ("b", body), ("s", sender), ("p", provider)));
            // Ravi's row holds Ravi's own default number, so each row takes its own contact's
            // number rather than a shared one.
            Assert.Equal("9000000008", await SqlAsync("select tophonenumber from galmeliocommuncations_sms where smsbody = @b and touserid = @u", ("b", body), ("u", ravi)));
            // The sender's name is copied onto each SMS row.
            Assert.Equal(name, await SqlAsync("select sendername from galmeliocommuncations_sms where smsbody = @b and touserid = @u", ("b", body), ("u", asha)));
            // A delivery report that begins with MsgID: shows a reply was recorded for the send.
            Assert.StartsWith("MsgID:", (string)await SqlAsync("select deliveryreport from galmeliocommuncations_sms where smsbody = @b and touserid = @u", ("b", body), ("u", asha)));

            // A contact without a number between two that have one gets no SMS, not the number before it, and the answer tells of it.
            var nobody = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Nobody', 1) returning contactid");
            // Nobody sits between two contacts that have numbers. The call is made with ok: false,
            // and its answer is read for the message.
            var failed = await _host.PostAsync("/action/galmelio/sms/communications/savesms", new { SmsSenderId = sender, ToUserId = new[] { asha, nobody, ravi }, SmsBody = body + " again" }, ok: false);
            Assert.Equal("PhoneNumber is not add To Contact", (string)failed["Message"]);
            // Null means no row was written for Nobody with this body.
            Assert.Null(await SqlAsync("select tophonenumber from galmeliocommuncations_sms where smsbody = @b and touserid = @u", ("b", body + " again"), ("u", nobody)));
            // An SMS for later keeps its send date.
            await _host.PostAsync("/action/galmelio/sms/communications/savesms", new { SmsSenderId = sender, ToUserId = new[] { asha }, SmsBody = body + " later", SendDate = "2030-12-16T10:00:00" });
            // The posted SendDate string comes back as the same date and time.
            Assert.Equal(new DateTime(2030, 12, 16, 10, 0, 0), await SqlAsync("select senddate from galmeliocommuncations_sms where smsbody = @b", ("b", body + " later")));
            // A gateway that cannot be reached sends nothing: the answer is a failure.
            await SqlAsync("update galmeliocommunications_smsproviders set outgoingurl = 'http://127.0.0.1:9/sms?to={{mobileno}}&text={{message}}' where smsproviderid = @p", ("p", provider));
            // With the provider pointed at a local port where nothing answers, the answer to the
            // send carries the code Failed.
            Assert.Equal("Failed", (string)(await _host.PostAsync("/action/galmelio/sms/communications/savesms", new { SmsSenderId = sender, ToUserId = new[] { asha }, SmsBody = body + " lost" }, ok: false))["Code"]);

            // The SMS data list reads the same rows (its query names the table galmeliocommunication_sms).
            var list = (JArray)await _host.PostAsync("/provider/SmsDataListProvider/GetData", new { });
            // Of all rows the list returns, exactly 2 carry the first body. The again, later and
            // lost bodies differ, so those rows are not counted.
            Assert.Equal(2, list.Count(r => (string)r["smsbody"] == body));
        }

        [Fact]
        public async Task SendersAndProvidersReadOneTheDefaultAndByName()
        {
            // This sender is made default so the default-sender route has one to return. The check
            // reads only IsDefault, because other defaults may exist.
            var (provider, sender, name) = await SenderAsync(true);

            // One sender read by id also brings back its provider's name.
            var one = await _host.GetAsync($"/select/galmelio/communications/sms/getsmssender?smssenderid={sender}");
            Assert.Equal(name, (string)one["Result"]["SmsSenderName"]);
            Assert.Equal("P" + name, (string)one["Result"]["SmsProviderName"]);
            Assert.True((bool)(await _host.GetAsync("/select/galmelio/communications/sms/defaultsmssender"))["Result"]["IsDefault"]);
            // The unique name as term, filtered by provider, leaves a single option whose Value is
            // the sender id as text.
            var senders = await _host.GetAsync($"/select/galmelio/communications/sms/SmsSenderAutocomplete?smsproviderid={provider}&term={name}");
            Assert.Equal(sender.ToString(), (string)senders["Result"].Single()["Value"]);
            // The provider name is P plus the sender name, so this term matches only this
            // provider.
            var providers = await _host.GetAsync($"/select/galmelio/communications/sms/SmsProvidersAutocomplete?term=P{name}");
            Assert.Equal(provider.ToString(), (string)providers["Result"].Single()["Value"]);
        }

        [Fact]
        public async Task SmsOfARuleActionAreReadByItsExecutedActionId()
        {
            // A Guid in the executed action id keeps the two matching rows apart from rows of
            // other runs.
            var action = "EA-" + Guid.NewGuid().ToString("N");
            // Two rows share the action id and a third carries another id, which the route must
            // leave out.
            await SqlAsync("insert into galmeliocommuncations_sms (smsid, smsbody, executedactionid, tenantid, statusid) values (@a, 'Hello A', @e, 1, 1), (@b, 'Hello B', @e, 1, 1), (@c, 'Other', 'EA-other', 1, 1)",
                ("a", Guid.NewGuid().ToString()), ("b", Guid.NewGuid().ToString()), ("c", Guid.NewGuid().ToString()), ("e", action));

            var result = await _host.GetAsync($"/select/galmelio/communications/sms/getsmsbyexecutedactionid?executedactionid={action}");

            // The bodies are sorted before comparing, so the order the route returns them in does
            // not matter.
            Assert.Equal(new[] { "Hello A", "Hello B" }, result["Result"].Select(r => (string)r["SmsBody"]).OrderBy(s => s));
        }

        [Fact]
        public async Task SmsDetailWidgetShowsTheSmsBodyAlsoByItsFullClassName()
        {
            // Two widget classes share the short name SmsDetailWidgetProvider: the second is reached by its full name.
            var properties = await _host.PostAsync("/provider/" + typeof(Galmelio.Communications.Providers.WidgetProviders.Sms.SmsDetailWidgetProvider).FullName + "/DetailWidgetProperties", new { });

            // The widget gives a single property, and its value is the {{SmsBody}} placeholder.
            Assert.Equal("Sms Body", (string)properties.Single()["Label"]);
            Assert.Equal("{{SmsBody}}", (string)properties.Single()["Value"]);
        }
    }
}
