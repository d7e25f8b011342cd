/*
 * Seeds a geotagged contact address with a unique name and asks the address lookup route for it,
 * expecting a geocoding-style JSON string with status OK and the stored latitude and longitude,
 * while an unknown address gets status ZERO_RESULTS.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 getlatlongbyaddress: the map service's answer for an address, handed back as it comes.</summary>
    [Collection("host")]
    public class LatLongByAddressTests
    {
        private readonly HostFixture _host;

        public LatLongByAddressTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task TheMapServicePlacesAGeotaggedAddressAndNotAnUnknownOne()
        {
            var name = "Depot " + Guid.NewGuid();
            // The GUID in the name keeps other rows from matching; latitude and longitude are
            // stored as text and compared below as doubles.
            await HostFixture.SqlAsync("insert into galmeliocrm_contactaddress (contactid, addressname, addrlatd, addrlgtd, geotaggeddate, statusid, tenantid) values (1, @n, '12.9716', '77.5946', now(), 1, 1)", ("n", name));

            // The route returns the JSON as a string value, so the result is cast to string and
            // parsed a second time.
            var answer = await _host.GetAsync("/select/galmelio/crm/address/getlatlongbyaddress?address=" + Uri.EscapeDataString(name));
            var found = JObject.Parse((string)answer);
            Assert.Equal("OK", (string)found["status"]);
            Assert.Equal(12.9716, (double)found["results"][0]["geometry"]["location"]["lat"]);
            Assert.Equal(77.5946, (double)found["results"][0]["geometry"]["location"]["lng"]);

            var none = await _host.GetAsync("/select/galmelio/crm/address/getlatlongbyaddress?address=" + Guid.NewGuid());
            Assert.Equal("ZERO_RESULTS", (string)JObject.Parse((string)none)["status"]);
        }
    }
}
