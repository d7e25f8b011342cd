/*
 * Request object for an issue on a task: id, owning task id, name, list status and ordering index.
 */
namespace Galmelio.PM.Requests
{
    using Unibase.Platform.Data;

    public class TaskIssue : BaseRequest
    {
        public long IssueId { get; set; }
        public long TaskId { get; set; }
        public string IssueName { get; set; }
        public bool IssuesListStatus { get; set; }
        public int IssueListIndex { get; set; }
    }
}
