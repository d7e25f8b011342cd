namespace Unibase.Platform.Apps.Enums
{
    /// <summary>Stand-in (Unibase platform): the statusid of a row (1 active, 2 inactive).</summary>
    public enum EntityStatus
    {
        Active = 1,
        Inactive = 2
    }
}
