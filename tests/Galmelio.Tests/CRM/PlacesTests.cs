/*
 * Runs the CRM place lookups, autocompletes and form actions end to end through the shared host.
 * Each test seeds its own country, state, district and city rows with SQL. It then calls an HTTP
 * route or a form action and checks both the JSON reply and the rows the call left behind. Names
 * come from Unique because the lookups and autocompletes match by name in a database that other
 * tests also write to. Tests whose actions insert rows register the target forms with AddFormAsync
 * before they post, so the action can find a table and key column to save into.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 places (Places CityManager and the city, zip code and address form actions) through the host.</summary>
    [Collection("host")]
    public class PlacesTests
    {
        /// <summary>
        /// Injected by xUnit from the "host" collection, so every test class in that collection
        /// shares this one fixture instance.
        /// </summary>
        private readonly HostFixture _host;

        public PlacesTests(HostFixture host) { _host = host; }

        private static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>A country, state, district and city of fresh names; gives the city's id and the names.</summary>
        private static async Task<(long City, string CityName, string District, string State, string Country)> NewPlaceAsync()
        {
            // Every name gets its own suffix, so a by-name lookup in the tests below can only
            // match this call's rows.
            var (cityName, district, state, country) = (Unique("City"), Unique("District"), Unique("State"), Unique("Country"));
            var countryId = await IdAsync("insert into galmeliocrm_countries (countryname, tenantid) values (@n, 1) returning countryid", ("n", country));
            var stateId = await IdAsync("insert into galmeliocrm_states (statename, statecode, countryid, tenantid) values (@n, '29', @c, 1) returning stateid", ("n", state), ("c", countryId));
            var districtId = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid) values (@n, @s, 1) returning districtid", ("n", district), ("s", stateId));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, citycode, districtid, tenantid) values (@n, 'C1', @d, 1) returning cityid", ("n", cityName), ("d", districtId));
            return (city, cityName, district, state, country);
        }

        [Fact]
        public async Task ACityCountryStateAndDistrictAreFoundByName()
        {
            var place = await NewPlaceAsync();

            // The names are appended to the query unescaped, which works because Unique names
            // contain only letters and hex digits.
            var city = await _host.GetAsync("/select/galmelio/crm/cities/getcitybycityname?cityname=" + place.CityName);
            var country = await _host.GetAsync("/select/galmelio/crm/countries/getcountrybycountryname?countryname=" + place.Country);
            var state = await _host.GetAsync("/select/galmelio/crm/states/getstatebystatename?statename=" + place.State);
            var district = await _host.GetAsync("/select/galmelio/crm/districts/getdistrictbydistrictname?districtname=" + place.District);

            // The city reply carries its district, state and country, so its ids are checked
            // against the separate by-name lookups of each parent.
            Assert.Equal(place.City, (long)city["Result"]["CityId"]);
            Assert.Equal("C1", (string)city["Result"]["CityCode"]);
            Assert.Equal(place.District, (string)city["Result"]["DistrictName"]);
            Assert.Equal(place.Country, (string)city["Result"]["CountryName"]);
            Assert.Equal((long)city["Result"]["CountryId"], (long)country["Result"]["CountryId"]);
            Assert.Equal((long)city["Result"]["StateId"], (long)state["Result"]["StateId"]);
            // The district reply is read with the lower-case key "districtid", unlike the other
            // replies. The JToken indexer is case-sensitive, so the key must match the reply
            // exactly.
            Assert.Equal((long)city["Result"]["DistrictId"], (long)district["Result"]["districtid"]);
        }

        [Fact]
        public async Task AChildTenantCompletesCitiesAndDistrictsFromItsCityParent()
        {
            var place = await NewPlaceAsync();
            // The child tenant is linked to parent tenant 1 and given an organization with
            // cityparentid 1. The test expects that tenant's autocompletes to reach the cities
            // seeded under tenant 1.
            var child = NewId();
            await SqlAsync("insert into unibase_connectedtenants (parenttenantid, childtenantid, tenantid, statusid) values (1, @c, @c, 1)", ("c", child));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, organizationtypeid, assaignedtenantid, cityparentid, statusid, tenantid) values (@c, 1, @c, 1, 1, 1)", ("c", child));

            // The terms are prefixes. For the city, 10 characters is "City" plus 6 hex digits; for
            // the district, 12 characters is "District" plus 4 hex digits. These are enough for
            // Assert.Single to expect exactly one match.
            var cities = await _host.GetAsync("/select/galmelio/crm/cities/citiesautotext?term=" + place.CityName.Substring(0, 10), tenant: child);
            var districts = await _host.GetAsync("/select/galmelio/crm/cities/districtsautotext?term=" + place.District.Substring(0, 12), tenant: child);

            var city = Assert.Single(cities["Result"]);
            Assert.Equal(place.CityName, (string)city["Label"]);
            Assert.Equal(place.City.ToString(), (string)city["Id"]);
            // AddlData starts with the city code and the district name, each followed by '|'.
            // Anything after that is not checked.
            Assert.StartsWith("C1|" + place.District + "|", (string)city["AddlData"]);
            Assert.Equal(place.District, (string)Assert.Single(districts["Result"])["Label"]);
        }

        [Fact]
        public async Task CityAutoCreatesANewCityWithItsDistrictUnderTheKnownState()
        {
            var place = await NewPlaceAsync();
            // The create forms for districts and cities tell the action which table and key column
            // to save each new row into.
            await AddFormAsync("Galmelio_Platform_Crm_Districts_App_Districts_CreateForm", "galmeliocrm_districts", "districtid");
            await AddFormAsync("Galmelio_Platform_Crm_Cities_App_Cities_CreateForm", "galmeliocrm_cities", "cityid");
            var (cityName, district) = (Unique("Hosur"), Unique("Krishnagiri"));
            // City is a JSON array serialized to a string and then nested in the request object,
            // so the action receives text rather than an object.
            var city = JsonConvert.SerializeObject(new[] { new { CityName = cityName, CityCode = "HSR", DistrictName = district, DistrictCode = "KGI", StateName = place.State, CountryName = place.Country } });

            var result = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.CityAutoPreActionProvider", new { requestObject = new { City = city } });

            // The join walks from the new city through its district to the state, which shows the
            // district was created under the seeded state and not a new one.
            var cityId = (long)result["Result"]["Obj"]["cityid"];
            Assert.Equal(cityName + "|HSR|" + district + "|KGI|" + place.State, await SqlAsync(
                "select c.cityname || '|' || c.citycode || '|' || d.districtname || '|' || d.districtcode || '|' || s.statename from galmeliocrm_cities c join galmeliocrm_districts d on d.districtid = c.districtid join galmeliocrm_states s on s.stateid = d.stateid where c.cityid = @c",
                ("c", cityId)));
        }

        [Fact]
        public async Task TheOlderCityFormChecksItsState()
        {
            const string path = "/form/Galmelio.CRM.Contacts.ActionProviders.CityPreActionprovider";
            // Negating the id gives a stateid that the test expects to match no state row.
            var state = await IdAsync("insert into galmeliocrm_states (statename, tenantid) values ('Goa', 1) returning stateid");

            var known = await _host.PostAsync(path, new { requestObject = new { stateid = state } });
            var unknown = await _host.PostAsync(path, new { requestObject = new { stateid = -state } });

            Assert.Equal("Success", (string)known["Message"]);
            Assert.Equal("Please provide valid stateId", (string)unknown["Message"]);
        }

        [Fact]
        public async Task ZipCodeAutoSavesThePickedZipCodeForTheCity()
        {
            var place = await NewPlaceAsync();
            await AddFormAsync("Galmelio_crm_zipcodes_CreateZipCodesform", "galmeliocrm_zipcodes", "zipcodeid");
            // Random.Next excludes its upper bound, so the zip is a six-digit string from 100000
            // to 999998.
            var zip = Random.Shared.Next(100000, 999999).ToString();
            // PinCode carries the picked entry as a JSON array string, and the city is passed
            // separately as cityid.
            var pick = JsonConvert.SerializeObject(new[] { new { CityName = place.CityName, ZipCode = zip, POName = "GPO" } });

            var result = await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_ZipCodeAutoPreActionProvider", new { requestObject = new { PinCode = pick, cityid = place.City } });

            var zipCodeId = (long)result["Result"]["Obj"]["zipcodeid"];
            Assert.Equal(zip, (string)result["Result"]["Obj"]["zipcode"]);
            // The row is filtered on both zipcodeid and cityid, so a match proves the zip was
            // saved under this city.
            Assert.Equal(zip + "|GPO", await SqlAsync("select zipcode || '|' || poname from galmeliocrm_zipcodes where zipcodeid = @z and cityid = @c", ("z", zipCodeId), ("c", place.City)));
        }

        [Fact]
        public async Task AnOrganizationGetsAnAddressInItsCityAndACityNameMovesAnAddress()
        {
            var place = await NewPlaceAsync();
            var org = NewId();
            await AddFormAsync("Galmelio_Platform_Customers_Create_CreateAddress", "galmeliocrm_contactaddress", "contactaddressid");
            await SqlAsync("insert into unibasecmn_taggroups (groupname, statusid, tenantid) select 'North', 1, 1 where not exists (select 1 from unibasecmn_taggroups where tenantid = 1 and statusid = 1)");

            await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_OrganizationAddress", new { defaultPKValue = org, requestObject = new { RequestObj = new { organizationid = org, supcityid = place.City }, DocParameters = new object[0] } });
            // IdAsync is used here as an existence check. The address is expected to be named
            // after the city and to belong to the organization.
            var address = await IdAsync("select contactaddressid from galmeliocrm_contactaddress where contactid = @o and cityid = @c and addressname = @n", ("o", org), ("c", place.City), ("n", place.CityName));
            Assert.Equal(1, await IdAsync("select count(*) from unibasecmn_groupwisetags where refid = @o", ("o", org)));

            var other = await NewPlaceAsync();
            // Only a city name and the address key are sent. The action is expected to resolve the
            // name to the second city's id.
            await _host.PostAsync("/form/Galmelio_ADMIN_CRM_CRM_ACTION_CityUpdatePostActionProvider", new { defaultPKValue = address, requestObject = new { RequestObj = new { cityname = other.CityName } } });
            Assert.Equal(other.City, await IdAsync("select cityid from galmeliocrm_contactaddress where contactaddressid = @a", ("a", address)));
        }

        [Fact]
        public async Task ACustomersFormActionsReadThePostedValuesAtTheTopAndUnderRequestObjWithTheSavedKey()
        {
            var place = await NewPlaceAsync();
            const string customers = "Galmelio_Platform_Customers_Create_Customer", calbetra = "Galmelio_CRM_Customer_Calbetra_Form";
            // The forms are registered before their actions are attached, and both forms exist
            // before either save is posted.
            await AddFormAsync(customers, "galmeliocrm_organizations", "organizationid");
            // Points the customer form's parent at galmeliocrm_contacts/contactid. The checks
            // below depend on this, because they use the organization's key as a contactid.
            await SqlAsync("update unibase_forms set parenttablename = 'galmeliocrm_contacts', parentpkcolumn = 'contactid' where uniquename = @f", ("f", customers));
            await AddFormActionAsync(customers, "OrganizationAddress", "Galmelio.CRM.Contacts.ActionProviders.OrganizationAddressActionProvider");
            await AddFormAsync("Galmelio_Platform_Customers_Create_CreateAddress", "galmeliocrm_contactaddress", "contactaddressid");
            await SqlAsync("insert into unibasecmn_taggroups (groupname, statusid, tenantid) select 'North', 1, 1 where not exists (select 1 from unibasecmn_taggroups where tenantid = 1 and statusid = 1)");
            await AddFormAsync(calbetra, "galmeliocrm_contacts", "contactid");
            await AddFormActionAsync(calbetra, "UpdateCalbetra", "Galmelio.CALBETRA.Providers.ActionProviders.CALBETRAActionProvider");

            // A new customer: the after-save action reads the saved key from RequestObj; its address and tag go under it.
            var org = (long)(await _host.PostAsync($"/forms/{customers}/save", new { organizationid = 0, contactname = "Kiran Traders", organizationtypeid = 2, supcityid = place.City }))["Result"];
            Assert.Equal(place.CityName, (string)await SqlAsync("select addressname from galmeliocrm_contactaddress where contactid = @o", ("o", org)));
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_groupwisetags where refid = @o", ("o", org)));

            // Saved again through 005's form: its after-save action reads orgname and organizationid at the top of its request object.
            await _host.PostAsync($"/forms/{calbetra}/save", new { contactid = org, contactname = "Kiran Traders", orgname = "Kiran Traders Pvt Ltd", organizationid = org.ToString() });
            // Both contactname and legalname are expected to take the posted orgname.
            Assert.Equal("Kiran Traders Pvt Ltd|Kiran Traders Pvt Ltd", (string)await SqlAsync("select contactname || '|' || legalname from galmeliocrm_contacts where contactid = @o", ("o", org)));
        }

        [Fact]
        public async Task CityPortabilityMakesACityTheIntegratorKnows()
        {
            // Builds each create form's unique name from the first tuple item, for example
            // Galmelio_Platform_Crm_Cities_App_Cities_CreateForm.
            foreach (var form in new[] { ("Countries", "countries", "countryid"), ("States", "states", "stateid"), ("Districts", "districts", "districtid"), ("Cities", "cities", "cityid") })
                await AddFormAsync($"Galmelio_Platform_Crm_{form.Item1}_App_{form.Item1}_CreateForm", "galmeliocrm_" + form.Item2, form.Item3);
            var city = Unique("Hosur");
            // The tax portal's replacement learns the places of the parties on the e-invoices it registers.
            var invoice = new { DocDtls = new { Typ = "INV", No = city, Dt = "01/06/2026" }, SellerDtls = new { Gstin = "29ABCDE1234F1Z5", Loc = city, Stcd = "33", Pin = "635109" },
                BuyerDtls = new { Gstin = "33ABCDE1234F1Z5", Loc = "Madurai", Stcd = "33", Pin = "625001" }, ItemList = new object[0], ValDtls = new { TotInvVal = 100 } };
            // The invoice goes to the host's Services client and not to the form routes. The
            // seller's Loc is the new city.
            var registered = await _host.Services.PostAsync("/e-invoice_generateeinvoice", new StringContent(JsonConvert.SerializeObject(invoice), System.Text.Encoding.UTF8, "application/json"));
            Assert.True(registered.IsSuccessStatusCode);

            var result = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.CityAutoPortabilityPreActionProvider", new { requestObject = new { City = city } });
            var unknown = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.CityAutoPortabilityPreActionProvider", new { requestObject = new { City = Unique("Nowhere") } }, ok: false);

            Assert.Equal("Success", (string)result["Message"]);
            // The seller's Pin from the invoice is expected to become the new city's code.
            Assert.Equal(city + "|635109|Tamil Nadu", await SqlAsync(
                "select c.cityname || '|' || c.citycode || '|' || s.statename from galmeliocrm_cities c join galmeliocrm_districts d on d.districtid = c.districtid join galmeliocrm_states s on s.stateid = d.stateid where c.cityname = @c", ("c", city)));
            Assert.Equal("City Name Not Found", (string)unknown["Message"]);
        }
    }
}
