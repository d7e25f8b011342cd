/*
 * Request object carrying the full field set of a task: ids and references, scheduling dates,
 * assignment, stage, priority, points, text content and timer state. It has no logic of its own,
 * so unset numeric fields read 0, unset flags false and unset strings null.
 */
namespace Galmelio.PM.Requests
{
    using System;
    using Unibase.Platform.Automation.Enums;
    using Unibase.Platform.Data;

    public class Task : BaseRequest
    {
        public long TaskId { get; set; }
        /// <summary>
        /// DueDate, StartDate and TimerStoppedDate are nullable and can be left empty, while
        /// AcceptedDate, ClosedDate, ActualStartDate and ActualEndDate read DateTime.MinValue when
        /// never assigned.
        /// </summary>
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// Both this free-text TaskType and the numeric TaskTypeId exist, and nothing here keeps
        /// them in step.
        /// </summary>
        public string TaskType { get; set; }
        public decimal Points { get; set; }
        public int TaskStatusId { get; set; }
        public long ParentTaskId { get; set; }
        public long AcceptedBy { get; set; }
        public DateTime AcceptedDate { get; set; }
        public DateTime ClosedDate { get; set; }
        public long RuleId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string RefGuid { get; set; }
        public bool IsSystemGenerated { get; set; }
        public long FromUserId { get; set; }
        public DateTime? StartDate { get; set; }
        public AccessType AccessType { get; set; }
        public long RefId { get; set; }
        public int TaskTypeId { get; set; }
        public string Remarks { get; set; }
        public int Percentage { get; set; }
        public long StageId { get; set; }
        /// <summary>
        /// Holds followers as one string rather than a list.
        /// </summary>
        public string Followers { get; set; }
        public long AssignedTo { get; set; }
        public string ImageUrl { get; set; }
        public string Code { get; set; }
        public string AlertTime { get; set; }
        public long SeriesId { get; set; }
        public int PriorityId { get; set; }
        public DateTime ActualStartDate { get; set; }
        public DateTime ActualEndDate { get; set; }
        public bool IsReopened { get; set; }
        public decimal Duration { get; set; }
        public long InstalledAppId { get; set; }
        public string Timer { get; set; }
        public DateTime? TimerStoppedDate { get; set; }
        public bool IsTaskPause { get; set; }
    }
}
