/*
 * Posts the form of the SPOC pre-action provider for a contact and checks the fields it fills into
 * the returned object. It fills the location from the contact row and the customer and balance
 * statement numbers from their series. It also fills the first phone and e-mail, the user named by
 * the poster's DefaultManager setting, and a JSON summary. Both series are deleted by name before
 * seeding, so the provider can only find the rows made here.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 Alremex_SpocPreActionProvider through the host: a new customer's form gets its location,
    /// customer and balance statement numbers, first phone and e-mail, approval manager and summary.</summary>
    [Collection("host")]
    public class AlremexSpocTests
    {
        /// <summary>
        /// The form route names the provider by its full type name.
        /// </summary>
        private const string Path = "/form/Galmelio.CRM.Contacts.ActionProviders.Alremex_SpocPreActionProvider";
        private readonly HostFixture _host;

        public AlremexSpocTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task ANewCustomerGetsItsNumbersManagerAndSummary()
        {
            // manager is user + 1, so the two ids differ; the setting below maps the posting
            // user's id to the manager's user name.
            var user = NewId();
            var manager = user + 1;
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, locationid, statusid, tenantid) values ('Ravi Rao', 31, 1, 1) returning contactid");
            await SqlAsync("delete from unibase_series where seriesname in ('Customer No', 'Balance Statement No')");
            // The next customer number is built from prefix CU, next number 12 and padding 4,
            // giving CU0012; the stored currentdocno, CU0011, stays untouched, as checked below.
            var customerSeries = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, currentdocno, tenantid) values ('Customer No', 'CU', 12, 4, 'CU0011', 1) returning seriesid");
            // The stored number 2026/0005 has a year part, and the expected result is 2026/AL5:
            // the year is kept and the number 5 follows AL unpadded, so nextnumber 6 is not what
            // gets used.
            var balanceSeries = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, currentdocno, tenantid) values ('Balance Statement No', 'BS', 6, 4, '2026/0005', 1) returning seriesid");
            var docType = await IdAsync("insert into unibase_doctypes (doctypename, tablename, tenantid) values ('galmeliocrm_customers', 'galmeliocrm_customers', 1) returning doctypeid");
            // The aliases custno and bsno, not the column names, are the keys the result object
            // uses.
            await SqlAsync("insert into unibase_docproperties (doctypeid, docpropertyname, alias, tenantid) values (@d, 'customerno', 'custno', 1), (@d, 'balancestatementno', 'bsno', 1)", ("d", docType));
            await SqlAsync("insert into unibasecmn_users (userid, username, tenantid) values (@m, @n, 1)", ("m", manager), ("n", "mgr" + manager));
            // The setting is keyed by the posting user's id as text and holds the manager's user
            // name, which the provider resolves to the manager's user id.
            await SqlAsync("insert into unibase_settings (refguid, settingname, settingvalue, tenantid) values (@u, 'DefaultManager', @n, 1)", ("u", user.ToString()), ("n", "mgr" + manager));

            var body = new
            {
                idValue = contact,
                defaultPKValue = 88,
                requestObject = new
                {
                    contactname = "Ravi Rao", contacttypeid = 1, title = "Mr", initial = "A", firstname = "Ravi", middlename = "K", lastname = "Rao", address = "MG Road",
                    contactnumbers = new[] { new { phonenumber = "9800000001" } }, contactemails = new[] { new { emailaddress = "ravi@example.com" } }
                }
            };
            // user: makes the request come from that user, which is the id the DefaultManager
            // setting is keyed by.
            var result = await _host.PostAsync(Path, body, user: user);

            var obj = result["Result"]["Obj"];
            Assert.Equal(31L, (long)obj["locationid"]);
            Assert.Equal("CU0012", (string)obj["custno"]);
            Assert.Equal("2026/AL5", (string)obj["bsno"]);
            Assert.Equal("9800000001", (string)obj["phoneno"]);
            Assert.Equal("ravi@example.com", (string)obj["emailid"]);
            Assert.Equal(manager, (long)obj["userspocname"]);
            var summary = JObject.Parse((string)obj["jsondata"]);
            // The summary name joins title, initial, first, middle and last name with single
            // spaces.
            Assert.Equal("Mr A Ravi K Rao", (string)summary["Name"]);
            Assert.Equal("CU0012", (string)summary["CustomerNo"]);
            Assert.Equal(contact, (long)summary["ContactId"]);
            // CustomerId in the summary is the posted defaultPKValue, 88.
            Assert.Equal(88L, (long)summary["CustomerId"]);
            // The balance series stores the number it just handed out, while the customer series
            // is left as it was.
            Assert.Equal("2026/AL5", (string)await SqlAsync("select currentdocno from unibase_series where seriesid = @s", ("s", balanceSeries)));
            Assert.Equal("CU0011", (string)await SqlAsync("select currentdocno from unibase_series where seriesid = @s", ("s", customerSeries)));

            // the next customer reads the number stored back, and one stored without a year as it is
            Assert.Equal("2026/AL5", (string)(await _host.PostAsync(Path, body, user: user))["Result"]["Obj"]["bsno"]);
            // A stored number without a year part comes back unchanged on the next call.
            await SqlAsync("update unibase_series set currentdocno = 'AL-00000001' where seriesid = @s", ("s", balanceSeries));
            Assert.Equal("AL-00000001", (string)(await _host.PostAsync(Path, body, user: user))["Result"]["Obj"]["bsno"]);
        }

        /// <summary>
        /// With both series gone, the provider still returns an object carrying the contact's
        /// locationid, 44, but sets no custno and no jsondata.
        /// </summary>
        [Fact]
        public async Task WithoutTheSeriesTheFormKeepsOnlyItsLocation()
        {
            await SqlAsync("delete from unibase_series where seriesname in ('Customer No', 'Balance Statement No')");
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, locationid, statusid, tenantid) values ('Nobody', 44, 1, 1) returning contactid");

            var result = await _host.PostAsync(Path, new { idValue = contact, requestObject = new { contactname = "Nobody" } }, user: NewId());

            // Passing the whole reply as the message shows what came back if the result is not an
            // object.
            Assert.True(result["Result"].Type == JTokenType.Object, result.ToString());
            var obj = (JObject)result["Result"]["Obj"];
            Assert.Equal(44L, (long)obj["locationid"]);
            Assert.Null(obj["custno"]);
            Assert.Null(obj["jsondata"]);
        }
    }
}
