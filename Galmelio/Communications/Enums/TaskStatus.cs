/*
 * Numeric codes for task status, a task's decision result and the kind of task; every member
 * starts at 1, so an enum's default 0 matches none.
 */
namespace Galmelio.Communications.Enums
{
    public enum TaskStatus
    {
        Draft = 1,
        Approval = 2,
        Active = 3,
        Inprogress = 4,
        Closed = 5,
        Onhold = 6,
        Aborted = 7
    }
    public enum TaskResult
    {
        Accept = 1,
        Reject = 2,
        Completed = 3,
        Hold = 4

    }
    public enum TaskType
    {
        Todo = 1,
        WorkflowTask = 2,
        Group = 3,
        Normal = 4,
        UnPlanned = 5,
        Recurring = 6,
        Task = 7
    }
}
