namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the statusid of a row (1 active, 2 inactive); the other
    /// names are the same two values.</summary>
    public enum RowStatus
    {
        None = 0,
        Active = 1,
        Inactive = 2,
        Activated = Active,
        Deactivated = Inactive,
        Enabled = Active,
        Disabled = Inactive
    }
}
