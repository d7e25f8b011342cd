/*
 * Exposes API actions and selects for task issues, milestones, team members, project teams and
 * task groups, plus task deletion and a task summary widget. Most reads build a Select over one
 * table, AND an equality on the key into the filter already on the SelectRequest, sort descending
 * by that key and pass the query to GetJsonAsync. Writes reuse those reads to check that a row
 * exists, then save or delete through _repository or _dbContext. The reads change the
 * SelectRequest they receive (filter, sort, paging), so a request reused across calls keeps those
 * conditions. A project team's task groups are held as a pipe-delimited id string in TaskGroupIds,
 * which GetTaskGroupsAsync parses and RemoveTaskGroupsAsync rewrites.
 */
using System;
using Unibase.Platform;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Core.Helpers;
using System.ComponentModel;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Security.Principal;
using Galmelio.PM.Infos;

namespace Galmelio.PM.Managers
{
    internal partial class TaskManager : BaseManager, ITaskManager
    {

        /// <summary>
        /// Updates one column, IssuesListStatus, on the GalmelioPM_TaskIssues row whose IssueId
        /// equals obj.IssueId, inside a transaction opened on the request.
        /// </summary>
        [ActionMethod(ApiName = "update issuelist status", AppName = "pm", Description = "update issuelist status", UniqueName = "unibase_pm_update_issuelist_status", MethodName = "updateissuestatus", ModuleName = "tasks", PackageName = "unibase")]
        public async Task<ActionResponse> UpdateIssueListStatusAsync(ActionRequest request, Requests.TaskIssue obj)
        {
            // StartedLocal is true only when this call opened the transaction, so every commit and
            // rollback below is skipped when an outer caller owns it and must finish it.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);
                    var issueinfo = await GetIssueAsync(srequest,obj.IssueId);
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    // IsNewEntity = false with PkColumn and Id makes the save target the existing
                    // row with that IssueId rather than add a new one.
                    var options = new EntityOptions()
                    {
                        IsNewEntity = false,
                        PkColumn = "IssueId",
                        Id = obj.IssueId,
                        TableName = "GalmelioPM_TaskIssues"
                    };

                    // The dictionary holds just this key, so no other column of the row is
                    // written.
                    dict.Add("IssuesListStatus", obj.IssuesListStatus);

                    ActionResponse result = await _repository.SaveAsync(request, options, dict);

                    if (result.Status == ResponseStatus.Failed)
                    {
                        // A failed save is rolled back and its response is returned to the caller.
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return result;
                    }
                    // Commit happens only after a save that did not report Failed.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                }
                catch (Exception)
                {
                    // Any exception, from the read or the save, is rolled back and mapped to the
                    // fixed code "417"; the exception's own message is not returned.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("417", "IssueList Status updated failed.");
                }
            }
            // Reached only after the commit path, since every failure returns earlier.
            return ActionResponse.CreateSuccessResponse("IssueList Status updated successfully.");
        }

        /// <summary>
        /// Removes a task row with a direct SQL DELETE, but only when GetTaskAsync finds the
        /// TaskId; an unknown TaskId deletes nothing and still gets the same success response.
        /// </summary>
        [ActionMethod(ApiName = "delete task", AppName = "pm", Description = "delete task by taskid", UniqueName = "unibase_pm_tasks_deletetask", MethodName = "deletetask", ModuleName = "tasks", PackageName = "unibase",
      ParamName1 = "taskid")]
        public async Task<ActionResponse> DeleteTaskAsync(ActionRequest request, long TaskId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            var __TableName = "unibasecommunications_tasks";
            var __PkColumn = "TaskId";
            var taskinfo = await GetTaskAsync(sRequest, TaskId);
            // The task lookup is read back as a list of row dictionaries, and its count serves as
            // the existence check.
            var SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(taskinfo.Result.ToString());
            int ReturnValue = 0;
          
            if (SystemTextJson.Count > 0)
            {
                // Table and key names come from the fixed locals above; the TaskId itself is bound
                // as the @PkId parameter rather than placed in the SQL text.
                var sql = $@"DELETE FROM {__TableName} WHERE {__PkColumn}=@PkId";
                var parameters = new List<Parameter>();
                parameters.Add(new Parameter("@PkId", TaskId));
                var connection = GetConnectionAsync(request);
                // The affected-row count lands in ReturnValue but does not change the response.
                ReturnValue = await _dbContext.ExecuteAsync(connection, sql, InstructionType.Sql, parameters);
             
            }
            return ActionResponse.CreateSuccessResponse("Task deleted successfully");
        }

        /// <summary>
        /// Returns the milestone row(s) from galmeliopm_milestones matching MilestoneId, as JSON.
        /// </summary>
        public async Task<SelectResponse<Unibase.Platform.Data.Json>> GetMilestoneAsync(SelectRequest request, long MilestoneId)
        {
            var select = new Select()
                   .AllColumns()
                   .From("galmeliopm_milestones");

            // The caller's existing filter is kept and the key condition ANDed onto it, then
            // stored back on the request, so the request still carries this condition afterwards.
            var exp = request.Filter();
            exp &= Exp.Eq(("MileStoneId"), MilestoneId);
            request.Filter(exp);
            var SelectOptions = new SelectOptions()
            {
                DefaultSort = "MileStoneId",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };


            // Overwrites any sort the caller set on the request with MileStoneId descending.
            request.SortBy(new SortList()
            {
                new Sort("MileStoneId", SortOrder.Descending)
            });

            SelectResponse<Unibase.Platform.Data.Json> data = await GetJsonAsync(request, "", SelectOptions);
            return data;
        }



        /// <summary>
        /// Sets StatusId on a milestone to the numeric value of NewStatus and reports a message
        /// chosen by that status.
        /// </summary>
        [ActionMethod(ApiName = "change milestone status", AppName = "pm", Description = "change milestone status", UniqueName = "unibase_pm_update_milestone_status", MethodName = "changemilestonestatus", ModuleName = "tasks", PackageName = "unibase",
          ParamName1 = "milestoneid", ParamName2 = "statusid")]
        public async Task<ActionResponse> ChangeMileStoneStatusAsync(ActionRequest request, long Id, RowStatus NewStatus)
        {
            AppIdentity identity = request.Identity;
            // A request without an identity is rejected with code "1" before any transaction is
            // opened.
            if (identity == null)
            {
                return ActionResponse.CreateErrorResponse("1", "InvalidToken");
            }

            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                SelectResponse<Unibase.Platform.Data.Json> entity = await GetMilestoneAsync(selectRequest, Id);
                // The status is written only if the milestone exists. A failed save is rolled
                // back and returned; otherwise success is reported.
                var SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(entity.Result.Data);
                if (SystemTextJson.Count > 0)
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    var options = new EntityOptions()
                    {
                        IsNewEntity = false,
                        PkColumn = "MileStoneId",
                        Id = Id,
                        TableName = "galmeliopm_milestones"
                    };

                    // The enum is stored by its integer value, so StatusId holds (int)NewStatus.
                    dict.Add("StatusId", (int)NewStatus);

                    ActionResponse result = await _repository.SaveAsync(request, options, dict);
                    if (result.Status == ResponseStatus.Failed)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return result;
                    }

                }
                // For any status other than Activated or Deactivated the message stays empty, yet
                // a success response is still returned.
                string msg = "";
                if (NewStatus == RowStatus.Activated)
                {
                    msg = "Milestone Activated successfully";
                }
                else if (NewStatus == RowStatus.Deactivated)
                    msg = "Milestone De-Activated successfully";

                // This commit also runs when the milestone was not found, in which case nothing
                // was written. No catch exists here, so exceptions from the read or save propagate
                // to the caller.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse(msg);
            }
        }

        /// <summary>
        /// Same lookup pattern as GetMilestoneAsync, over GalmelioPM_TeamMembers keyed by
        /// TeamMemberId.
        /// </summary>
        public async Task<SelectResponse<Unibase.Platform.Data.Json>> GetTeamMemberAsync(SelectRequest request, long TeamMemberId)
        {
            var select = new Select()
                   .AllColumns()
                   .From("GalmelioPM_TeamMembers");

            var exp = request.Filter();
            exp &= Exp.Eq(("TeamMemberId"), TeamMemberId);
            request.Filter(exp);
            var SelectOptions = new SelectOptions()
            {
                DefaultSort = "TeamMemberId",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };


            request.SortBy(new SortList()
            {
                new Sort("TeamMemberId", SortOrder.Descending)
            });

            SelectResponse<Unibase.Platform.Data.Json> data = await GetJsonAsync(request, "", SelectOptions);
            return data;
        }


        /// <summary>
        /// Deletes a team member and returns success whether or not the member existed.
        /// </summary>
        [ActionMethod(ApiName = "delete teammember", AppName = "pm", Description = "delete teammember by teammemberid", UniqueName = "unibase_pm_tasks_teammember_deleteteammember", MethodName = "deleteteammember", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "teammemberid")]
        public async Task<ActionResponse> DeleteTeamMemberAsync(ActionRequest request, long TeamMemberId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            var teammembers = await GetTeamMemberAsync(sRequest, TeamMemberId);
            // Called before the existence check and unconditionally, so it runs even for an id
            // with no team member row; its response is not examined.
            var select2 = await DeleteTeamMemberfromProjectAsync(request, TeamMemberId);
            var SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(teammembers.Result.Data);
            // The row itself is deleted through _repository only when the lookup returned at least
            // one row.
            if (SystemTextJson.Count > 0)
            {
                var entityoptions = new EntityOptions
                {
                    TableName = "GalmelioPM_TeamMembers",
                    PkColumn = "TeamMemberId",
                    Id = TeamMemberId
                };
                var deleteinfo = await _repository.DeleteAsync(request, entityoptions);
             
            }
            return ActionResponse.CreateSuccessResponse("Team Member deleted successfully");
        }

        /// <summary>
        /// Adds no filter of its own: it returns whatever the request's current filter selects from
        /// unibasecommunications_tasks, newest TaskId first.
        /// </summary>
        public async Task<SelectResponse<Unibase.Platform.Data.Json>> GetTasksAsync(SelectRequest request)
        {

            var select = new Select()
                   .AllColumns()
                   .From("unibasecommunications_tasks");
            var SelectOptions = new SelectOptions()
            {
                DefaultSort = "TaskId",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };


            request.SortBy(new SortList()
            {
                new Sort("TaskId", SortOrder.Descending)
            });

            SelectResponse<Unibase.Platform.Data.Json> data = await GetJsonAsync(request, "", SelectOptions);
            return data;
        }

        [SelectMethod(ApiName = "get assigntasks", AppName = "pm", Description = "get assigntasks by memberid", UniqueName = "unibase_pm_tasks_getassigntask", MethodName = "getassigntotasks", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "memberid")]
        public async Task<SelectResponse<Unibase.Platform.Data.Json>> GetAssignToTasksAsync(SelectRequest request, long MemberId)
        {
            // Narrows the request to tasks whose assignedto equals MemberId, then lets
            // GetTasksAsync run the query with that filter.
            var exp = request.Filter();
            exp &= Exp.Eq(("assignedto"), (MemberId));
            request.Filter(exp);
            SelectResponse<Unibase.Platform.Data.Json> InfoList = await GetTasksAsync(request);
            return InfoList;
        }

        /// <summary>
        /// Same lookup pattern, over GalmelioPM_ProjectTeams keyed by ProjectTeamId;
        /// GetTaskGroupsAsync and RemoveTaskGroupsAsync read its taskgroupids column.
        /// </summary>
        public async Task<SelectResponse<Unibase.Platform.Data.Json>> GetProjectTeamAsync(SelectRequest request, long ProjectTeamId)
        {
            var select = new Select()
                   .AllColumns()
                   .From("GalmelioPM_ProjectTeams");

            var exp = request.Filter();
            exp &= Exp.Eq(("ProjectTeamId"), ProjectTeamId);
            request.Filter(exp);
            var SelectOptions = new SelectOptions()
            {
                DefaultSort = "ProjectTeamId",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };


            request.SortBy(new SortList()
            {
                new Sort("ProjectTeamId", SortOrder.Descending)
            });

            SelectResponse<Unibase.Platform.Data.Json> data = await GetJsonAsync(request, "", SelectOptions);
            return data;
        }

        /// <summary>
        /// Lists the task groups assigned to a project team, paged and optionally filtered by name.
        /// </summary>
        [SelectMethod(ApiName = "get taskgroupList", ParamName1 = "projectteamid", ParamName2 = "pageindex", ParamName3 = "pagesize", ParamName4 = "search",
          AppName = "pm", Description = "get taskgroups by projectteamid", UniqueName = "unibase_pm_projects_getprojecttaskgroups", MethodName = "gettaskgroups", ModuleName = "tasks", PackageName = "unibase")]
        public async Task<SelectResponse<Unibase.Platform.Data.Json>> GetTaskGroupsAsync(SelectRequest request, long ProjectTeamId, int PageIndex, int Pagesize, string search)
        {
            try
            {
                // The filter is read before GetProjectTeamAsync is called, and that call also sets
                // a filter on this same request.
                var exp = request.Filter();
                SelectResponse<Unibase.Platform.Data.Json> projectteamInfo = await GetProjectTeamAsync(request, ProjectTeamId);
                // The first returned row is used; if no project team matches, indexing [0] throws
                // and the catch below turns it into an error response.
                var jsonRes = JsonHelper.DeserializeJson(projectteamInfo.Result.Data, typeof(IDictionary<string, object>[])) as IDictionary<string, object>[];
                var taskgroupIds = jsonRes[0]["taskgroupids"];

                if (taskgroupIds != null)
                {
                    // Example: "|3|7|" trims to "3|7", becomes "3,7" and then the array [3, 7],
                    // giving TaskGroupId IN (3, 7). An empty or non-numeric token, such as from
                    // "3||7", makes Convert.ToInt64 throw and ends in the error response.
                    var ids = jsonRes[0]["taskgroupids"].ToString().TrimStart('|').TrimEnd('|');

                    var Taskgroupids = ids.Replace("|", ",");

                    string[] splt = Taskgroupids.Split(",");
                    long[] terms = new long[splt.Length];

                    for (int items = 0; items < splt.Length; items++)
                    {
                        terms[items] = Convert.ToInt64(splt[items]);
                    }
                    exp &= Exp.In(("TaskGroupId"), terms);
                }
                else
                {
                    // A null column gives a TaskGroupId = 0 condition. A stored "0" from
                    // RemoveTaskGroupsAsync parses to [0], which gives the same single-id
                    // condition through the IN branch.
                    exp &= Exp.Eq(("TaskGroupId"), 0);
                }

                // The literal string "null" is treated the same as no search text.
                if (!string.IsNullOrEmpty(search) && search != "null")
                {
                    exp &= Exp.Like(("taskgroupname"), search);
                }
                request.Filter(exp);
                // Paging is applied to the same request, after all filter conditions are set.
                request.SetPaging(PageIndex, Pagesize);
                // The one-argument GetTaskGroupsAsync overload runs the query with the filtered,
                // paged request.
                SelectResponse<Unibase.Platform.Data.Json> InfoList = await GetTaskGroupsAsync(request);
                return InfoList;
            }
            catch (System.Exception ex)
            {
                // Any exception becomes an error response whose code comes from GetErrorCodeAsync,
                // using the class name, method name and exception message.
                return SelectResponse<Unibase.Platform.Data.Json>.CreateErrorResponse(GetErrorCodeAsync(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
            }

        }





        /// <summary>
        /// Takes one task group id out of a project team's TaskGroupIds string and saves the
        /// shortened string back inside a transaction.
        /// </summary>
        [ActionMethod(ApiName = "remove taskgroup", AppName = "pm", Description = "remove taskgroup by projectteamid", UniqueName = "unibase_pm_tasks_taskgroups_removetaskgroups", MethodName = "removetaskgroup", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "projectteamid", ParamName2 = "taskgroupid")]
        public async Task<ActionResponse> RemoveTaskGroupsAsync(ActionRequest request, long ProjectTeamId, long TaskGroupId)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);
                    var entity = await GetProjectTeamAsync(srequest, ProjectTeamId);

                    var jsonRes = JsonHelper.DeserializeJson(entity.Result.Data, typeof(IDictionary<string, object>[])) as IDictionary<string, object>[];
                    // A null taskgroupids value makes ToString throw here, which the catch below
                    // returns as an error response.
                    var ids = jsonRes[0]["taskgroupids"].ToString();

                    string str = ids;
                    string AssignTaskGroups = "";
                    // TaskGroupIds is a pipe-delimited list of ids. Matching compares whole
                    // tokens, so an id such as 1 does not match inside 12 or 21.
                    string padded = "|" + str + "|";
                    // Example: stored "3|12|7" and TaskGroupId 12 give padded "|3|12|7|"; removing
                    // "|12|" leaves "|3|7|", and trimming one character from each end saves "3|7".
                    string key = "|" + TaskGroupId.ToString() + "|";
                    // Repeated Replace is needed for back-to-back duplicates, which share a pipe:
                    // "|12|12|" becomes "|12|" after one pass and needs a second. An id not in the
                    // list leaves the stored string unchanged, yet it is still saved.
                    if (padded.Contains(key))
                    {
                        // Every occurrence is removed, not just the first.
                        while (padded.Contains(key)) padded = padded.Replace(key, "|");
                        // When the id was the only entry and had no pipes beside it, the column
                        // is set to "0" instead of an empty string. GetTaskGroupsAsync would parse
                        // that "0" as a single TaskGroupId of 0.
                        AssignTaskGroups = padded.Length > 1 ? padded.Substring(1, padded.Length - 2) : "0";
                    }
                    else { AssignTaskGroups = str; }

                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    var options = new EntityOptions()
                    {
                        IsNewEntity = false,
                        PkColumn = "ProjectTeamId",
                        Id = ProjectTeamId,
                        TableName = "GalmelioPM_ProjectTeams"
                    };

                    // The whole column is rewritten with the new string; no other column is
                    // touched.
                    dict.Add("TaskGroupIds", AssignTaskGroups);

                    ActionResponse result = await _repository.SaveAsync(request, options, dict);
                    if (result.Status == ResponseStatus.Failed)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return result;
                    }
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                }
                catch (Exception ex)
                {
                    // Exceptions map to a GetErrorCodeAsync code with the exception message.
                    return ActionResponse.CreateErrorResponse(GetErrorCodeAsync(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
                }
            }
            return ActionResponse.CreateSuccessResponse("TaskGroup removed successfully");
        }


        /// <summary>
        /// Returns all issues for one task from galmeliopm_taskissues, with the TaskId condition
        /// ANDed onto the request's existing filter.
        /// </summary>
        [SelectMethod(ApiName = "get issuelistBytaskid", AppName = "pm", Description = "get issuelist based on taskid", UniqueName = "unibase_app_pm_getissuelistsbyid", MethodName = "getissuelists", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "taskid")]
        public async Task<SelectResponse<Unibase.Platform.Data.Json>> GetIssuesAsync(SelectRequest request, long TaskId)
        {
            var select = new Select()
                   .AllColumns()
                   .From("galmeliopm_taskissues");

            var exp = request.Filter();
            exp &= Exp.Eq(("TaskId"), TaskId);
            request.Filter(exp);
            var SelectOptions = new SelectOptions()
            {
                DefaultSort = "TaskId",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };


            request.SortBy(new SortList()
            {
                new Sort("TaskId", SortOrder.Descending)
            });

            SelectResponse<Unibase.Platform.Data.Json> data = await GetJsonAsync(request, "", SelectOptions);
            return data;
        }

        /// <summary>
        /// Looks up a single task by VersionGuid, filtering on the property name from the Task info
        /// type, and returns it typed rather than as JSON.
        /// </summary>
        public async Task<SelectResponse<Galmelio.PM.Infos.Task>> GetTaskByVersionGuidAsync(SelectRequest request, string VersionGuid)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(PM.Infos.Task.Property.VersionGuid.ToString(), VersionGuid);
            request.Filter(exp);
            return await GetSingleAsync<PM.Infos.Task>(request);
        }


        /// <summary>
        /// Widget action: converts the action request to a select request and passes the widget's
        /// FromDate, ToDate, WidgetId and Title to GetTaskSummaryAsync.
        /// </summary>
        [ActionMethod(
   ApiName = "task summary Widget",
   AppName = "pm",
   Description = "get task summary Widget Data",
   UniqueName = "galmelio_pm_tasks_dashboard_tasksummary_get",
   MethodName = "tasksummarydata",
   ModuleName = "tasks",
   PackageName = "galmelio")]
        public async Task<Object> GetTaskSummaryDataAsync(ActionRequest arequest, Unibase.Platform.Themes.Requests.ListWidget DynamicParameter)
        {

            SelectRequest selrequest = SelectRequest.FromRequest(arequest);
            SelectResponse<Unibase.Platform.Data.Json> projectInfo = await GetTaskSummaryAsync(selrequest, DynamicParameter.FromDate, DynamicParameter.ToDate, DynamicParameter.WidgetId, DynamicParameter.Title);

            // The SelectResponse is returned as-is, typed as object to fit the action signature.
            return projectInfo;
        }
    }
}
