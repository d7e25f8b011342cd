using System;
using System.Threading.Tasks;

namespace Unibase.Platform.GPS.Managers
{
    /// <summary>Stand-in (Unibase platform): the GPS manager; distances by the haversine formula. Geocoding
    /// (GetLatLongByAddressAsync) calls no outside map service: it reads the coordinates an address already
    /// carries ("lat,lng", e.g. "12.9716,77.5946"); any other address is a failed lookup (null), which the
    /// callers handle by leaving the coordinates empty.</summary>
    public class GPSLocationManager : IGPSLocationManager
    {
        private const double EarthRadiusMetres = 6371000d;

        public Task<double> GetDistanceAsync(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180d;
            double dLat = ToRadians(latitude2 - latitude1);
            double dLon = ToRadians(longitude2 - longitude1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(latitude1)) * Math.Cos(ToRadians(latitude2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return Task.FromResult(EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }

        // Reverse geocoding is an outside map service the platform calls; none is reachable here.
        public Task<string> GetAddressAsync(double latitude, double longitude) =>
            throw new NotImplementedException("IGPSLocationManager.GetAddressAsync");
    
        public Task<Infos.LatLong> GetLatLongByAddressAsync(string address)
        {
            var parts = (address ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lng)
                && lat >= -90 && lat <= 90 && lng >= -180 && lng <= 180)
                return Task.FromResult(new Infos.LatLong { Latitude = parts[0].Trim(), Longitude = parts[1].Trim() });
            return Task.FromResult<Infos.LatLong>(null);
        }
    }
}
