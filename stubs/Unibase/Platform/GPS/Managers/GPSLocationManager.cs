using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Unibase.Data;

namespace Unibase.Platform.GPS.Managers
{
    /// <summary>Stand-in (Unibase platform): the GPS manager; distances by the haversine formula. Geocoding
    /// calls no outside map service. An address given as coordinates ("lat,lng", e.g. "12.9716,77.5946") is
    /// read as such. Otherwise, when the setting GALMELIO_GEOCODER names a geocoding service on this machine
    /// (its base URL, answering GET {url}/search?q=..&amp;format=json and GET {url}/reverse?lat=..&amp;lon=..&amp;format=json
    /// with lat, lon and display_name), that service is asked. Without it the lookup is local: the geotagged
    /// contact addresses (galmeliocrm_contactaddress.addrlatd/addrlgtd): an address is placed where a
    /// geotagged address of that text (address lines and city, its name, alias or city alone, any case) is,
    /// the most recently tagged first; a coordinate's address is the text of the nearest geotagged address
    /// within 250 metres. An address or coordinate that cannot be placed gives null, which the callers
    /// handle by leaving the value empty.</summary>
    public class GPSLocationManager : IGPSLocationManager
    {
        private const double EarthRadiusMetres = 6371000d;
        private const double NearestMetres = 250d;

        /// <summary>The geocoding service on this machine, or null for the local lookup.</summary>
        public static string GeocoderUrl => Environment.GetEnvironmentVariable("GALMELIO_GEOCODER")?.TrimEnd('/');

        public Task<double> GetDistanceAsync(double latitude1, double longitude1, double latitude2, double longitude2) =>
            Task.FromResult(Distance(latitude1, longitude1, latitude2, longitude2));

        private static double Distance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180d;
            double dLat = ToRadians(latitude2 - latitude1);
            double dLon = ToRadians(longitude2 - longitude1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(latitude1)) * Math.Cos(ToRadians(latitude2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public async Task<string> GetAddressAsync(double latitude, double longitude)
        {
            if (GeocoderUrl != null)
            {
                var url = GeocoderUrl + "/reverse?lat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + longitude.ToString(CultureInfo.InvariantCulture) + "&format=json";
                var found = JToken.Parse(await Http.GetStringAsync(url));
                return found is JObject o ? (string)o["display_name"] : null;
            }
            // Candidates within about a kilometre; the nearest within NearestMetres is the address.
            const double box = 0.01;
            var rows = await Db.TableAsync(null,
                "SELECT ca.addrlatd, ca.addrlgtd, concat_ws(', ', nullif(ca.addressline1, ''), nullif(ca.addressline2, ''), nullif(ct.cityname, '')) AS address " +
                "FROM galmeliocrm_contactaddress ca LEFT JOIN galmeliocrm_cities ct ON ct.cityid = ca.cityid " +
                "WHERE ca.addrlatd ~ '^-?[0-9]+(\\.[0-9]+)?$' AND ca.addrlgtd ~ '^-?[0-9]+(\\.[0-9]+)?$' " +
                "AND ca.addrlatd::float8 BETWEEN @minlat AND @maxlat AND ca.addrlgtd::float8 BETWEEN @minlng AND @maxlng",
                new List<Parameter>
                {
                    new Parameter("minlat", latitude - box), new Parameter("maxlat", latitude + box),
                    new Parameter("minlng", longitude - box), new Parameter("maxlng", longitude + box)
                });
            return rows.Rows.Cast<DataRow>()
                .Select(r => new { Address = r["address"] as string, Metres = Distance(latitude, longitude, Parse(r["addrlatd"]), Parse(r["addrlgtd"])) })
                .Where(r => r.Metres <= NearestMetres && !string.IsNullOrEmpty(r.Address))
                .OrderBy(r => r.Metres)
                .Select(r => r.Address)
                .FirstOrDefault();
        }

        public async Task<Infos.LatLong> GetLatLongByAddressAsync(string address)
        {
            var parts = (address ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng)
                && lat >= -90 && lat <= 90 && lng >= -180 && lng <= 180)
                return new Infos.LatLong { Latitude = parts[0].Trim(), Longitude = parts[1].Trim() };
            if (string.IsNullOrWhiteSpace(address))
                return null;
            if (GeocoderUrl != null)
            {
                var found = JToken.Parse(await Http.GetStringAsync(GeocoderUrl + "/search?q=" + Uri.EscapeDataString(address) + "&format=json&limit=1"));
                var first = found is JArray list ? list.FirstOrDefault() : found;
                return first == null || first["lat"] == null ? null : new Infos.LatLong { Latitude = (string)first["lat"], Longitude = (string)first["lon"] };
            }
            var rows = await Db.TableAsync(null,
                "SELECT ca.addrlatd, ca.addrlgtd FROM galmeliocrm_contactaddress ca LEFT JOIN galmeliocrm_cities ct ON ct.cityid = ca.cityid " +
                "WHERE coalesce(ca.addrlatd, '') <> '' AND coalesce(ca.addrlgtd, '') <> '' AND (" +
                "lower(concat_ws(', ', nullif(ca.addressline1, ''), nullif(ca.addressline2, ''), nullif(ct.cityname, ''))) = lower(@address) " +
                "OR lower(ca.addressname) = lower(@address) OR lower(ca.aliasname) = lower(@address) OR lower(ct.cityname) = lower(@address)) " +
                "ORDER BY ca.geotaggeddate DESC NULLS LAST, ca.contactaddressid DESC LIMIT 1",
                new List<Parameter> { new Parameter("address", address.Trim()) });
            if (rows.Rows.Count == 0)
                return null;
            return new Infos.LatLong { Latitude = rows.Rows[0]["addrlatd"].ToString(), Longitude = rows.Rows[0]["addrlgtd"].ToString() };
        }

        private static readonly HttpClient Http = new HttpClient();

        private static double Parse(object value) => double.Parse(value.ToString(), CultureInfo.InvariantCulture);
    }
}
