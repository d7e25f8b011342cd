namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): the kinds of workflow stage (a stage's RefStatusId).</summary>
    public enum StageStatuses
    {
        NotStarted = 1,
        Planning = 2,
        Started = 3,
        InProgress = 4,
        Confirmed = 5
    }
}
