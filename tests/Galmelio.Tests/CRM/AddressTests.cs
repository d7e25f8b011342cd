/*
 * Drives the address routes through the shared host: each test seeds rows with direct SQL, posts
 * to a select or action route, then checks both the JSON reply and the rows left in the database.
 * NewContactAsync builds the usual fixture of one contact with one city and one address per given
 * name. Nothing is deleted afterwards, so assertions filter by the fresh ids from NewId or by ids
 * the inserts return. One test cannot filter this way, because the job it calls reads rows without
 * a filter; it adapts to whatever rows other tests left.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 addresses (Places AddressManager) through the host: reading a contact's addresses, their status,
    /// coordinates and route order.</summary>
    [Collection("host")]
    public class AddressTests
    {
        private readonly HostFixture _host;

        public AddressTests(HostFixture host) { _host = host; }

        /// <summary>A contact (fresh id) with addresses in the given cities, the first its default.</summary>
        private static async Task<(long Contact, long[] Addresses)> NewContactAsync(params string[] cities)
        {
            // The contact id is drawn before any address exists so every address can point at it;
            // the contact row itself can only be written after the loop, once its default address
            // id is known.
            var contact = NewId();
            var addresses = new long[cities.Length];
            for (var i = 0; i < cities.Length; i++)
            {
                // Each address gets its own new city row, so the city name read back identifies
                // the address; cities are linked by id, so repeated names across runs do not
                // collide.
                var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values (@n, 1) returning cityid", ("n", cities[i]));
                // Every address starts active, status 1 and active status 1, and is named "Branch
                // " plus its index, so the first is "Branch 0", which the geotag test expects to
                // survive a save.
                addresses[i] = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, addressline1, cityid, statusid, activestatus, tenantid) values (@c, @a, '1 Main Rd', @city, 1, 1, 1) returning contactaddressid",
                    ("c", contact), ("a", "Branch " + i), ("city", city));
            }
            // The default address is addresses[0], the first city given; the deactivation test
            // relies on this.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultaddressid, statusid, tenantid) values (@c, 'Customer', @d, 1, 1)", ("c", contact), ("d", addresses[0]));
            return (contact, addresses);
        }

        /// <summary>
        /// Both are select routes that take their id in the query string and send no body.
        /// </summary>
        [Fact]
        public async Task AContactsAddressesComeByCityNameAndOneByItsId()
        {
            var (contact, addresses) = await NewContactAsync("Pune", "Agra");

            var list = await _host.PostAsync($"/select/galmelio/crm/address/getaddressbycontactid?contactid={contact}");
            var one = await _host.PostAsync($"/select/galmelio/crm/address/getaddressbycontactaddressid?contactaddressid={addresses[0]}");

            // The list comes back Agra before Pune, addresses[1] then addresses[0], which is the
            // reverse of insertion order and matches ordering by city name.
            Assert.Equal(new[] { addresses[1], addresses[0] }, list["Result"].Select(a => (long)a["ContactAddressId"]));
            // The lookup by address id returns a single object rather than a list, carrying the
            // city name of addresses[0].
            Assert.Equal("Pune", (string)one["Result"]["CityName"]);
        }

        /// <summary>
        /// The three posts must run in this order: the second one only counts as the last address
        /// because the first has already deactivated addresses[0].
        /// </summary>
        [Fact]
        public async Task DeactivatingTheDefaultAddressMovesTheDefaultAndTheLastOneIsKept()
        {
            var (contact, addresses) = await NewContactAsync("Pune", "Agra");
            const string path = "/action/galmelio/crm/address/changeaddressstatus";

            // Deactivating the default address, addresses[0], succeeds and moves the contact's
            // default to the remaining active address, addresses[1].
            var moved = await _host.PostAsync(path, new { ContactAddressId = addresses[0], ContactId = contact, Status = 2 });
            // addresses[1] is now the only active address, so the route refuses with "Last
            // Address" and its status stays 1.
            var last = await _host.PostAsync(path, new { ContactAddressId = addresses[1], ContactId = contact, Status = 2 });
            // Address id 0 matches no row and gets "Address is invalid" instead of a change.
            var invalid = await _host.PostAsync(path, new { ContactAddressId = 0, ContactId = contact, Status = 2 });

            Assert.Equal("Address De-Activated successfully", (string)moved["Message"]);
            Assert.Equal(addresses[1], await IdAsync("select defaultaddressid from galmeliocrm_contacts where contactid = @c", ("c", contact)));
            Assert.Equal(2, await IdAsync("select statusid from galmeliocrm_contactaddress where contactaddressid = @a", ("a", addresses[0])));
            Assert.Equal("Last Address", (string)last["Message"]);
            Assert.Equal(1, await IdAsync("select statusid from galmeliocrm_contactaddress where contactaddressid = @a", ("a", addresses[1])));
            Assert.Equal("Address is invalid", (string)invalid["Message"]);
        }

        [Fact]
        public async Task SaveAddressCoordinatesStoresTheGeotag()
        {
            var (_, addresses) = await NewContactAsync("Pune");

            // The two posted numbers are the latitude and the longitude.
            var result = await _host.PostAsync("/action/galmelio/crm/address/saveaddresscoordinates", new { ContactAddressId = addresses[0], Latd = 12.9716, Lgtd = 77.5946 });

            Assert.Equal("Address Updated Successfully", (string)result["Message"]);
            // One concatenated row checks four things at once: both coordinates as stored, that
            // geotaggeddate was set (a Postgres boolean cast to text reads true), and that the
            // save left addressname as "Branch 0".
            Assert.Equal("12.9716|77.5946|true|Branch 0", await SqlAsync(
                "select addrlatd || '|' || addrlgtd || '|' || (geotaggeddate is not null) || '|' || addressname from galmeliocrm_contactaddress where contactaddressid = @a", ("a", addresses[0])));
        }

        [Fact]
        public async Task RefreshRouteIndexesOrdersTheRouteAndAWrongIdChangesNothing()
        {
            // Three route rows under a fresh route id, all on contact address 1, with starting
            // indexes 5, 6 and 7; starting values outside 0 to 2 show plainly that the route
            // rewrote them.
            var route = NewId();
            var ids = new long[3];
            for (var i = 0; i < 3; i++)
                ids[i] = await IdAsync("insert into galmeliocrm_routeaddresses (routeid, contactaddressid, routeindex, statusid, tenantid) values (@r, 1, @i, 1, 1) returning routeaddressid", ("r", route), ("i", 5 + i));
            // Lists the indexes in routeaddressid order, which is the insertion order ids[0],
            // ids[1], ids[2].
            Task<object> Indexes() => SqlAsync("select string_agg(routeindex::text, ',' order by routeaddressid) from galmeliocrm_routeaddresses where routeid = @r", ("r", route));

            // Each id takes its position in the posted list: ids[2] gets 0, ids[0] gets 1 and
            // ids[1] gets 2, so read in id order the indexes are 1,2,0.
            var ordered = await _host.PostAsync($"/action/galmelio/crm/address/refreshrouteindexes?routeaddressids={ids[2]},{ids[0]},{ids[1]}");
            Assert.Equal("Address indexes changed successfully", (string)ordered["Message"]);
            Assert.Equal("1,2,0", await Indexes());

            // The non-numeric "x" makes the call fail with Status ERROR. Had the entries before it
            // been written, ids[1] would have become 0, so the unchanged 1,2,0 shows that no
            // partial update survives.
            var wrong = await _host.PostAsync($"/action/galmelio/crm/address/refreshrouteindexes?routeaddressids={ids[1]},{ids[0]},x");
            Assert.Equal("ERROR", (string)wrong["Status"]);
            Assert.Equal("1,2,0", await Indexes());
        }

        /// <summary>
        /// Covers two billing saves: one for an organization whose person contact already exists,
        /// and one for an organization with no person contact, where the job creates both the
        /// contact and a user.
        /// </summary>
        [Fact]
        public async Task SaveBillingInfoRenamesTheContactMakesTheOrganizationACustomerWithAPrimaryAddressAndAManager()
        {
            var (org, contact) = (NewId(), NewId());
            // Tenant 1 is only inserted when it is missing, because the database is shared across
            // tests.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname, statusid) select 1, 'Tenant', 1 where not exists (select 1 from unibase_tenants where tenantid = 1)");
            // The unique name, "Customers" plus the organization id, keeps this app apart from
            // other runs; it gets a Lead stage and a Customer stage.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) values (@u, 'Customers', 1, 1) returning installedappid", ("u", "Customers" + org));
            var lead = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Lead', @s, 1, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(1)));
            var status = await StageStatusAsync(2, "Customer");
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Customer', @s, 1, 1)", ("a", app), ("s", status));
            // The organization and its person are both contact rows; the save is expected to
            // rename both.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@o, 'Acme', 1, 1), (@c, 'Bravo', 1, 1)", ("o", org), ("c", contact));
            // The person also has a user row under the same id.
            await SqlAsync("insert into unibasecmn_users (userid, username, statusid, tenantid) values (@c, 'Bravo', 1, 1)", ("c", contact));
            // The organization starts as type 1 in this app's Lead stage.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, installedappid, stageid, statusid, tenantid) values (@o, 1, @a, @s, 1, 1)", ("o", org), ("a", app), ("s", lead));
            // The manager the job is expected to assign is this employee, found by its first name;
            // it also gets a contact row under the same id.
            var employee = await IdAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, statusid, tenantid) values (@e, 'AS Default Employee', @s, 1, 1) returning employeeid", ("e", NewId()), ("s", lead));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@e, 'AS Default Employee', 1, 1)", ("e", employee));
            var currency = await IdAsync("insert into unibase_currency (currencyname, statusid) values ('INR', 1) returning currencyid");
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, tenantid) values ('Pune', 1) returning cityid");

            // The job gives the organization the Customer stage of the app of the first organizations row of the whole table
            // (no filter, no order), which may be another test's: that row is given an app (this one) when it has none, and
            // its app a Customer stage when it has none. The manager is the first employee named "AS Default Employee".
            object top;
            // Re-reads the first row after every update instead of assuming the updated row stays
            // first, since limit 1 without order by picks no fixed row; the loop ends with top
            // holding the app id the job will use.
            while ((top = await SqlAsync("select installedappid from galmeliocrm_organizations limit 1")) is DBNull)
                await SqlAsync("update galmeliocrm_organizations set installedappid = @a where ctid = (select ctid from galmeliocrm_organizations limit 1)", ("a", app));
            // Adds a Customer stage to top's app only when that app has none whose stage status
            // name is customer in any letter case, so repeated runs do not stack duplicate stages.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) select @a, 'Customer', @s, 1, 1 where not exists " +
                "(select 1 from unibase_stages s join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where s.installedappid = @a and lower(ss.stagestatusname) = 'customer')", ("a", top), ("s", status));

            // ContactId names the existing person, so this save renames existing rows rather than
            // creating a contact.
            var result = await _host.PostAsync("/action/Galmelio/crm/address/savebillinginfo", new { OrganizationId = org, OrganizationType = 1, ContactId = contact, ContactName = "Bravo Owner",
                TaxNo = "29ABCDE1234F1Z5", CurrencyId = currency, CityId = city, ZipCode = "560002", AddressLine1 = "7 Brigade Rd", LobId = 1, OrganizationName = "Acme Traders", PhoneNumber = "9876543210" });

            // This action reports success in Result rather than in Message.
            Assert.Equal("Billing info saved succesfully", (string)result["Result"]);
            // The person takes ContactName and the organization's contact row takes
            // OrganizationName.
            Assert.Equal("Bravo Owner|Acme Traders", await SqlAsync("select (select contactname from galmeliocrm_contacts where contactid = @c) || '|' || (select contactname from galmeliocrm_contacts where contactid = @o)", ("c", contact), ("o", org)));
            // The organization has moved to a stage of top's app whose stage status is customer.
            Assert.Equal($"{top}|customer", await SqlAsync("select s.installedappid || '|' || lower(ss.stagestatusname) from galmeliocrm_organizations o join unibase_stages s on s.stageid = o.stageid join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where o.organizationid = @o", ("o", org)));
            // The organization's new default address must be the organization's own, named
            // Primary, and carry the posted line and zip code.
            var address = await IdAsync("select defaultaddressid from galmeliocrm_contacts where contactid = @o", ("o", org));
            Assert.Equal("Primary|7 Brigade Rd|560002", await SqlAsync("select addressname || '|' || addressline1 || '|' || zipcode from galmeliocrm_contactaddress where contactaddressid = @a and contactid = @o", ("a", address), ("o", org)));
            // A manager row ties that address and LOB 1 to the default employee.
            Assert.Equal("AS Default Employee", await SqlAsync("select e.firstname from galmeliocrm_managers m join galmeliocrm_employees e on e.employeeid = m.employeeid where m.contactaddressid = @a and m.lobid = 1", ("a", address)));

            // an organization without its contact gets one, coded as its new user is (the Customers app's contact series), not by the zip code
            var customers = await AppAsync("Galmelio_Platform_Crm_Customers_App_Customers");
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (@a, 'Customer', @s, 1, 1)", ("a", customers), ("s", status));
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('Contacts', 'CB', 1, 4, 1) returning seriesid");
            await SqlAsync("insert into galmeliocrm_contactseriessettings (contactseriesid, appinstalledappid, createddate, statusid, tenantid) values (@s, @a, now(), 1, 1)", ("s", series), ("a", customers));
            // The phone book app only has to exist here.
            await AppAsync("Galmelio_Platform_CRM_PhoneBook_App_PhoneBook");
            var bare = NewId();
            // This organization has a contact row but, as type 2 with no person, no contact to
            // pass in.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@o, 'Delta', 1, 1)", ("o", bare));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, installedappid, stageid, statusid, tenantid) values (@o, 2, @a, @s, 1, 1)", ("o", bare), ("a", app), ("s", lead));
            // Adding the id to the owner's name keeps the name lookups below down to one row.
            var owner = "Delta Owner " + bare;
            // ContactId 0 means there is no person yet, so the job creates the contact and a user
            // with the owner's name.
            var made = await _host.PostAsync("/action/Galmelio/crm/address/savebillinginfo", new { OrganizationId = bare, OrganizationType = 1, ContactId = 0, ContactName = owner,
                TaxNo = "29ABCDE1234F1Z7", CurrencyId = currency, CityId = city, ZipCode = "560003", AddressLine1 = "9 Church St", LobId = 1, PhoneNumber = "9876543211" });
            Assert.Equal("Billing info saved succesfully", (string)made["Result"]);
            // The new user and the new contact carry the same cin.
            Assert.Equal(await SqlAsync("select cin from unibasecmn_users where username = @n", ("n", owner)), await SqlAsync("select cin from galmeliocrm_contacts where contactname = @n", ("n", owner)));
            // That cin comes from the CB contact series and not from the posted zip code.
            Assert.StartsWith("CB", (string)await SqlAsync("select cin from galmeliocrm_contacts where contactname = @n", ("n", owner)));
        }
    }
}
