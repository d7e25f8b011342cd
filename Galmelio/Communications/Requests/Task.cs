/*
 * Carries every field of a task between callers and the task manager; TaskAutomationProvider fills
 * only a subset and leaves the rest at their defaults before passing it to SaveTask. Nullable
 * dates mark values that may be absent.
 */
using System;
using Unibase.Platform.Automation.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Communications.Requests
{
    public class Task : BaseRequest
    {
        /// <summary>
        /// Set to 0 by the automation provider when it creates a new task.
        /// </summary>
        public long TaskId { get; set; }
        public long SeriesId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Code { get; set; }
        public long InstalledAppId { get; set; }
        public long FromUserId { get; set; }
        public long AcceptedBy { get; set; }
        /// <summary>
        /// The provider fills this with the current UTC time and sets AcceptedBy to the calling
        /// user.
        /// </summary>
        public DateTime? AcceptedDate { get; set; }
        public DateTime? ClosedDate { get; set; }
        public string TaskUrl { get; set; }
        public int WorkflowId { get; set; }
        public int TaskStatusId { get; set; }
        public long RuleId { get; set; }
        public long ParentTaskId { get; set; }
        /// <summary>
        /// Absolute UTC deadline computed from the rule's minute count; null when the rule sets no
        /// limit.
        /// </summary>
        public DateTime? MaxResTime { get; set; }
        public string AssignedRoles { get; set; }
        public string AssignedUsers { get; set; }
        public long RejectStageId { get; set; }
        public long ApproveStageId { get; set; }
        public int DelayTime { get; set; }
        public long RuleActionId { get; set; }
        /// <summary>
        /// Held as text: the provider stores either the record's primary key converted to a string
        /// or, for parent actions, a token column's value.
        /// </summary>
        public string RefId { get; set; }
        public string RefGuid { get; set; }
        public int AccessTypeId { get; set; }
        public long StageId { get; set; }
        public DateTime StageUpdatedDate { get; set; }
        public long ReasonId { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Holds a single user id, so each recipient's task is saved with its own value here.
        /// </summary>
        public long AssignedTo { get; set; }
        public string ExecutedActionId { get; set; }
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// Declared as decimal, but the provider fills it from an Int32 conversion, so automated
        /// tasks only ever get whole numbers.
        /// </summary>
        public decimal Points { get; set; }
        public string Followers { get; set; }
        public string AlertTime { get; set; }
        public int PriorityId { get; set; }
        public string SystemNotes { get; set; }
        public bool IsSystemGenerated { get; set; }
        public string GroupName { get; set; }
        public string ParentGroupName { get; set; }
        public long CommentId { get; set; }
        public AccessType AccessType { get; set; }
        public int ResultActionId { get; set; }
        public string CommentBody { get; set; }
        public decimal Latd { get; set; }
        public decimal Lgtd { get; set; }
        public bool IsFutureTask { get; set; }
        public DateTime AlertDate { get; set; }
        public DateTime? ActualStartDate { get; set; }
        public DateTime? ActualEndDate { get; set; }
        public string Timer { get; set; }
        public bool IsTaskPause { get; set; }
        public DateTime? PauseDate { get; set; }
        public DateTime? TimerStoppedDate { get; set; }
        public bool IsTaskStopped { get; set; }
        public bool IsResumeTask { get; set; }
        public decimal Duration { get; set; }
        public decimal ActualDuration { get; set; }
        public int TaskTypeId { get; set; }
        public string TaskType { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsReopened { get; set; }
        /// <summary>
        /// The form ids and their record ids stay 0 when the rule action leaves the matching
        /// settings empty.
        /// </summary>
        public long ApprovalFormId { get; set; }
        public long ApprovalFormPkId { get; set; }
        public long RejectFormId { get; set; }
        public long RejectFormPkId { get; set; }
        /// <summary>
        /// Both key texts are copied straight from the rule action's BString12 and BString13
        /// settings.
        /// </summary>
        public string ConfirmKeyText { get; set; }
        public string RejectKeyText { get; set; }
        /// <summary>
        /// Set only for parent actions, from the Tokens column named by String3.
        /// </summary>
        public string ParentRefGuid { get; set; }
    }
}
