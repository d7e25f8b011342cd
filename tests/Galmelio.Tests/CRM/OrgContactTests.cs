using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 org contacts (OrgContactManager) and the organization autocomplete through the host.</summary>
    [Collection("host")]
    public class OrgContactTests
    {
        private readonly HostFixture _host;

        public OrgContactTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task AnOrgContactIsReadByIdAndByItsNames()
        {
            var (org, person) = (NewId(), NewId());
            var (orgName, personName) = ("Acme " + Guid.NewGuid().ToString("N"), "Bravo " + Guid.NewGuid().ToString("N"));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@o, @on, 1, 1), (@p, @pn, 1, 1)", ("o", org), ("on", orgName), ("p", person), ("pn", personName));
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, statusid, tenantid) values (@p, @pn, @u, 1, 1)", ("p", person), ("pn", personName), ("u", "U" + person));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, statusid, tenantid) values (@o, 1, 1, 1)", ("o", org));
            await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, orgid, contactid, statusid, tenantid) values (@p, @o, @p, 1, 1)", ("p", person), ("o", org));

            var byId = await _host.GetAsync($"/select/galmelio/crm/orgcontacts/getorgcontact?orgcontactid={person}");
            var byNames = await _host.GetAsync($"/select/galmelio/crm/orgcontacts/getorgcontactbyorgcontactname?orgcontactname={personName}&organizationame={orgName}");

            Assert.Equal(orgName + " - " + personName, (string)byId["Result"]["OrgContactName"]);
            Assert.Equal(orgName, (string)byId["Result"]["OrganizationName"]);
            Assert.Equal(person, (long)byNames["Result"]["OrgContactId"]);
        }

        [Fact]
        public async Task AutoOrganizationOffersTheOrganizationsNamedLikeTheTermOrSaysNoneIsFound()
        {
            var org = NewId();
            var token = Guid.NewGuid().ToString("N");
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@o, @n, 1, 1)", ("o", org), ("n", "Acme " + token + " Ltd"));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, statusid, tenantid) values (@o, 1, 1, 1)", ("o", org));

            var found = await _host.GetAsync($"/select/galmelio/crm/organization/autoorganization?term={token}&authtoken=");
            var none = await _host.GetAsync($"/select/galmelio/crm/organization/autoorganization?term=No{token}&authtoken=");

            var option = Assert.Single((Newtonsoft.Json.Linq.JArray)found["Result"]);
            Assert.Equal(org.ToString(), (string)option["Value"]);
            Assert.Equal("Acme " + token + " Ltd", (string)option["Label"]);
            Assert.Equal("Organization not found", (string)Assert.Single((Newtonsoft.Json.Linq.JArray)none["Result"])["Label"]);
        }
    }
}
