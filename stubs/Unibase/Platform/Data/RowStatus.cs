namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the status of a row, stored as its integer value in StatusId.</summary>
    public enum RowStatus
    {
        Active = 1,
        Inactive = 2,
        Enabled = 3,
        Disabled = 4,
        Activated = 5,
        Deactivated = 6
    }
}
