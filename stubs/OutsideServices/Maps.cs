using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Unibase.Platform.GPS.Managers;

namespace OutsideServices
{
    /// <summary>Stand-in: the map service's geocoding (GET /maps/api/geocode/json?address=..), which 017's
    /// getlatlongbyaddress hands back as it answers. The address is placed by the platform stand-in's lookup
    /// over the geotagged contact addresses in the database; the answer has the map service's shape: results
    /// with the address and its geometry's location, and a status (OK, or ZERO_RESULTS when it cannot be placed).</summary>
    public static class Maps
    {
        public static async Task<JObject> GeocodeAsync(string address)
        {
            var found = await new GPSLocationManager().GetLatLongByAddressAsync(address);
            if (found == null)
                return new JObject { ["results"] = new JArray(), ["status"] = "ZERO_RESULTS" };
            var location = new JObject { ["lat"] = double.Parse(found.Latitude, System.Globalization.CultureInfo.InvariantCulture), ["lng"] = double.Parse(found.Longitude, System.Globalization.CultureInfo.InvariantCulture) };
            return new JObject
            {
                ["results"] = new JArray(new JObject { ["formatted_address"] = address, ["geometry"] = new JObject { ["location"] = location } }),
                ["status"] = "OK"
            };
        }
    }
}
