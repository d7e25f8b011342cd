using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 getlatlongbyaddress through the host: the address's coordinates from the platform's
    /// geocoder (the geotagged contact addresses, as no geocoding service is set).</summary>
    [Collection("host")]
    public class AddressGeocodeTests
    {
        private readonly HostFixture _host;

        public AddressGeocodeTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task GetLatLongByAddress_PlacesAGeotaggedAddress()
        {
            var line = "Plot " + Guid.NewGuid().ToString("N").Substring(0, 8);
            await HostFixture.SqlAsync("insert into galmeliocrm_contactaddress (contactid, addressline1, addrlatd, addrlgtd, geotaggeddate, statusid, tenantid) values (1, @l, '12.9716', '77.5946', now(), 1, 1)", ("l", line));

            var result = await _host.PostAsync("/select/galmelio/crm/address/getlatlongbyaddress?address=" + Uri.EscapeDataString(line.ToUpperInvariant()));

            var place = JObject.Parse((string)result);
            Assert.Equal("12.9716", (string)place["Latitude"]);
            Assert.Equal("77.5946", (string)place["Longitude"]);
        }

        [Fact]
        public async Task GetLatLongByAddress_UnknownAddressGivesEmpty()
        {
            var result = await _host.PostAsync("/select/galmelio/crm/address/getlatlongbyaddress?address=" + Guid.NewGuid());
            Assert.Equal("", (string)result);
        }
    }
}
