/*
 * Declares the asynchronous operations a project-management manager offers over tasks, projects,
 * work-session timers and logs, team members, task groups, checklists, dependents, issues and
 * milestones. Reads take a SelectRequest and return a SelectResponse. That response is typed to an
 * entity or list for some members, carries a Json payload for others, and is untyped for the rest.
 * Writes take an ActionRequest and return an ActionResponse. The interface is partial and extends
 * IManager, so it may have more members declared elsewhere.
 */
using Galmelio.PM.Infos;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Themes.Requests;

namespace Galmelio.PM.Managers
{
    public partial interface ITaskManager : IManager
    {
        /// <summary>
        /// Infos.Task is qualified because System.Threading.Tasks is also imported. The outer
        /// Task&lt;&gt; is the awaitable, and the inner one is the returned task entity.
        /// </summary>
        Task<SelectResponse<Infos.Task>> GetTaskAsync(SelectRequest request, long TaskId);
        Task<SelectResponse<List<Project>>> GetProjectsAsync(SelectRequest request);
        Task<SelectResponse<Project>> GetProjectAsync(SelectRequest request, long ProjectId);
        Task<SelectResponse> GetTaskByAssignToAndRefStatusAsync(SelectRequest request, long ContactId, long Refstatus);
        Task<SelectResponse> GetLatestTimerDetailsAsync(SelectRequest request, long TaskId);
        Task<SelectResponse> GetSessionLogAsync(SelectRequest request, long SessionId);
        Task<SelectResponse> GetSessionLogDetailsAsync(SelectRequest request, long TaskId);
        Task<SelectResponse> GetSessionLogsAsync(SelectRequest request, long TaskId);
        /// <summary>
        /// Both session updates accept a dynamic object, so the compiler checks none of the fields
        /// callers pass. Which fields are read is decided by the implementation.
        /// </summary>
        Task<ActionResponse> UpdateSessionLogEndDateAsync(ActionRequest request, dynamic obj);
        Task<SelectResponse> GetSessionLogBySessionIdAsync(SelectRequest request, long SessionId);
        Task<ActionResponse> UpdateSessionAsync(ActionRequest request, dynamic obj);
        /// <summary>
        /// Requests.Task is the request-side shape of a task, distinct from the Infos.Task returned
        /// by GetTaskAsync.
        /// </summary>
        Task<ActionResponse> UpdateTimerAsync(ActionRequest request, Requests.Task obj);
        Task<SelectResponse> GetSessionAsync(SelectRequest request, long SessionId);
        Task<ActionResponse> DeleteSessionAsync(ActionRequest request, long SessionId);
        /// <summary>
        /// Dates and the timer value are passed as strings, so their format is fixed by the
        /// implementation rather than by this signature. The two flags mark direct completion and
        /// manual entry.
        /// </summary>
        Task<ActionResponse> UpdateTaskDateAsync(ActionRequest request, long TaskId, string ActualStartDate, string ActualEndDate, string Timer, bool IsDirectComplete, bool IsManual);
        Task<ActionResponse> SaveSessionLogAsync(ActionRequest request, Requests.SessionLog obj);
        /// <summary>
        /// Returns a plain bool instead of an ActionResponse, so callers get no message or error
        /// detail from this check.
        /// </summary>
        Task<bool> ValidateSessionLogAsync(ActionRequest request, long TaskId);
        Task<ActionResponse> ErasePauseButtonAsync(ActionRequest request, Requests.Task obj);
        Task<ActionResponse> SaveTeamMemberAsync(ActionRequest request, Requests.TeamMember obj);
        Task<SelectResponse> GetTeammembersByProjectTeamAsync(SelectRequest request, long ProjectTeamId);
        Task<ActionResponse> DeleteTeamMembersAsync(ActionRequest request, long ProjectTeamId);
        Task<SelectResponse<List<TeamMember>>> GetTeammembersAsync(SelectRequest request);
        Task<SelectResponse<Json>> GetTaskGroupsAsync(SelectRequest request);
        /// <summary>
        /// The paging arguments here run search, Pagesize, PageIndex. The GetTaskGroupsAsync
        /// overload below orders them PageIndex, Pagesize, search. Both page values are ints, so a
        /// positional call that swaps them still compiles.
        /// </summary>
        Task<SelectResponse<List<TeamMember>>> GetTeamMembersByProjectTeamIdAsync(SelectRequest request, long ProjectTeamId, string search, int Pagesize, int PageIndex);
        Task<SelectResponse> GetCheckListAsync(SelectRequest request, long CheckListId);
        Task<SelectResponse> GetDependentAsync(SelectRequest request, long DependentId);
        Task<ActionResponse> DeleteCheckListAsync(ActionRequest request, long CheckListId);
        Task<ActionResponse> DeleteDependentAsync(ActionRequest request, long DependentId);
        Task<ActionResponse> UpdateCheckListStatusAsync(ActionRequest request, Requests.CheckList obj);
        Task<ActionResponse> UpdateDependentStatusAsync(ActionRequest request, Requests.TaskDependent obj);
        /// <summary>
        /// This name differs from GetCheckListAsync above only in letter case, and both take
        /// (SelectRequest, long). This one is keyed by TaskId and the other by CheckListId.
        /// </summary>
        Task<SelectResponse<Json>> GetChecklistAsync(SelectRequest request, long TaskId);
        Task<SelectResponse<Json>> GetDependentsAsync(SelectRequest request, long TaskId);
        Task<SelectResponse<Json>> GetIssueAsync(SelectRequest request, long IssueId);
        Task<ActionResponse> DeleteIssueAsync(ActionRequest request, long IssueId);
        Task<ActionResponse> UpdateIssueListStatusAsync(ActionRequest request, Requests.TaskIssue obj);
        Task<ActionResponse> DeleteTaskAsync(ActionRequest request, long TaskId);
        Task<SelectResponse<Json>> GetMilestoneAsync(SelectRequest request, long MilestoneId);
        /// <summary>
        /// Status changes take the target RowStatus directly rather than a request object.
        /// </summary>
        Task<ActionResponse> ChangeMileStoneStatusAsync(ActionRequest request, long Id, RowStatus NewStatus);
        Task<ActionResponse> ChangeProjectTeamStatusAsync(ActionRequest request, long Id, RowStatus NewStatus);
        Task<SelectResponse<Json>> GetTeamMemberAsync(SelectRequest request, long TeamMemberId);
        Task<ActionResponse> DeleteTeamMemberAsync(ActionRequest request, long TeamMemberId);
        Task<SelectResponse<Json>> GetTasksAsync(SelectRequest request);
        Task<SelectResponse<Json>> GetAssignToTasksAsync(SelectRequest request, long MemberId);
        Task<SelectResponse<Json>> GetProjectTeamAsync(SelectRequest request, long ProjectTeamId);
        Task<SelectResponse<Json>> GetTaskGroupsAsync(SelectRequest request, long ProjectTeamId, int PageIndex, int Pagesize, string search);
        Task<ActionResponse> RemoveTaskGroupsAsync(ActionRequest request, long ProjectTeamId, long TaskGroupId);
        Task<SelectResponse<Json>> GetIssuesAsync(SelectRequest request, long TaskId);
        Task<SelectResponse<Infos.Task>> GetTaskByVersionGuidAsync(SelectRequest request, string VersionGuid);
        /// <summary>
        /// Unlike the other reads, this takes an ActionRequest plus a ListWidget and returns
        /// object, so callers must cast the result.
        /// </summary>
        Task<object> GetTaskSummaryDataAsync(ActionRequest arequest, ListWidget DynamicParameter);
        Task<SelectResponse<Json>> GetTaskSummaryAsync(SelectRequest request, string FromDate, string ToDate, long ProjectId, string Name);
        Task<ActionResponse> UpdateMilestoneStageAsync(ActionRequest request);
        Task<ActionResponse> UpdateIsReopenedAsync(ActionRequest request, long TaskId);
        Task<ActionResponse> DeleteTeamMemberfromProjectAsync(ActionRequest request, long TeamMemberId);
        Task<SelectResponse<Json>> getTaskSkillByIdAsync(SelectRequest request, long Id);
    }
}
