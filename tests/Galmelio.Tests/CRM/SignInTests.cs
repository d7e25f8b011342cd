/*
 * Seeds a user, a company with a GSTIN and a branch of that company through direct SQL, then posts
 * changebranch as that user and checks the settings the host answers with. SignInAsync is the
 * shared setup, and the first fact calls it twice, once with a SAP code and once without. The
 * other two facts stand alone. One calls a route as a user id the test seeds nothing for. The
 * other posts a rename form that names no organization and reads the contact back unchanged.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>The sign-in hooks of 032 (CrmStartupProvider: branch, company, GSTIN) and 005 (CalbetraStartupProvider:
    /// the user's SAP code), read back from the identity that changebranch answers; 005's
    /// customer rename with no customer named.</summary>
    [Collection("host")]
    public class SignInTests
    {
        /// <summary>
        /// The one fixture shared by every class in the "host" collection, handed in by xUnit
        /// through the constructor.
        /// </summary>
        private readonly HostFixture _host;

        public SignInTests(HostFixture host) { _host = host; }

        /// <summary>A user (its contact carrying the SAP code cin) with a branch of a company with a GSTIN; the identity's settings.</summary>
        private async Task<JToken> SignInAsync(string cin)
        {
            // The user id is reused as the employee id, the unibase user id, and both contactid
            // and userid of the user's own contact inserted last.
            var user = NewId();
            // The company id keys the companies row, the company's contact and its GSTIN row, so
            // the GSTIN reaches the company through its contactid.
            var company = NewId();
            var stage = await StageAsync(1, "Active");
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, installedappid, tenantid) values (@u, 'User', @s, 41, 1)", ("u", user), ("s", stage));
            await SqlAsync("insert into unibasecmn_users (userid, unibaseid, tenantid) values (@u, @g, 1)", ("u", user), ("g", "u" + user));
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname, shortcode) values (@c, 'Galmelio India', 'GIP')", ("c", company));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@c, 'Galmelio India', 1, 1)", ("c", company));
            await SqlAsync("insert into galmeliocrm_gstindetails (contactid, gstinno, tenantid) values (@c, '29ABCDE1234F1Z5', 1)", ("c", company));
            // Country, state, district and city are chained through their returned ids, so the
            // branch address sits under a full place hierarchy.
            var country = await IdAsync("insert into galmeliocrm_countries (countryname, tenantid) values ('India', 1) returning countryid");
            var state = await IdAsync("insert into galmeliocrm_states (statename, countryid, tenantid) values ('Karnataka', @c, 1) returning stateid", ("c", country));
            var district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid) values ('Bangalore Urban', @s, 1) returning districtid", ("s", state));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid, tenantid) values ('Bangalore', @d, 1) returning cityid", ("d", district));
            // The branch is an address of the company contact. Its contactaddressid becomes the
            // branchid below, and its name and zip code are what branchname and branchpincode are
            // checked against.
            var branch = await IdAsync("insert into galmeliocrm_contactaddress (contactid, aliasname, addressname, zipcode, cityid, statusid, tenantid) values (@c, 'Bangalore HO', 'Bangalore HO', '560001', @city, 1, 1) returning contactaddressid",
                ("c", company), ("city", city));
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, shortcode, branchtypeid, statusid, tenantid) values (@b, @c, 'HO', 2, 1, 1)", ("b", branch), ("c", company));
            // The user's contact comes last because it names the branch as its default. cin is
            // stored as given, so a null leaves the SAP code empty.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, cin, defaultbranchid, userid, statusid, tenantid) values (@u, 'User', @cin, @b, @u, 1, 1)",
                ("u", user), ("cin", cin), ("b", branch));
            // Changing to the seeded branch as this user yields the identity, and only its
            // Settings object is returned.
            var result = await _host.PostAsync($"/action/galmelio/crm/companies/changebranch?branchid={branch}&partitionid=0", user: user);
            return result["Result"]["Settings"];
        }

        [Fact]
        public async Task SignInCarriesTheBranchCompanyGstinAndTheUsersSapCode()
        {
            var settings = await SignInAsync("SAP-0007");
            // Each expected value was seeded above. They are the company contact's GSTIN, the
            // branch address name, the branch shortcode 'HO' rather than the company's 'GIP', the
            // zip code and the cin passed in.
            Assert.Equal("29ABCDE1234F1Z5", (string)settings["gstinno"]);
            Assert.Equal("Bangalore HO", (string)settings["branchname"]);
            Assert.Equal("HO", (string)settings["branchcode"]);
            Assert.Equal("560001", (string)settings["branchpincode"]);
            Assert.Equal("SAP-0007", (string)settings["sapcin"]);
            // A user with no theme of its own (nor of a role) takes its company's: the roles read's filter stays its own.
            Assert.True((bool)settings["themeobj"]["IsUserRole"]);

            // A user with no SAP code signs in all the same, without the setting.
            Assert.Null((await SignInAsync(null))["sapcin"]);
        }

        [Fact]
        public async Task AUserWithoutAContactStillSignsIn()
        {
            // The fact has no assertion, so it fails only if this call throws.
            await _host.GetAsync("/select/galmelio/crm/routes/getroutesbyemployeeid?employeeid=1", NewId());
        }

        [Fact]
        public async Task RenamingACustomerWithNoCustomerNamedChangesNoContact()
        {
            // The contact's id comes back from the insert, so only that row is read afterwards.
            var org = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Kept', 1) returning contactid");
            // The request carries a new name but an empty organizationid. Its answer is not
            // inspected; only the row is checked afterwards.
            await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_SprlcPreAction", new { requestObject = new { orgname = "Changed", organizationid = "" } }, ok: false);
            Assert.Equal("Kept", (string)await SqlAsync("select contactname from galmeliocrm_contacts where contactid = @c", ("c", org)));
        }
    }
}
