namespace Galmelio.PM.Objects
{
    /// <summary>
    /// The task type names the task form stores in its tasktype column.
    /// </summary>
    public static class TaskType
    {
        public const string Milestone = "Milestone";
    }
}
