using System;

namespace Unibase.Platform.Communications.Requests
{
    /// <summary>Stand-in (Unibase platform): a task to save: a new one when TaskId is 0, else the changes of
    /// that task.</summary>
    public class Task
    {
        public long TaskId { get; set; }
        public long FromUserId { get; set; }
        public string Subject { get; set; }
        public string RefId { get; set; }
        public string RefGuid { get; set; }
        public string ParentRefGuid { get; set; }
        public long AssignedTo { get; set; }
        public string Body { get; set; }
        public long AcceptedBy { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public DateTime? ClosedDate { get; set; }
        public int TaskStatusId { get; set; }
        public long RuleId { get; set; }
        public long ParentTaskId { get; set; }
        public long RuleActionId { get; set; }
        public DateTime? StartDate { get; set; }
        public int AccessTypeId { get; set; }
        public long StageId { get; set; }
        public long InstalledAppId { get; set; }
        public string AlertTime { get; set; }
        public int PriorityId { get; set; }
        public string ExecutedActionId { get; set; }
        public long ApprovalFormId { get; set; }
        public long ApprovalFormPkId { get; set; }
        public long RejectFormId { get; set; }
        public long RejectFormPkId { get; set; }
        public decimal Duration { get; set; }
        public DateTime? ActualStartDate { get; set; }
        public DateTime? ActualEndDate { get; set; }
    }
}
