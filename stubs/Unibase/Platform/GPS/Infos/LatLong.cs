namespace Unibase.Platform.GPS.Infos
{
    /// <summary>Stand-in (Unibase platform): the coordinates found for an address.</summary>
    public class LatLong
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
