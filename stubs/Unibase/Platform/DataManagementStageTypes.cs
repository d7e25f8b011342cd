namespace Unibase.Platform
{
    /// <summary>Stand-in (Unibase platform): the stage ids of the data-management workflow, as RefStatus.</summary>
    public enum DataManagementStageTypes
    {
        Draft = 1,
        Confirmed = 2,
        Cancelled = 3,
        Locked = 4
    }
}
