/*
 * Persists and queries project team members, task checklist items, task dependents and task issues
 * for a task manager. Save and status-update methods build a column-to-value dictionary plus
 * EntityOptions naming the table and key, and hand both to _repository.SaveAsync inside a request
 * transaction. Delete methods first read the row or rows through a lookup method in this class,
 * deserialize that JSON back into dictionaries, and delete only what the lookup found. Read
 * methods either serialize a DataTable to a JSON string or pass a filtered, sorted SelectRequest
 * to GetJsonAsync or GetListAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Core.Helpers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using unibase_app_pm=Galmelio.PM;
using Galmelio.PM.Requests;
using Galmelio.PM.Infos;

namespace Galmelio.PM.Managers
{
    partial class TaskManager : BaseManager
    {
        /// <summary>
        /// Inserts a team member when TeamMemberId is 0 and otherwise updates the existing row; for
        /// example id 0 yields an insert with statusid 1, while id 42 with a matching row yields an
        /// update of just teammemberid, projectteamid, tenantid and memberid.
        /// </summary>
        public async Task<ActionResponse> SaveTeamMemberAsync(ActionRequest request, unibase_app_pm.Requests.TeamMember obj)
        {

            // Commit and rollback below run only when StartedLocal is true, so a transaction begun
            // by an outer caller is left for that caller to finish.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest selrequest = SelectRequest.FromRequest(request);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                EntityOptions options = new EntityOptions();
                options.PkColumn = "teammemberid";
                options.Id = obj.TeamMemberId;
                // IsIdentity marks teammemberid as database-generated, so the 0 written for a new
                // row does not serve as the stored key.
                options.IsIdentity = true;
                options.TableName = "galmeliopm_teammembers";
        
                if (obj.TeamMemberId == 0)
                {
                    options.IsNewEntity = true;
                    // The double-underscore keys travel in the same dictionary as the column
                    // values and carry the new-entity flag and id to SaveAsync.
                    dict.Add("__IsNewEntity", true);
                    dict.Add("__Id", obj.TeamMemberId);
                    int status = 1;
                    // A new team member always starts with statusid 1; the audit and location
                    // columns are seeded with empty strings.
                    dict.Add("statusid", status);
                    dict.Add("createdby", "");
                    dict.Add("createddate", "");
                    dict.Add("latid", "");
                    dict.Add("lngid", "");
                    dict.Add("sourceid", "");
                    dict.Add("versionguid", "");
                    dict.Add("lastupdatedby", "");
                    dict.Add("lastupdateddate", "");
                    dict.Add("deviceid", "");
                }

                else
                {
            
                    // Reads the current row so the key used for the update comes from the database
                    // value rather than from the request object.
                    Select sql = new Select().Top(1).AllColumns().From("galmeliopm_teammembers").Where("teammemberid", obj.TeamMemberId).OrderBy("teammemberid", false);
                    List<Parameter> parameters = new List<Parameter>();
                    // The parameter repeats the id under the same name as the Where column and is
                    // passed to GetDataTableAsync alongside the query.
                    parameters.Add(new Parameter("teammemberid", obj.TeamMemberId));
                    var dbdt = await GetDataTableAsync(selrequest, sql, parameters);
                    if (dbdt.Rows.Count > 0)
                    {
                        object teammemberid = dbdt.Rows[0]["teammemberid"];
                        options.IsNewEntity = false;
                        // options.Id is replaced with the value read from the row; if no row
                        // matches, options keeps only the values set before the branch.
                        options.Id = teammemberid;
                        dict.Remove("__IsNewEntity");
                        dict.Remove("__Id");
                        dict.Remove("statusid");
                        dict.Remove("createdby");
                        dict.Remove("createddate");
                        dict.Remove("latid");
                        dict.Remove("lngid");
                        dict.Remove("sourceid");
                        dict.Remove("versionguid");
                        dict.Remove("lastupdatedby");
                        dict.Remove("lastupdateddate");
                        dict.Remove("deviceid");
                    }
                }

                // Dictionary.Add throws on a key that is already present, so none of these four
                // keys may also be added in the branches above.
                dict.Add("teammemberid", obj.TeamMemberId);
                dict.Add("projectteamid",obj.ProjectTeamId);
                // tenantid is taken from the caller's identity, not from the request object, so a
                // member is always saved under the caller's tenant.
                dict.Add("tenantid", request.Identity.TenantId);
                dict.Add("memberid", obj.MemberId);

                ActionResponse result = await _repository.SaveAsync(request, options, dict);
                // On an error status the repository's own response is returned unchanged after any
                // local rollback.
                if (result.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return result;
                }
                IDictionary<string, object> dictObj = result.Result as IDictionary<string, object>;
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                // The success response carries no data, so callers do not receive the generated
                // teammemberid from this method.
                return ActionResponse.CreateSuccessResponse("ProjectTeam saved successfully", null);

            }


        }

        /// <summary>
        /// Returns every column of every team member in one project team as a JSON array string in
        /// Result; with no matching rows the string is an empty array.
        /// </summary>
        public async Task<SelectResponse> GetTeammembersByProjectTeamAsync(SelectRequest request, long ProjectTeamId)
        {



            Select select = new Select().AllColumns().From("galmeliopm_teammembers").Where("projectteamid", ProjectTeamId);
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("projectteamid", ProjectTeamId));
            DataTable dt = await GetDataTableAsync(request, select, parameters);

            // ToJson turns each DataRow into a dictionary of column name to value, which
            // JsonSerializer then writes as one JSON object per row.
            List<Dictionary<string, object>> tabledata = dt.ToJson();
            string json = JsonSerializer.Serialize(tabledata);
            var response = new SelectResponse
            {
                Result = json
            };

            return response;

        }

        /// <summary>
        /// Deletes every team member of a project team row by row and then re-reads the team to
        /// decide the outcome.
        /// </summary>
        public async Task<ActionResponse> DeleteTeamMembersAsync(ActionRequest request, long ProjectTeamId)
        {


            SelectRequest sRequest = SelectRequest.FromRequest(request);

            string __TableName = "";
            string __PkColumn = "";
            __TableName = "galmeliopm_teammembers";
            __PkColumn = "teammemberid";
            // The lookup returns a JSON string, so it is deserialized back into one dictionary per
            // row before the ids can be read.
            var members = await GetTeammembersByProjectTeamAsync(sRequest, ProjectTeamId);
            List<Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(members.Result.ToString());
            long teammemberid = 0;

            if (SystemTextJson.Count > 0)
            {
                for (int i = 0; i < SystemTextJson.Count; i++)
                {
                    // The id is read through ToString and Convert.ToInt64 because the deserialized
                    // value is a general object rather than a typed long.
                    teammemberid = Convert.ToInt64(SystemTextJson[i]["teammemberid"].ToString());
                    // Rows whose id converts to 0 are skipped, so such a row survives the loop and
                    // causes the final check to report failure.
                    if (teammemberid != 0)
                    {

                        // Table and key names are fixed strings in this method, and the id value
                        // itself is sent as the @PkId parameter rather than joined into the SQL
                        // text.
                        string sql = "DELETE FROM " + __TableName + " WHERE " + __PkColumn + "=@PkId";

                        List<Parameter> parameters = new List<Parameter>();
                        parameters.Add(new Parameter("@PkId", teammemberid));
                        // A connection is requested inside the loop, once for each row deleted.
                        ConnectionInfo connection = GetConnectionAsync(request);

                        int returnvalue = await _dbContext.ExecuteAsync(connection, sql, InstructionType.Sql, parameters);

                    }

                }
            }

            // The team is read again after the loop; for example three members deleted leaves zero
            // rows and a success response, while any remaining row returns error code 417.
            var TeamMembers = await GetTeammembersByProjectTeamAsync(sRequest, ProjectTeamId);
            List<Dictionary<string, object>> SystemTextJson1 = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(TeamMembers.Result.ToString());

            if (SystemTextJson1.Count == 0)
            {
                return ActionResponse.CreateSuccessResponse("Team Members deleted successfully", null);
            }
            return ActionResponse.CreateErrorResponse("417", "Team Members deleted failed");

        }
        /// <summary>
        /// Returns a typed, paged list of team members filtered by whatever the request already
        /// carries.
        /// </summary>
        public async Task<SelectResponse<List<unibase_app_pm.Infos.TeamMember>>> GetTeammembersAsync(SelectRequest request)
        {

            // EnableCount asks for a total row count so the response's TotalRecords is filled,
            // which GetTeamMembersByProjectTeamIdAsync copies into its own response.
            request.EnableCount();


            return await GetListAsync<unibase_app_pm.Infos.TeamMember>(request);

        }

        /// <summary>
        /// Returns all task groups as JSON, newest taskgroupid first, with any filter and paging
        /// taken from the request.
        /// </summary>
        public async Task<SelectResponse<Json>> GetTaskGroupsAsync(SelectRequest request)
        {

            Select sql = new Select().AllColumns().From("GalmelioPM_TaskGroup");
            request.EnableCount();


            // The query text comes from the Select builder with no parameters and an empty table
            // name, so the request's own filter and paging are what narrow the result.
            var instopts = new SelectOptions
            {
                DefaultSort = "taskgroupid",
                Parameters = null,
                Query = sql.ToString(),
                __TableName = ""
            };


            request.SortBy(new SortList { new Sort("taskgroupid", Unibase.Data.Enums.SortOrder.Descending) });

            return await GetJsonAsync(request, "", instopts);


        }


        /// <summary>
        /// Paged list of one project team's members, optionally narrowed by a search term on member
        /// name or designation.
        /// </summary>
        [SelectMethod(ApiName = "get projectteammembersList", ParamName1 = "projectteamid", ParamName2 = "search", ParamName3 = "pagesize", ParamName4 = "pageindex", AppName = "pm", Description = "get projectteammembers by projectteamid", UniqueName = "unibase_pm_projects_getprojectteammembers", MethodName = "getprojectteammembers", ModuleName = "tasks", PackageName = "unibase")]
        public async Task<SelectResponse<List<unibase_app_pm.Infos.TeamMember>>> GetTeamMembersByProjectTeamIdAsync(SelectRequest request, long ProjectTeamId, string search, int Pagesize, int PageIndex)
        {
            SelectResponse<List<unibase_app_pm.Infos.TeamMember>> InfoList = new SelectResponse<List<unibase_app_pm.Infos.TeamMember>>();
            Unibase.Data.Expressions.Exp filter = request.Filter();
            // The project team condition is ANDed onto any filter already on the request rather
            // than replacing it.
            filter &= Exp.Eq(unibase_app_pm.Infos.TeamMember.Property.ProjectTeamId.ToString(), ProjectTeamId);


            // The literal string "null" is treated the same as no search, since a client can send
            // that text when the field is empty.
            if (!string.IsNullOrEmpty(search) && search != "null")
            {
                Exp filter1 = Exp.Like(unibase_app_pm.Infos.TeamMember.Property.MemberName.ToString(), search);
                Exp filter2 = Exp.Like(unibase_app_pm.Infos.TeamMember.Property.DesignationName.ToString(), search);
                // The two Like conditions are ORed together and the pair is ANDed on; for example
                // team 5 and search "an" gives ProjectTeamId = 5 AND (MemberName like "an" OR
                // DesignationName like "an").
                filter &= Exp.Or(filter1, filter2);

            }


            request.Filter(filter);
            // Paging is set from the explicit arguments and overrides any paging on the incoming
            // request.
            request.SetPaging(PageIndex, Pagesize);
            InfoList = await GetTeammembersAsync(request);
            // Only Result and TotalRecords are copied into the new response; other fields of the
            // inner response are not passed on.
            return new SelectResponse<List<unibase_app_pm.Infos.TeamMember>>
            {
                Result = InfoList.Result,
                TotalRecords = InfoList.TotalRecords
            };

        }


        //CheckList

        public async Task<SelectResponse> GetCheckListAsync(SelectRequest request, long CheckListId)
        {
            // Reads the checklist row with the given CheckListId and returns it as a JSON array
            // string, empty when no row matches.
            Select select = new Select().AllColumns().From("GalmelioCommunications_CheckList").Where("CheckListId", CheckListId);
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("CheckListId", CheckListId));

            DataTable dt = await GetDataTableAsync(request, select, parameters);

            List<Dictionary<string, object>> tabledata = dt.ToJson();
            string json = JsonSerializer.Serialize(tabledata);
            var response = new SelectResponse
            {
                Result = json
            };

            return response;
        }

        //Dependent

        public async Task<SelectResponse> GetDependentAsync(SelectRequest request, long DependentId)
        {
            // Reads the task dependent row with the given DependentId and returns it as a JSON
            // array string, empty when no row matches.
            Select select = new Select().AllColumns().From("GalmelioCommunications_TaskDependents").Where("DependentId", DependentId);
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("DependentId", DependentId));

            System.Data.DataTable dt = await GetDataTableAsync(request, select, parameters);

            List<Dictionary<string, object>> tabledata = dt.ToJson();
            string json = JsonSerializer.Serialize(tabledata);
            var response = new SelectResponse
            {
                Result = json
            };

            return response;
        }

        //Delete checklist

        [ActionMethod(ApiName = "delete checklist", AppName = "pm", Description = "delete checklist by checklistid", UniqueName = "unibase_pm_tasks_checklists_deletechecklist", MethodName = "deletechecklist", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "checklistid")]
        public async Task<ActionResponse> DeleteCheckListAsync(ActionRequest request, long CheckListId)
        {


            // The action request is turned into a select request so the lookup runs under the same
            // caller context.
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            var checklists = await GetCheckListAsync(sRequest, CheckListId);
            List<Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(checklists.Result.ToString());
            // The delete is issued only when the lookup finds the row; an unknown id still returns
            // the success response below.
            if (SystemTextJson.Count > 0)
            {
                EntityOptions entityoptions = new EntityOptions
                {
                    TableName = "GalmelioCommunications_CheckList",
                    PkColumn = "CheckListId",
                    Id = CheckListId
                };

                ActionResponse deleteinfo = await _repository.DeleteAsync(request, entityoptions);
                // A repository error is returned as is; otherwise the method falls through to
                // success.
                if (deleteinfo.Status == ResponseStatus.Error) return deleteinfo;
            }

            return ActionResponse.CreateSuccessResponse("CheckList item deleted successfully", null);


        }

        //Delete dependent
        [ActionMethod(ApiName = "delete dependent", AppName = "pm", Description = "delete dependent by dependentid", UniqueName = "galmelio_pm_tasks_dependents_deletedependent", MethodName = "deletedependent", ModuleName = "tasks", PackageName = "galmelio", ParamName1 = "dependentid")]
        public async Task<ActionResponse> DeleteDependentAsync(ActionRequest request, long DependentId)
        {

            SelectRequest sRequest = SelectRequest.FromRequest(request);

            var dependents = await GetDependentAsync(sRequest, DependentId);
            List<Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(dependents.Result.ToString());
            // As with checklists, the delete runs only when the row exists, and a missing id still
            // ends in the success response.
            if (SystemTextJson.Count > 0)
            {
                EntityOptions entityoptions = new EntityOptions
                {
                    TableName = "GalmelioCommunications_TaskDependents",
                    PkColumn = "DependentId",
                    Id = DependentId
                };

                ActionResponse deleteinfo = await _repository.DeleteAsync(request, entityoptions);
            }

            return ActionResponse.CreateSuccessResponse("Dependent item deleted successfully", null);

        }

        [ActionMethod(ApiName = "update checklist status", AppName = "pm", Description = "update checklist status", UniqueName = "unibase_pm_update_checklist_status", MethodName = "updatecheckliststatus", ModuleName = "tasks", PackageName = "unibase")]
        public async Task<ActionResponse> UpdateCheckListStatusAsync(ActionRequest request, CheckList obj)
        {
            // Updates only the CheckListStatus column of an existing checklist row inside a
            // request transaction.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);

                    var checklistinfo = await GetCheckListAsync(srequest, obj.CheckListId);
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    EntityOptions options = new EntityOptions();

                    // IsNewEntity is false and the dictionary holds a single column, so SaveAsync
                    // is given a one-column update keyed by CheckListId.
                    options.IsNewEntity = false;
                    options.PkColumn = "CheckListId";
                    options.Id = obj.CheckListId;
                    options.TableName = "GalmelioCommunications_CheckList";
                    dict.Add("CheckListStatus", obj.CheckListStatus);

                    ActionResponse result = await _repository.SaveAsync(request, options, dict);
                    if (result.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return result;
                    }




                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();



                }
                catch (Exception ex)
                {
                    // Any exception rolls back a locally started transaction and returns a generic
                    // error message without the exception details.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("", "CheckList Status updated failed.");
                }
                // Success is returned only after the try block finishes without an error status or
                // exception.
                return ActionResponse.CreateSuccessResponse("CheckList Status updated successfully.", null);
            }
        }

        [ActionMethod(ApiName = "update dependent status", AppName = "pm", Description = "update dependent status", UniqueName = "galmelio_pm_update_dependent_status", MethodName = "updatedependentstatus", ModuleName = "tasks", PackageName = "galmelio")]
        public async Task<ActionResponse> UpdateDependentStatusAsync(ActionRequest request, TaskDependent obj)
        {
            // Updates only the DependentStatus column of an existing dependent row, with the same
            // transaction handling as the checklist status update.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    EntityOptions options = new EntityOptions();
                    options.IsNewEntity = false;
                    options.PkColumn = "DependentId";
                    options.Id = obj.DependentId;
                    options.TableName = "GalmelioCommunications_TaskDependents";
                    dict.Add("DependentStatus", obj.DependentStatus);

                    ActionResponse result = await _repository.SaveAsync(request, options, dict);
                    if (result.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return result;
                    }





                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    // Unlike the checklist status update, the repository's result is passed back
                    // in the success response.
                    return ActionResponse.CreateSuccessResponse("Dependent Status updated successfully.", result.Result);


                }
                catch (Exception ex)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("", "Dependent Status updated failed.");
                }

            }
        }

        /// <summary>
        /// Returns the checklist items of one task as JSON, with the request's paging applied.
        /// </summary>
        [SelectMethod(ApiName = "get checklistBytaskid", AppName = "pm", Description = "get checklist based on taskid", UniqueName = "unibase_app_pm_getchecklistsbyid", MethodName = "getchecklists", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "taskid")]
        public async Task<SelectResponse<Json>> GetChecklistAsync(SelectRequest request, long TaskId)
        {

            Select sql = new Select().AllColumns().From("GalmelioCommunications_CheckList");
            // The TaskId condition is ANDed onto the request's filter and stored back on the
            // request, so a caller reusing this SelectRequest keeps the condition.
            Exp filter = request.Filter();
            filter &= Exp.Eq("TaskId", TaskId);
            request.Filter(filter);

            var instopts = new SelectOptions
            {
                DefaultSort = "TaskId",
                Parameters = null,
                Query = sql.ToString(),
                __TableName = ""
            };


            // The sort is set directly on the request in addition to the DefaultSort passed in the
            // options.
            request.SortBy(new SortList { new Sort("TaskId", Unibase.Data.Enums.SortOrder.Descending) });

            return await GetJsonAsync(request, "", instopts);


        }

        /// <summary>
        /// Returns the dependents of one task as JSON, built the same way as the checklist query
        /// but against the dependents table.
        /// </summary>
        [SelectMethod(ApiName = "get dependentBytaskid", AppName = "pm", Description = "get dependent based on taskid", UniqueName = "galmelio_task_pm_getdependentsbyid", MethodName = "getdependents", ModuleName = "tasks", PackageName = "galmelio", ParamName1 = "taskid")]
        public async Task<SelectResponse<Json>> GetDependentsAsync(SelectRequest request, long TaskId)
        {

            Select sql = new Select().AllColumns().From("GalmelioCommunications_TaskDependents");
            Exp filter = request.Filter();
            filter &= Exp.Eq("TaskId", TaskId);
            request.Filter(filter);

            var instopts = new SelectOptions
            {
                DefaultSort = "TaskId",
                Parameters = null,
                Query = sql.ToString(),
                __TableName = ""
            };


            request.SortBy(new SortList { new Sort("TaskId", Unibase.Data.Enums.SortOrder.Descending) });

            return await GetJsonAsync(request, "", instopts);


        }

        /// <summary>
        /// Returns the issue with the given IssueId as JSON by filtering the whole issues table on
        /// that id.
        /// </summary>
        public async Task<SelectResponse<Json>> GetIssueAsync(SelectRequest request, long IssueId)
        {

            // Filtering is applied through the request filter rather than a Where clause, so the
            // condition reaches GetJsonAsync with the request.
            Select sql = new Select().AllColumns().From("GalmelioPM_TaskIssues");
            Exp filter = request.Filter();
            filter &= Exp.Eq("IssueId", IssueId);
            request.Filter(filter);

            var instopts = new SelectOptions
            {
                DefaultSort = "IssueId",
                Parameters = null,
                Query = sql.ToString(),
                __TableName = ""
            };


            request.SortBy(new SortList { new Sort("IssueId", Unibase.Data.Enums.SortOrder.Descending) });

            return await GetJsonAsync(request, "", instopts);


        }

        /// <summary>
        /// Deletes one task issue after confirming it exists; an unknown id still returns success.
        /// </summary>
        [ActionMethod(ApiName = "delete issuelist", AppName = "pm", Description = "delete issuelist by issueid", UniqueName = "unibase_pm_tasks_issuelists_deleteissuelist", MethodName = "deleteissue", ModuleName = "tasks", PackageName = "unibase", ParamName1 = "issueid")]
        public async Task<ActionResponse> DeleteIssueAsync(ActionRequest request, long IssueId)
        {


            SelectRequest sRequest = SelectRequest.FromRequest(request);

            SelectResponse<Json> issuelists = await GetIssueAsync(sRequest, IssueId);
            // GetIssueAsync returns a Json wrapper, so the row list is read from Result.Data
            // instead of from Result.ToString() as in the other delete methods.
            List<Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(issuelists.Result.Data);
            if (SystemTextJson.Count > 0)
            {
                EntityOptions entityoptions = new EntityOptions
                {
                    TableName = "GalmelioPM_TaskIssues",
                    PkColumn = "IssueId",
                    Id = IssueId
                };

                ActionResponse deleteinfo = await _repository.DeleteAsync(request, entityoptions);
            }

            return ActionResponse.CreateSuccessResponse("Issue item deleted successfully", null);


        }
    }
}
