namespace Unibase.Platform.GPS.Infos
{
    /// <summary>Stand-in (Unibase platform): a point on the map.</summary>
    public class GPSLocation
    {
        public long Id { get; set; }
        public long ContactId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
