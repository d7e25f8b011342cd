namespace Unibase.Platform.Data.Enums
{
    /// <summary>Stand-in (Unibase platform): how far a user's permission on a form reaches.</summary>
    public enum PermissionLevel
    {
        None = 0,
        Denied,
        Self,
        Own,
        Team,
        UnderMe,
        Reporting,
        Branch,
        Global,
        ViewAccess
    }
}
