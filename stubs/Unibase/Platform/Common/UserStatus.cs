namespace Unibase.Platform.Common
{
    /// <summary>Stand-in (Unibase platform): a user's or record's statusid (1 active, 2 inactive).</summary>
    public enum UserStatus
    {
        Active = 1,
        InActive = 2
    }
}
