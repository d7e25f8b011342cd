namespace Unibase.Platform.GPS.Infos
{
    /// <summary>Stand-in (Unibase platform): a point on the map.</summary>
    public class GPSLocation
    {
    }
}
