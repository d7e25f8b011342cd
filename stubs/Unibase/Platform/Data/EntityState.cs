namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): which rows a read takes by their state.</summary>
    public enum EntityState
    {
        Active = 1,
        Deleted = 2,
        Both = 3
    }
}
