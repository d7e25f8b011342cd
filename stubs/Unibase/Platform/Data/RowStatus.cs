namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the status of a row (statusid); the code names each
    /// state in several spellings.</summary>
    public enum RowStatus
    {
        Active = 1, Activated = Active, Enabled = Active,
        Inactive = 0, Deactivated = Inactive, Disabled = Inactive,
        Deleted = 2
    }
}
