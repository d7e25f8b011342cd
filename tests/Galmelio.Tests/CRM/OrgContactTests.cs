/*
 * Exercises the org contact and organization routes through the host. Select routes read by id, by
 * names, by lead or phone, and serve pickers; action routes unlock an organization, hand its
 * manager role to another employee, delete mapping lines and map users across tenants.
 * OrganizationAsync seeds one customer organization with fresh ids, and most organization tests
 * build on it. Assertions read the JSON Result or Message and, for actions, query again the tables
 * the action should have changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 org contacts (OrgContactManager) and organizations (OrganizationManager: reads, pickers, unlock, manager change,
    /// primary-contact mapping lines, user mapping) through the host.</summary>
    [Collection("host")]
    public class OrgContactTests
    {
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit injects the shared host because the class is in the "host" collection.
        /// </summary>
        public OrgContactTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task AnOrgContactIsReadByIdAndByItsNames()
        {
            // The person's id also serves as orgcontactid and userid, so one value reaches every
            // read below.
            var (org, person) = (NewId(), NewId());
            var (orgName, personName) = ("Acme " + Guid.NewGuid().ToString("N"), "Bravo " + Guid.NewGuid().ToString("N"));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@o, @on, 1, 1), (@p, @pn, 1, 1)", ("o", org), ("on", orgName), ("p", person), ("pn", personName));
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, statusid, tenantid) values (@p, @pn, @u, 1, 1)", ("p", person), ("pn", personName), ("u", "U" + person));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, statusid, tenantid) values (@o, 1, 1, 1)", ("o", org));
            // The org contact row ties the person to the organization; the name lookups join
            // through it.
            await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, orgid, contactid, statusid, tenantid) values (@p, @o, @p, 1, 1)", ("p", person), ("o", org));

            var byId = await _host.GetAsync($"/select/galmelio/crm/orgcontacts/getorgcontact?orgcontactid={person}");
            var byNames = await _host.GetAsync($"/select/galmelio/crm/orgcontacts/getorgcontactbyorgcontactname?orgcontactname={personName}&organizationame={orgName}");

            // OrgContactName joins the organization and person names with " - ".
            Assert.Equal(orgName + " - " + personName, (string)byId["Result"]["OrgContactName"]);
            Assert.Equal(orgName, (string)byId["Result"]["OrganizationName"]);
            Assert.Equal(person, (long)byNames["Result"]["OrgContactId"]);
        }

        [Fact]
        public async Task OrganizationPickersOfferTheOrganizationsNamedLikeTheTermAndTheCustomerPickerNoClosedOne()
        {
            // The first organization sits at StageAsync(2) and the second at StageAsync(4); the
            // customer picker leaves out the second.
            var (open, closed) = (NewId(), NewId());
            // A unique token keeps rows from other tests out of every picker answer.
            var token = Guid.NewGuid().ToString("N");
            long app = await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers");
            // Tenant 1 is inserted only if missing, so the statement does not fail when the row
            // already exists.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname) values (1, 'Tenant 1') on conflict do nothing");
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@o, @n, 1, 1), (@c, @cn, 1, 1)", ("o", open), ("n", "Acme " + token + " Ltd"), ("c", closed), ("cn", "Acme " + token + " Closed"));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, stageid, installedappid, statusid, tenantid) values (@o, 1, @s, @a, 1, 1), (@c, 1, @cs, @a, 1, 1)",
                ("o", open), ("s", await StageAsync(2)), ("a", app), ("c", closed), ("cs", await StageAsync(4)));

            // autoorganization returns Value and Label pairs; an empty authtoken is passed.
            var found = (JArray)(await _host.GetAsync($"/select/galmelio/crm/organization/autoorganization?term={token}&authtoken="))["Result"];
            // With no match the route returns one placeholder entry labelled "Organization not
            // found" rather than an empty array.
            var none = await _host.GetAsync($"/select/galmelio/crm/organization/autoorganization?term=No{token}&authtoken=");
            var organizations = (JArray)(await _host.GetAsync($"/select/galmelio/crm/organization/organizationautocompleteasync?term={token}&authtoken="))["Result"];
            var customers = (JArray)(await _host.GetAsync($"/select/galmelio/crm/organization/customerautocompleteasync?term={token}&authtoken="))["Result"];

            // Both sides are sorted so the assertion does not depend on the order the route
            // returns.
            Assert.Equal(new[] { $"{closed}:Acme {token} Closed", $"{open}:Acme {token} Ltd" }.OrderBy(o => o), found.Select(o => (string)o["Value"] + ":" + (string)o["Label"]).OrderBy(o => o));
            Assert.Equal("Organization not found", (string)Assert.Single((JArray)none["Result"])["Label"]);
            // The general picker lists both organizations whatever their stage.
            Assert.Equal(new[] { closed, open }.OrderBy(o => o), organizations.Select(o => (long)o["Id"]).OrderBy(o => o));
            // The customer picker keeps only the organization at the open stage.
            Assert.Equal(open, (long)Assert.Single(customers)["Id"]);
        }

        /// <summary>An organization at an open stage of the Customers app, its default address (12 MG Road, Bangalore, Karnataka) and its
        /// default org contact, a user of tenant 1 with an e-mail address and a phone number.</summary>
        private static async Task<(long Org, long Person, long Address, string Name, string Phone, string Mail)> OrganizationAsync()
        {
            // The person id doubles as orgcontactid, contactid and userid, so callers can pass it
            // to any route that takes one of these.
            var (org, person, address) = (NewId(), NewId(), NewId());
            // The phone is a NewId value as text, so it is unique; the mail embeds the person id
            // for the same reason.
            var (name, phone, mail) = ("Acme " + Guid.NewGuid().ToString("N"), NewId().ToString(), "ravi" + person + "@acme.in");
            long app = await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers");
            // Every call adds a new state and city row, and the read test expects these names
            // back.
            long state = await IdAsync("insert into galmeliocrm_states (statename) values ('Karnataka') returning stateid");
            long city = await IdAsync("insert into galmeliocrm_cities (cityname) values ('Bangalore') returning cityid");
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname) values (1, 'Tenant 1') on conflict do nothing");
            // The address belongs to the organization contact and becomes its default address on
            // the next insert.
            await SqlAsync("insert into galmeliocrm_contactaddress (contactaddressid, contactid, addressname, addressline1, cityid, stateid, tenantid) values (@a, @o, 'Head Office', '12 MG Road', @c, @s, 1)",
                ("a", address), ("o", org), ("c", city), ("s", state));
            // The organization contact gets type 2 and the same value as cin and globalcin, "C"
            // plus its id, which the unlock test posts. The person contact gets type 1.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, contacttypeid, cin, globalcin, defaultaddressid, versionguid, statusid, tenantid) values (@o, @n, 2, @cin, @cin, @a, @g, 1, 1), (@p, 'Ravi Kumar', 1, null, null, 0, null, 1, 1)",
                ("o", org), ("n", name), ("cin", "C" + org), ("a", address), ("g", Guid.NewGuid().ToString()), ("p", person));
            // The organization points at the person as its default org contact and starts at
            // StageAsync(2) in the Customers app.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, defaultorgcontactid, stageid, installedappid, statusid, tenantid) values (@o, 1, @p, @s, @a, 1, 1)",
                ("o", org), ("p", person), ("s", await StageAsync(2)), ("a", app));
            await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, orgid, contactid, statusid, tenantid) values (@p, @o, @p, 1, 1)", ("p", person), ("o", org));
            // The user's unibaseid "U-" plus the person id is what the user mapping test expects
            // to see replaced.
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, phonenumber, statusid, tenantid) values (@p, 'Ravi Kumar', @u, @ph, 1, 1)", ("p", person), ("u", "U-" + person), ("ph", phone));
            // One email and one phone row for the person feed the organization read and the phone
            // lookup.
            await SqlAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@p, @m, 1)", ("p", person), ("m", mail));
            await SqlAsync("insert into galmeliocrm_contactnumbers (contactid, phonenumber, tenantid) values (@p, @ph, 1)", ("p", person), ("ph", phone));
            return (org, person, address, name, phone, mail);
        }

        [Fact]
        public async Task AnOrganizationIsReadWithItsAddressMailPhoneAndTagAndItsDetailsWithItsDefaultAddress()
        {
            var o = await OrganizationAsync();
            // The tag is linked to the organization through refid, and the read returns its name
            // as TagName.
            long tag = await IdAsync("insert into unibasecmn_tags (tagname, statusid, tenantid) values ('Gold Segment', 1, 1) returning tagid");
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, statusid, tenantid) values (@t, @o, 1, 1)", ("t", tag), ("o", o.Org));

            // getorganization is called with the org contact's id as organizationid, yet the
            // result names the organization itself.
            var org = (await _host.GetAsync($"/select/galmelio/crm/organization/getorganization?organizationid={o.Person}"))["Result"];
            var details = (await _host.GetAsync($"/select/galmelio/crm/organization/getorganizationdetails?organizationid={o.Org}"))["Result"];

            // A tuple compares all seven fields in one assertion, so a mismatch shows every value
            // side by side.
            Assert.Equal((o.Org, "12 MG Road", "Bangalore", "Karnataka", o.Mail, o.Phone, "Gold Segment"),
                ((long)org["OrganizationId"], (string)org["AddressName"], (string)org["CityName"], (string)org["StateName"], (string)org["EmailAddress"], (string)org["PhoneNumber"], (string)org["TagName"]));
            // Details carry the CIN and exactly one address, the default one.
            Assert.Equal(("C" + o.Org, o.Address), ((string)details["CIN"], (long)Assert.Single((JArray)details["Address"])["ContactAddressId"]));
        }

        [Fact]
        public async Task AnOrganizationIsFoundByItsOrgContactItsLeadAndItsNameOrAContactsPhone()
        {
            var o = await OrganizationAsync();
            long lead = await IdAsync("insert into galmeliocrm_leads (organizationname, tenantid) values ('Acme', 1) returning leadid");
            // The lead is linked through the organization contact's refid, which the by-lead route
            // follows.
            await SqlAsync("update galmeliocrm_contacts set refid = @l where contactid = @o", ("l", lead), ("o", o.Org));

            // Both this route and the SPOC route take the org contact's id.
            var byOrgContact = await _host.GetAsync($"/select/galmelio/crm/organization/getorganizationbyorgid?organizationid={o.Person}");
            var bySpoc = await _host.GetAsync($"/select/galmelio/crm/organization/getorganizationbyspocid?orgcontactid={o.Person}");
            var byLead = await _host.GetAsync($"/select/galmelio/crm/organization/getorganizationbylead?leadid={lead}");
            // The name is sent uppercased with each space doubled and an unmatched phone, yet one
            // row comes back, so the name match tolerates case and extra spaces.
            var byName = await _host.GetAsync($"/select/galmelio/crm/organization/getorganizationbyorganizationname?organizationname={Uri.EscapeDataString(o.Name.ToUpperInvariant().Replace(" ", "  "))}&phonenumber=none");
            // A name that matches nothing, with the person's phone, finds the organization by
            // phone alone.
            var byPhone = await _host.GetAsync($"/select/galmelio/crm/organization/getorganizationbyorganizationname?organizationname=Nobody&phonenumber={o.Phone}");

            Assert.Equal(new[] { o.Org, o.Org, o.Org }, new[] { byOrgContact, bySpoc, byLead }.Select(r => (long)r["Result"]["OrganizationId"]));
            Assert.Equal(o.Org, (long)Assert.Single((JArray)byName["Result"])["contactid"]);
            Assert.Equal(o.Phone, (string)Assert.Single((JArray)byPhone["Result"])["phonenumber"]);
        }

        [Fact]
        public async Task StateDistrictAndSegmentPickersOfferTheMatchingPlacesAndTheOrganizationsActiveSegments()
        {
            // A unique token keeps the state name and segment labels apart from those of other
            // tests.
            var token = "P" + Guid.NewGuid().ToString("N");
            long state = await IdAsync("insert into galmeliocrm_states (statename) values (@n) returning stateid", ("n", token + " Pradesh"));
            long district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid) values ('Bhopal', @s) returning districtid", ("s", state));
            // Inserts the organization tag category only if its unique key is missing, then reads
            // its id.
            await SqlAsync("insert into unibasecmn_tagcategories (categoryname, uniquekey, tenantid) select 'Organizations', 'Galmelio_Platform_Crm_Crm_TagCategory_Organizations', 1 " +
                "where not exists (select 1 from unibasecmn_tagcategories where uniquekey = 'Galmelio_Platform_Crm_Crm_TagCategory_Organizations')");
            long category = await IdAsync("select min(tagcategoryid) from unibasecmn_tagcategories where uniquekey = 'Galmelio_Platform_Crm_Crm_TagCategory_Organizations'");
            // The Gold tag has statusid 1 and the Retired tag statusid 2; the segment picker must
            // offer Gold and not Retired.
            await SqlAsync("insert into unibasecmn_tags (tagname, tagcategoryid, statusid, tenantid) values (@a, @c, 1, 1), (@r, @c, 2, 1)", ("a", token + " Gold"), ("r", token + " Retired"), ("c", category));

            var states = (JArray)(await _host.GetAsync($"/select/galmelio/crm/organization/getstates?term={token}&authtoken="))["Result"];
            var districts = (JArray)(await _host.GetAsync($"/select/galmelio/crm/organization/getdistricts?stateId={state},&term=&authtoken="))["Result"];
            var segments = (JArray)(await _host.GetAsync("/select/galmelio/crm/organization/getsegments?term=&authtoken="))["Result"];

            Assert.Equal(state.ToString(), (string)Assert.Single(states)["Id"]);
            Assert.Equal(district.ToString(), (string)Assert.Single(districts)["Id"]);
            // Assert.Single with a predicate requires exactly one label starting with the token,
            // so segments left by other tests do not matter.
            Assert.Equal(token + " Gold", (string)Assert.Single(segments, s => ((string)s["Label"]).StartsWith(token))["Label"]);
        }

        [Fact]
        public async Task UnlockOrganizationTakesItsGlobalCinBackToTheCustomersLeadStageOrSaysTheCinIsNotFound()
        {
            var o = await OrganizationAsync();
            // A fresh app titled 'Customers' with a Lead stage is where the unlocked organization
            // must end up.
            long app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Customers', 1, 1) returning installedappid", ("u", "Customers" + o.Org));
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Lead', @s, 1, 1)", ("a", app), ("s", await StageStatusAsync(1)));
            // The organization is locked first so the check below shows the lock was cleared.
            await SqlAsync("update galmeliocrm_organizations set issystemlock = true where organizationid = @o", ("o", o.Org));

            // The organizationid parameter carries the global CIN ("C" plus the id), not the
            // numeric id.
            var unlocked = await _host.PostAsync($"/action/galmelio/crm/organization/unlockorganization?organizationid=C{o.Org}");
            // An X prefix matches no CIN; ok: false lets the failure come back for its message.
            var unknown = await _host.PostAsync($"/action/galmelio/crm/organization/unlockorganization?organizationid=X{o.Org}", ok: false);

            Assert.Equal("Organization UnLocked Successfully", (string)unlocked["Message"]);
            // Joins the organization to its stage and that stage's app and lowercases both names,
            // so the check covers the stage, the app title and the lock flag at once.
            Assert.Equal("lead|customers|False", (string)await SqlAsync("select lower(s.stagename) || '|' || lower(i.apptitle) || '|' || case when o.issystemlock then 'True' else 'False' end from galmeliocrm_organizations o " +
                "join unibase_stages s on s.stageid = o.stageid join unibase_installedapps i on i.installedappid = s.installedappid where o.organizationid = @o", ("o", o.Org)));
            // The message ends with the CIN that was posted.
            Assert.Equal("Global Cin Not found -X" + o.Org, (string)unknown["Message"]);
        }

        [Fact]
        public async Task ChangeOrganizationManagerHandsTheAddressItsFollowerItsInvoiceAndItsOrderToTheNewManager()
        {
            var o = await OrganizationAsync();
            // old is the current manager employee and next the one taking over; lob is shared by
            // the manager, invoice and order rows.
            var (lob, old, next) = (NewId(), NewId(), NewId());
            // The manager row links the lob and address to the old employee; its id is what the
            // action edits.
            long manager = await IdAsync("insert into galmeliocrm_managers (lobid, contactaddressid, employeeid, statusid, tenantid) values (@l, @a, @e, 1, 1) returning managerid", ("l", lob), ("a", o.Address), ("e", old));
            // The follower row reuses the manager id as followid and the organization contact's
            // versionguid as refguid, with ismanager true.
            await SqlAsync("insert into unibase_followers (followid, refguid, contactid, installedappid, ismanager, tenantid) select @m, versionguid, @e, 0, true, 1 from galmeliocrm_contacts where contactid = @o", ("m", manager), ("e", old), ("o", o.Org));
            // An invoice shipped to the address with the old employee as salesperson.
            long invoice = await IdAsync("insert into galmeliotransact_invoices (stageid, invoicetypeid, lobid, shiptoaddressid, salespersonid, tenantid) values (@s, 1, @l, @a, @e, 1) returning invoiceid",
                ("s", await StageAsync(2)), ("l", lob), ("a", o.Address), ("e", old));
            // A journal row with the invoice's id and a date inside the InvoiceDate to
            // InvoiceToDate range posted below.
            await SqlAsync("insert into galmeliotransact_journals (journalid, journaldate) values (@i, '2026-06-10')", ("i", invoice));
            // An order shipped to the same address with the old employee as salesperson.
            long order = await IdAsync("insert into galmeliotransact_orders (shippingaddressid, lobid, orderstatusid, ordertypeid, salespersonid, tenantid) values (@a, @l, 3, 1, @e, 1) returning orderid", ("a", o.Address), ("l", lob), ("e", old));

            var changed = await _host.PostAsync("/action/galmelio/crm/organization/changeorganizationmanager",
                new { ManagerId = manager, LobId = 0, OrganizationAddressId = o.Address, EmployeeId = next, InvoiceDate = "2026-01-01T00:00:00", InvoiceToDate = "2026-12-31T00:00:00" });

            Assert.Equal("Manager Changed Successfully", (string)changed["Message"]);
            Assert.Equal(next, await IdAsync("select employeeid from galmeliocrm_managers where managerid = @m", ("m", manager)));
            // Exactly one follower remains, now the new employee, with the same followid and
            // ismanager still true.
            Assert.Equal($"{next}:{manager}:True", (string)await SqlAsync("select string_agg(f.contactid || ':' || f.followid || ':' || case when f.ismanager then 'True' else 'False' end, ',') from unibase_followers f " +
                "join galmeliocrm_contacts c on c.versionguid = f.refguid where c.contactid = @o", ("o", o.Org)));
            // The invoice and order both get the new employee as inchargeid.
            Assert.Equal(next, await IdAsync("select inchargeid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice)));
            Assert.Equal(next, await IdAsync("select inchargeid from galmeliotransact_orders where orderid = @i", ("i", order)));
        }

        [Fact]
        public async Task DeleteMappingContactDeletesThatLineAndAnswersTheSameForAnUnknownOne()
        {
            long org = NewId();
            // Two mapping lines under one organization; only the first is deleted.
            long line = await IdAsync("insert into sprlcrm_mappingprimarycontacts (subcontactid, primaryorgid, tenantid) values (1, @o, 1) returning mappingcontactid", ("o", org));
            long kept = await IdAsync("insert into sprlcrm_mappingprimarycontacts (subcontactid, primaryorgid, tenantid) values (2, @o, 1) returning mappingcontactid", ("o", org));

            var deleted = await _host.PostAsync($"/action/galmelio/crm/organization/deletemappingcontact?mappingcontactid={line}");
            // Deleting the same id again, now gone, gives the same success message.
            var unknown = await _host.PostAsync($"/action/galmelio/crm/organization/deletemappingcontact?mappingcontactid={line}");

            Assert.Equal(("Contact Deleted Successfully", "Contact Deleted Successfully"), ((string)deleted["Message"], (string)unknown["Message"]));
            // Only the kept line remains, so the aggregate is just its id.
            Assert.Equal(kept, await IdAsync("select string_agg(mappingcontactid::text, ',') from sprlcrm_mappingprimarycontacts where primaryorgid = @o", ("o", org)));
        }

        [Fact]
        public async Task UserMapingGivesTheOrgContactsUserTheAssignedTenantsUserOfItsPhoneOrFailsWhenThatTenantHasNone()
        {
            var o = await OrganizationAsync();
            // The second user takes the next id after the person; the tenant id is fresh, so
            // tenant + 1 has no users.
            var (tenant, other) = (NewId(), o.Person + 1);
            // This user has the person's phone in the other tenant, which is how the mapping finds
            // it.
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, phonenumber, statusid, tenantid) values (@u, 'Ravi Kumar', @n, @ph, 1, @t)", ("u", other), ("n", "U-" + other), ("ph", o.Phone), ("t", tenant));

            // No user of tenant + 1 has the phone, so the mapping fails; the failure message has
            // doubled spaces.
            var none = await _host.GetAsync($"/select/galmelio/crm/organization/usermaping?orgcontactid={o.Person}&assaignedtenantid={tenant + 1}");
            var mapped = await _host.GetAsync($"/select/galmelio/crm/organization/usermaping?orgcontactid={o.Person}&assaignedtenantid={tenant}");

            Assert.Equal(("User Maping  Updated  Failed", "User Maping Updated Successfully"), ((string)none["Message"], (string)mapped["Message"]));
            // After mapping, the person's user carries the other user's unibaseid.
            Assert.Equal("U-" + other, (string)await SqlAsync("select unibaseid from unibasecmn_users where userid = @p", ("p", o.Person)));
            // Exactly one usertenants row links that unibaseid to tenant 1.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_usertenants where unibaseid = @n and tenantid = 1", ("n", "U-" + other)));
        }
    }
}
