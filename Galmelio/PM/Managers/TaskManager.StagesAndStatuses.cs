/*
 * Serves task-manager actions for projects, milestones, teams and documentation. It builds a
 * per-employee, per-project summary of task durations and counts grouped by stage reference
 * status, moves current milestones to another stage, flags a task as reopened and moves it to a
 * new stage, switches a project team's row status, reads one milestone, removes a member from a
 * team's pipe-separated member lists, and renumbers documentation order. Single-table writes go
 * through _repository as Update or EntityOptions objects, while the summary and the multi-table or
 * team-member updates run raw SQL text. Stage ids are found by installed-app name plus stage name
 * through IStageManager, which is resolved per call from DependencyConfig. If the app or stage is
 * not found, the id stays 0.
 */
using Galmelio.PM.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Core.Helpers;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Data.Sorting;
using Unibase.Dependency;


using System.Security.Cryptography;
using Unibase.Security.Principal;
using Newtonsoft.Json;
using System.Text.Json;
using Unibase.Platform.Common.Managers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Unibase.Platform.DataSources;

using System.Dynamic;

using Comm = Galmelio.Communications;
using CRM = Galmelio.CRM.Contacts;
using Microsoft.AspNetCore.Http;
using Galmelio.Communications;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Apps.Infos;
using Task = Galmelio.PM.Infos.Task;
using Galmelio.CRM.Contacts.Managers;
using Comm_Infos = Galmelio.Communications.Infos;

namespace Galmelio.PM.Managers
{
    partial class TaskManager
    {

        /// <summary>
        /// Builds one raw SQL summary and returns it as JSON through GetJsonAsync, with the
        /// request's sort set to projectid.
        /// </summary>
        public async Task<SelectResponse<Json>> GetTaskSummaryAsync(SelectRequest request, string FromDate, string ToDate, long ProjectId, string Name)
        {

          
            // Single quotes are doubled because both dates are pasted straight into quoted SQL
            // literals below. A null FromDate or ToDate throws here, before any query runs.
            string fromdate = FromDate.ToString().Replace("'", "''");
            string todate = ToDate.ToString().Replace("'", "''");

            // Inner set A holds employees with their stage's reference status. Inner set B holds
            // tasks joined to assignee contact, PM task row and project. They are matched on
            // EmployeeId = assignedto, and the outer filter keeps employees whose ref status is 3.
            // Statuses 3 and 4 are summed with no date limit, while 5, 6 and 7 count only when
            // ActualEndDate lies in [fromdate, todate] inclusive. COUNT over a CASE with no ELSE
            // skips the NULLs, so only matching tasks are counted. For example, two status-4 tasks
            // of 30 and 45 minutes give InProTaskCount 2 and InProTasks = MinutesToDuration(75).
            string sql1 = $@"select current_date as CreatedDate,query.EmployeeName,query.ProjectName,MinutesToDuration(SUM(CASE WHEN query.TaskRefStatus = 3 THEN Duration ELSE 0  END)) AS UpComingTasks, count((CASE WHEN query.TaskRefStatus = 3 THEN TaskId END)) as UpComingTaskCount, MinutesToDuration(SUM(CASE WHEN  query.TaskRefStatus = 4 THEN Duration ELSE 0 END)) AS InProTasks, count(CASE WHEN  query.TaskRefStatus = 4 THEN TaskId END) as InProTaskCount, MinutesToDuration(SUM(CASE WHEN query.TaskRefStatus = 5 and ActualEndDate >= '{fromdate}' AND ActualEndDate <= '{todate}'  THEN Duration ELSE 0  END)) AS TestInProTasks, count(CASE WHEN query.TaskRefStatus = 5 and  ActualEndDate >= '{fromdate}' AND  ActualEndDate <= '{todate}' THEN TaskId END) as TestInProTaskCount, MinutesToDuration(SUM(CASE WHEN query.TaskRefStatus =6 and ActualEndDate >= '{fromdate}' AND ActualEndDate<= '{todate}'  THEN Duration ELSE 0  END)) AS ClosedProTasks, count(CASE WHEN query.TaskRefStatus =6 and  ActualEndDate >= '{fromdate}' AND  ActualEndDate <= '{todate}' THEN TaskId END) as ClosedTaskCount, MinutesToDuration(SUM(CASE WHEN  query.TaskRefStatus =7 and ActualEndDate >= '{fromdate}' AND  ActualEndDate <= '{todate}' THEN Duration ELSE 0 END)) AS ReopenedTasks, count(CASE WHEN  query.TaskRefStatus =7 and ActualEndDate >= '{fromdate}'  AND ActualEndDate <= '{todate}' THEN TaskId END) as ReopenedTaskCount,query.ProjectId as ProjectId from (select A.EmployeeId,b.AssignedUser,ProjectName,B.ProjectId,Duration,A.employeerefstatusid as EmployeeRefStatus, B.taskrefstatusid as TaskRefStatus,ActualEndDate,ActualStartDate,TaskId,A.EmployeeName from (select e.employeeid,ss.refstatusid as employeerefstatusid,ec.contactname as employeename from galmeliocrm_employees e inner join unibase_stages s on s.stageid=e.stageid inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid inner join galmeliocrm_contacts ec on ec.contactid=e.employeeid) A inner join (select c.contactname as AssignedUser, ProjectName, pt.ProjectId, Duration, ss.refstatusid as taskrefstatusid, ActualEndDate, ActualStartDate, t.TaskId, t.assignedto from unibasecommunications_tasks t inner join unibase_stages s on s.stageid = t.stageid inner join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid inner join galmeliocrm_contacts c on c.contactid = t.assignedto inner join galmeliopm_tasks  pt on pt.pmtaskid = t.taskid inner join galmeliopm_projects p on p.projectid = pt.projectid) B on  A.EmployeeId = B.assignedto) as query where query.EmployeeRefStatus=3 ";
            // A ProjectId of 0 means no project filter, so all projects are summarised.
            if (ProjectId != 0) sql1 += " and query.ProjectId=" + ProjectId.ToString();
            // ilike with % on both sides gives a case-insensitive substring match on the employee
            // name. Quotes in Name are doubled for the same reason as the dates.
            if (!string.IsNullOrEmpty(Name)) sql1 += " and query.EmployeeName ilike '%" + Name.Replace("'", "''") + "%'";
            // Both optional filters must be appended before this GROUP BY, since they extend the
            // WHERE clause.
            sql1 += " group by query.EmployeeId, query.EmployeeName, ProjectName,ProjectId";
            var options = new SelectOptions { Query = sql1.ToString(), DefaultSort = "projectid", Parameters = null };
            // Sets a projectid sort on the request, matching DefaultSort in the options.
            request.SortBy(new Unibase.Data.Sorting.SortList { new Sort("projectid") });
            var data = await GetJsonAsync(request, "", options);
           
            return data;
        }

        /// <summary>
        /// Works in two steps. First, milestones whose date range covers today get the milestone
        /// app's "InProgress" stage. Then, milestones ending today that have tasks in status 5 or 7
        /// are set to a status-3 stage.
        /// </summary>
        [ActionMethod(ApiName = "update milestone stage", AppName = "pm", Description = "update milestone stage", UniqueName = "galmelio_pm_update_milestone_stage", MethodName = "updatemilestonestage", ModuleName = "tasks", PackageName = "galmelio")]
        public async Task<ActionResponse> UpdateMilestoneStageAsync(ActionRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            var appManager = DependencyConfig.Resolve<IAppManager>();
                 var stageManager = DependencyConfig.Resolve<IStageManager>();
            // Milestone Info Code
                 var milestoneAppInfo = await appManager.GetInstalledAppAsync(srequest,"Galmelio_Extension_PM_Milestones_App_Milestones");
          // Remains 0 when the milestone app is not installed or has no "InProgress" stage, and 0
          // is then written as the stageid.
          long StageId = 0;
            if (milestoneAppInfo.Result != null)
            {
                var stageInfo = await stageManager.GetStageAsync(srequest, milestoneAppInfo.Result.InstalledAppId, "InProgress");
                if (stageInfo.Result != null)
                {
                    StageId = stageInfo.Result.StageId;
                }
            }
            Update update = new Update("galmeliopm_milestones");
            var parameters = new Dictionary<string, object>();
            parameters.Add("stageid", StageId);
            // Today's UTC date with the time cut to midnight, formatted and then parsed back into
            // a DateTime for the comparisons.
            var datetime = DateTime.UtcNow.ToString("yyyy-MM-dd 00:00:00");
            update.Values(parameters);
            // Matches rows where startdate <= today 00:00 and enddate >= today 00:00. A milestone
            // starting two days ago and ending tomorrow matches, while one whose startdate is
            // later today does not.
            update.Where(Exp.Le("startdate", Convert.ToDateTime(datetime)) & Exp.Ge("enddate", Convert.ToDateTime(datetime)));
            ActionResponse response = await _repository.ExecuteAsync(request, update);
            // The scalar subquery picks the distinct stage with ref status 3 among stages already
            // used by milestones, so it must yield exactly one row. More than one row makes the
            // database reject the statement. This runs after the first update, so milestones
            // ending today that match here overwrite the stage just set.
            string sql = "update galmeliopm_milestones set stageid=(select distinct s.stageid from galmeliopm_milestones m inner join unibase_stages s on s.stageid=m.stageid inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid where ss.refstatusid=3) from (select m.milestoneid from unibasecommunications_tasks t inner join galmeliopm_tasks pt on pt.pmtaskid=t.taskid inner join unibase_stages s on s.stageid=t.stageid inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid inner join galmeliopm_milestones m on m.milestoneid=pt.milestoneid where ss.refstatusid in (5,7) and ss.refstatusid not in (1,2,3,4,6)and date(m.enddate)= current_date) t where t.milestoneid = galmeliopm_milestones.milestoneid";
            // Runs through _dbContext directly rather than _repository, because the statement is
            // raw SQL text.
            await _dbContext.ExecuteAsync(GetConnectionAsync(request), sql);
            return ActionResponse.CreateSuccessResponse("Success.", null);
        }


        /// <summary>
        /// Sets isreopened on the task row, then moves the task from its current stage to the task
        /// app's "Active" stage.
        /// </summary>
        [ActionMethod(ApiName = "update isreopened", AppName = "pm", Description = "update isreopened", UniqueName = "galmelio_pm_update_update isreopened", MethodName = "updateisreopened", ModuleName = "tasks", PackageName = "galmelio",ParamName1 ="taskid")]
        public async Task<ActionResponse> UpdateIsReopenedAsync(ActionRequest request, long TaskId)
        {
            var srequest = SelectRequest.FromRequest(request);
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();

            // Task Info Code
            var taskInfo = await GetTaskAsync(srequest, TaskId);
            // Both lookups use srequest, the select form of the incoming action request.
            var taskAppInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_PM_Task_App_Task");


            // Stays 0 when the task app or its "Active" stage is missing.
            long StageId = 0;
            if (taskAppInfo.Result != null)
            {
                var stageInfo = await stageManager.GetStageAsync(srequest, taskAppInfo.Result.InstalledAppId, "Active");
                if (stageInfo.Result != null)
                {
                    StageId = stageInfo.Result.StageId;
                }
            }

            
            // Only the isreopened flag is written here. The stage is changed separately through
            // the stage manager below.
            Update taskUpdate = new Update("unibasecommunications_tasks");
            var parameters = new Dictionary<string, object>();
            parameters.Add("isreopened", true);
            taskUpdate.Values(parameters);
            taskUpdate.Where(Exp.Eq("taskid", TaskId));
            ActionResponse taskUpdateResponse = await _repository.ExecuteAsync(request, taskUpdate);

            // Without a loaded task there is no old stage or VersionGuid to pass, so the stage
            // change is skipped and success is still returned.
            if (taskInfo.Result != null)
            { 
                if (taskUpdateResponse.Status != ResponseStatus.Error)
                {
                    // OldStageId and VersionGuid come from the task as read before the flag
                    // update.
                    ChangeStage StageReq = new ChangeStage
                    {
                        StageId = StageId,
                        InstalledAppId = taskAppInfo.Result.InstalledAppId,
                        OldStageId = taskInfo.Result.StageId,
                        VersionGuid = taskInfo.Result.VersionGuid
                    };
                    var stageresult = await stageManager.ChangeStageAsync(request, StageReq);
                    if (stageresult.Status == ResponseStatus.Error)
                    {
                        // A failed stage change is reported with code "417" and the stage
                        // manager's message. The isreopened flag written above is not undone here.
                        return ActionResponse.CreateErrorResponse("417", stageresult.Message.ToString());
                    }
                } 
            }

            return ActionResponse.CreateSuccessResponse("Task Reopened Successfully.", null);
        }


        /// <summary>
        /// Writes the numeric value of NewStatus into StatusId for one project team and returns a
        /// status-specific message.
        /// </summary>
        [ActionMethod(ApiName = "change projectteam status", AppName = "pm", Description = "change projectteam status", UniqueName = "unibase_pm_update_projectteam_status", MethodName = "changeprojectteamstatus", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "projectteamid", ParamName2 = "statusid")]
        public async Task<ActionResponse> ChangeProjectTeamStatusAsync(ActionRequest request, long Id, RowStatus NewStatus)
        {
            AppIdentity appIdentity = request.Identity;
            // Without a caller identity the method stops before opening a transaction.
            if (appIdentity == null)
            {
                return ActionResponse.CreateErrorResponse("1", "InvalidToken");
            }
            // Commit happens only if the transaction was started here. An outer caller's
            // transaction is left for that caller to commit.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var dict = new Dictionary<string, object>();
                EntityOptions options = new EntityOptions();
                // IsNewEntity false with PkColumn and Id makes SaveAsync update the existing row
                // keyed by ProjectTeamId.
                options.IsNewEntity = false;
                options.PkColumn = "ProjectTeamId";
                options.Id = Id;
                options.TableName = "GalmelioPM_ProjectTeams";
                dict.Add("StatusId", (int)NewStatus);
            
                ActionResponse result = await _repository.SaveAsync(request, options, dict);
             
                string msg = "";
                // Statuses other than Active and Inactive leave msg empty, and success is still
                // returned.
                if (NewStatus == RowStatus.Active)
                {
                    msg = "ProjectTeam Activated successfully";
                }
                else if (NewStatus == RowStatus.Inactive)
                {
                    msg = "ProjectTeam De-Activated successfully";
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse(msg, null);
            }
        }

        /// <summary>
        /// Reads every column of one milestone row and returns it as serialized text in Result.
        /// </summary>
        [SelectMethod(ApiName = "getMilestonedetails", AppName = "pm", Description = "getMilestonedetails", UniqueName = "galmelioe_pm_getMilestonedetails", MethodName = "getMilestonedetails", ModuleName = "tasks", PackageName = "galmelio", ParamName1 = "mileStoneid")]
        public async Task<SelectResponse> getMilestonedetailsAsync(SelectRequest request, long MileStoneid)
        {
            Select select = new Select().AllColumns().From("galmeliopm_milestones").Where("mileStoneid", MileStoneid);
            var parameters = new List<Parameter>();
            // The parameter carries the same name as the Where column.
            parameters.Add(new Parameter("mileStoneid", MileStoneid));
            var dt = await GetDataTableAsync(request, select, parameters);
            // The DataTable is converted with JsonHelper, then serialized again with
            // System.Text.Json, so Result holds text rather than the table.
            var tabledata = JsonHelper.ToJson(dt);
            string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
            var response = new SelectResponse();
            response.Result = json;
            return response;
        }

        /// <summary>
        /// Removes one member from its project team by rewriting the team's pipe-separated
        /// memberids and memberids_text columns.
        /// </summary>
        public async Task<ActionResponse> DeleteTeamMemberfromProjectAsync(ActionRequest request, long TeamMemberId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();
            var teammembers = await GetTeamMemberAsync(sRequest, TeamMemberId);
            // Only the first returned row is used. With no rows, ProjectTeamId and MemberId stay
            // 0.
            var SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(teammembers.Result.Data);
            long ProjectTeamId = 0;
            long MemberId = 0;
            if (SystemTextJson.Count > 0)
            {
                ProjectTeamId = Convert.ToInt64(SystemTextJson[0]["projectteamid"].ToString());
                MemberId = Convert.ToInt64(SystemTextJson[0]["memberid"].ToString());
            }

            var ProjectTeam = await GetProjectTeamAsync(sRequest, ProjectTeamId);
            var ProjectTeamJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(ProjectTeam.Result.Data);
            // The contact name is needed because memberids_text is filtered by display name, not
            // by id.
            var Member = await _contactManager.GetContactByUseridAsync(sRequest, MemberId);
            string contactname = Member.Result.ContactName;
            string memberids_text = "";
            string memberids = "";
            if (ProjectTeamJson.Count > 0)
            {
                // memberids holds ids and memberids_text holds names, both joined with '|'.
                memberids_text = ProjectTeamJson[0]["memberids_text"].ToString();
                memberids = ProjectTeamJson[0]["memberids"].ToString();
            }
            // Splitting an empty string yields one empty element. An empty memberids therefore
            // still produces "|" below, not null.
            string[] stringmemberids_text = memberids_text.Split('|');
            string[] stringmemberids = memberids.Split('|');
            string TeamMemberDate = null;
            string TeamMemberdata_text = null;
            var list = new List<string>(stringmemberids);
            var text_list = new List<string>(stringmemberids_text);
            // Keeps every id that differs from MemberId. For example, "12|15|20" with MemberId 15
            // becomes "12|20|", trimmed to "12|20" in the query.
            foreach (var item in list)
            {

                if (item != MemberId.ToString())
                {
                    TeamMemberDate += item + "|";
                }
            }
            // Trailing spaces are trimmed before comparing, and every entry equal to the contact
            // name is dropped, including duplicates.
            foreach (var item in text_list)
            {
                string TeamMembername = item.TrimEnd(' ');
                if (TeamMembername != contactname)
                {
                    TeamMemberdata_text += TeamMembername + "|";
                }
            }
            var query = "";
            // When both lists keep entries, both columns are rewritten. When both become null,
            // concatenating null yields '' for each column. When only one is null, query stays
            // empty.
            if (TeamMemberDate != null && TeamMemberdata_text != null)
            {
                // Quotes are doubled since the values go straight into SQL literals.
                query = "update galmeliopm_projectteams set memberids='" + TeamMemberDate.TrimEnd('|').Replace("'", "''") + "' ,memberids_text='" + TeamMemberdata_text.TrimEnd('|').Replace("'", "''") + "' " +
                    " where projectteamid=" + ProjectTeamId;
            }
            else if (TeamMemberDate == null && TeamMemberdata_text == null)
            {
                query = "update galmeliopm_projectteams set memberids='" + TeamMemberDate + "' ,memberids_text='" + TeamMemberdata_text + "' "+
                    " where projectteamid=" + ProjectTeamId;
            }
            // A fresh IDbContext is resolved here rather than using the class's _dbContext.
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            await dbcon.ExecuteAsync(GetConnectionAsync(request), query);
      
            
            return ActionResponse.CreateSuccessResponse("Team Member deleted successfully", null);
        }

        /// <summary>
        /// Stores each documentation id's position in the posted "_ids" array as its
        /// documentationindex, all inside one transaction.
        /// </summary>
        [ActionMethod(ApiName = "userstoriesdocumentation ", AppName = "pm", Description = "userstories Documentation ", UniqueName = "Galmelio_pm_task_userstories", MethodName = "updatdocumentationindex", ModuleName = "UserStories", PackageName = "galmelio")]
        public async Task<ActionResponse> updatdocumentationindex(ActionRequest request, ExpandoObject obj)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                IDictionary<string, object> _dictObj = obj;
                // "_ids" must be present and hold JSON array text. A missing key throws before any
                // update.
                string jsonString = _dictObj["_ids"].ToString();
                long[] _array = JsonHelper.DeserializeJson<long[]>(jsonString);
                int _indexid = 0;
                // Positions start at 0. For example, [42, 7] gives id 42 index 0 and id 7 index 1,
                // and an empty array updates nothing.
                for (var i = 0; i < _array.Length; i++)
                {
                    long _documentationid = _array[i];
                   
                    Update _update = new Update("galmeliopm_documentation").Value("documentationindex", _indexid).Where(Exp.Eq("documentationid", _documentationid));
                    ActionResponse _res = await _repository.ExecuteAsync(request, _update);
                    _indexid++;
                }
                // Commits only a transaction started here, after all index updates have been
                // issued.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Index Changed", null);
            }
        }


    }


}
