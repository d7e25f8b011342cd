/*
 * Request object for a task dependency: its id, owning task id, name, numeric type and boolean
 * status.
 */
namespace Galmelio.PM.Requests
{
    using Unibase.Platform.Data;

    public class TaskDependent : BaseRequest
    {
        public long DependentId { get; set; }
        public long TaskId { get; set; }
        public string DependentName { get; set; }
        public int DependentType { get; set; }
        public bool DependentStatus { get; set; }
    }
}
