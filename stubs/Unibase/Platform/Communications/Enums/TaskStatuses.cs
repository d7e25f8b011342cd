namespace Unibase.Platform.Communications.Enums
{
    /// <summary>Stand-in (Unibase platform): the workflow status of a task (its stage's refstatusid).</summary>
    public enum TaskStatuses
    {
        Completed = (int)Unibase.Data.StageStatuses.Completed
    }
}
