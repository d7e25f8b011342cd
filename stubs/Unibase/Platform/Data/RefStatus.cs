namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the kind of a workflow stage (a stage's refstatusid).</summary>
    public enum RefStatus
    {
        Draft = 1,
        Confirmed = 2,
        Cancelled = 3,
        Locked = 4
    }
}
