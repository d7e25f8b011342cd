using System.Threading.Tasks;

namespace Unibase.Platform.GPS.Managers
{
    /// <summary>Stand-in (Unibase platform): distances between coordinates and the address of a coordinate.</summary>
    public interface IGPSLocationManager
    {
        /// <summary>Great-circle distance in metres between two points given in degrees.</summary>
        Task<double> GetDistanceAsync(double latitude1, double longitude1, double latitude2, double longitude2);
        Task<string> GetAddressAsync(double latitude, double longitude);
        /// <summary>The coordinates of an address, or null when the address cannot be placed.</summary>
        Task<Infos.LatLong> GetLatLongByAddressAsync(string address);
    }
}
