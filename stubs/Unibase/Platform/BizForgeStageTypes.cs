namespace Unibase.Platform
{
    /// <summary>Stand-in (Unibase platform): the workflow types of a stage (a stage's refstatusid, as RefStatus).</summary>
    public enum BizForgeStageTypes
    {
        Draft = 1,
        Confirmed = 2,
        Cancelled = 3,
        Locked = 4
    }
}
