using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.CRM
{
    /// <summary>Companies (011) and Visitors (019) through the host.</summary>
    [Collection("host")]
    public class CrmTests
    {
        private readonly HostFixture _host;

        public CrmTests(HostFixture host) { _host = host; }

        private static async Task<long> Id(string sql, params (string, object)[] p) => Convert.ToInt64(await HostFixture.SqlAsync(sql, p));

        private static long NewPerson() => Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        private static Task<long> NewLobAsync(string name, int active) =>
            Id("insert into galmeliocmn_lobs (lobname, shortcode, isactive, statusid, tenantid) values (@n, 'L', @a, 1, 1) returning lobid", ("n", name), ("a", active));

        [Fact]
        public async Task GetLobByLobIdGivesTheLine()
        {
            var name = "Lob " + Guid.NewGuid();
            var id = await NewLobAsync(name, 1);

            var result = await _host.PostAsync($"/select/galmelio/crm/lobs/getlobbylobid?lobid={id}");

            Assert.Equal(id, (long)result["Result"]["LobId"]);
            Assert.Equal(name, (string)result["Result"]["LobName"]);
        }

        [Fact]
        public async Task GetActiveLobsLeavesOutInactiveLines()
        {
            var active = await NewLobAsync("Active " + Guid.NewGuid(), 1);
            var inactive = await NewLobAsync("Inactive " + Guid.NewGuid(), 0);

            var ids = (await _host.PostAsync("/select/galmelio/crm/lobs/getactivelobs"))["Result"].Select(l => (long)l["LobId"]).ToList();

            Assert.Contains(active, ids);
            Assert.DoesNotContain(inactive, ids);
        }

        /// <summary>A visitor (with number, e-mail and host) in a stage of the given reference status; gives its code.</summary>
        private static async Task<string> NewVisitorAsync(int refStatus, string name)
        {
            var code = Guid.NewGuid().ToString("N").Substring(0, 10);
            var host = await Id("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@c, 'Host', 1, 1) returning contactid", ("c", NewPerson()));
            await HostFixture.SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, lastname, tenantid) values (@e, 'Host', 'One', 1)", ("e", host));
            var city = await Id("insert into galmeliocrm_cities (cityname, tenantid) values ('Pune', 1) returning cityid");
            var stage = await Id("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (@s, 'Visit') returning stagestatusid) " +
                "insert into unibase_stages (stagename, refstatusid, stagestatusid, tenantid) select 'Visit', @s, stagestatusid, 1 from ss returning stageid", ("s", refStatus));
            var visitor = await Id("insert into galmeliocrm_visitors (code, fullname, purposeofvisit, employeeid, cityid, stageid, checkindate, createddate, statusid, tenantid) " +
                "values (@c, @n, 2, @e, @city, @s, now(), now(), 1, 1) returning visitorid", ("c", code), ("n", name), ("e", host), ("city", city), ("s", stage));
            await HostFixture.SqlAsync("insert into galmeliocrm_visitornumbers (visitorid, mobilenumber, tenantid) values (@v, '9000000000', 1)", ("v", visitor));
            await HostFixture.SqlAsync("insert into galmeliocrm_visitoremails (visitorid, emailid, tenantid) values (@v, 'visitor@example.com', 1)", ("v", visitor));
            return code;
        }

        [Fact]
        public async Task GetPreVisitorIdGivesTheVisitorWithHostAndCity()
        {
            var name = "Visitor " + Guid.NewGuid();
            var code = await NewVisitorAsync(1, name);

            var result = await _host.PostAsync($"/select/galmelio/crm/visitors/getprevisitorid?code={code}");

            var rows = JArray.Parse((string)result["Result"]);
            Assert.Equal(name, (string)rows[0]["fullname"]);
            Assert.Equal("Host", (string)rows[0]["contactname"]);
            Assert.Equal("Pune", (string)rows[0]["cityname"]);
        }

        [Fact]
        public async Task GetPreVisitorIdRefusesACheckedOutVisitor()
        {
            var code = await NewVisitorAsync(2, "Visitor " + Guid.NewGuid());

            var result = await _host.PostAsync($"/select/galmelio/crm/visitors/getprevisitorid?code={code}");

            Assert.Equal("417", (string)result["Code"]);
            Assert.Equal("you have been already checked out", (string)result["Message"]);
        }
    
        [Fact]
        public async Task ChangeBranchSignsInAgainWithTheNewBranch()
        {
            var user = NewPerson();
            await HostFixture.SqlAsync("insert into unibasecmn_users (userid, unibaseid, tenantid) values (@u, @g, 1)", ("u", user), ("g", "u" + user));
            await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, userid, statusid, tenantid) values (@u, 'Employee', 0, @u, 1, 1)", ("u", user));
            var stage = await Id("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (1, 'Active') returning stagestatusid) " +
                "insert into unibase_stages (stagename, refstatusid, stagestatusid, tenantid) select 'Active', 1, stagestatusid, 1 from ss returning stageid");
            await HostFixture.SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, installedappid, tenantid) values (@u, 'Employee', @s, 41, 1)", ("u", user), ("s", stage));
            var branch = NewPerson();

            var result = await _host.PostAsync($"/action/galmelio/crm/companies/changebranch?branchid={branch}&partitionid=3", user: user);

            Assert.Equal(branch, (long)result["Result"]["Settings"]["branchid"]);
            Assert.Equal(41, (long)result["Result"]["Settings"]["installedappid"]);
            Assert.Equal(branch, Convert.ToInt64(await HostFixture.SqlAsync("select defaultbranchid from galmeliocrm_contacts where contactid = @u", ("u", user))));
            Assert.Equal(3L, Convert.ToInt64(await HostFixture.SqlAsync("select defaultpartitionid from unibasecmn_users where userid = @u", ("u", user))));
        }
    
        [Fact]
        public async Task TcsContactsRefusesACompanyTheContactHasAlready()
        {
            var contact = NewPerson();
            var name = "Company " + Guid.NewGuid();
            var linked = await Id("insert into galmeliocrm_companies (companyname) values (@n) returning companyid", ("n", name));
            var other = await Id("insert into galmeliocrm_companies (companyname) values ('Other') returning companyid");
            await HostFixture.SqlAsync("insert into galmeliocrm_tcscontacts (contactid, companyid, statusid, tenantid) values (@c, @co, 1, 1)", ("c", contact), ("co", linked));

            var refused = await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_TcsContactsAction",
                new { defaultPKValue = contact, requestObject = new { contactid = contact, tcscontacts = new[] { new { companyid = linked } } } }, ok: false);
            var passed = await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_TcsContactsAction",
                new { defaultPKValue = contact, requestObject = new { contactid = contact, tcscontacts = new[] { new { companyid = other } } } });

            Assert.Equal(name + " Already Exists", (string)refused["Message"]);
            Assert.Equal("Success", (string)passed["Message"]);
        }
    
        [Fact]
        public async Task ChangeDefaultAddressMakesTheAddressTheContactsDefault()
        {
            var contact = NewPerson();
            await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultaddressid, statusid, tenantid) values (@c, 'Customer', 0, 1, 1)", ("c", contact));
            var city = await Id("insert into galmeliocrm_cities (cityname, tenantid) values ('Nagpur', 1) returning cityid");
            var address = await Id("insert into galmeliocrm_contactaddress (contactid, addressname, cityid, statusid, activestatus, tenantid) values (@c, 'Godown', @city, 2, 2, 1) returning contactaddressid",
                ("c", contact), ("city", city));

            await _host.PostAsync("/action/galmelio/crm/address/changedefaultaddress", new { ContactId = contact, ContactAddressId = address });
            var result = await _host.PostAsync($"/select/galmelio/crm/address/getdefaultaddressbycontactid?contactid={contact}");

            Assert.Equal(address, (long)result["Result"]["ContactAddressId"]);
            Assert.Equal("Nagpur", (string)result["Result"]["CityName"]);
            Assert.Equal(1, (int)result["Result"]["StatusId"]);
        }
    }
}
