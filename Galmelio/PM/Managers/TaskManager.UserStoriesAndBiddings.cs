/*
 * Handles task and user-story actions for the pm app: it reorders tasks by writing a running
 * index, flags user stories as template or default, and settles a task's bids. When a bid is
 * picked, UpdateTaskBiddingStageAsync reads every bid of the task through
 * getTaskbiddingByTaskIdAsync and getBiddingsByBiddingIdAsync. It moves each bid to the Bidding
 * app's Approved or Rejected stage through the stage manager and copies the winning bid's terms
 * onto the task. It then calls UpdateUserStoryTaskStageAsync to move the task into the Active
 * stage of its own app. The bidding lookups return rows as a JSON string that callers parse back
 * into column-name dictionaries, while the two Json select methods add their condition to whatever
 * filter the incoming request already carries.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.PM.DataSources.Models;
using Unibase.Core.Helpers;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Data.Expressions;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;

namespace Galmelio.PM.Managers
{
    internal partial class TaskManager : BaseManager, ITaskManager
    {
        /// <summary>
        /// Assigns indexid values 0, 1, 2 and so on to tasks in the order their ids appear in the
        /// "_ids" array. For [42, 7, 19], task 42 gets 0, task 7 gets 1 and task 19 gets 2. Tasks
        /// not listed keep their old index.
        /// </summary>
        [ActionMethod(ApiName = "TaskIndexChanging", AppName = "pm",
          Description = "Task Index Changing",
          PackageName = AppConstants.GalmeLio, ModuleName = PMConstants.UserStoriesModuleName, MethodName = "taskindexchanging",
          UniqueName = "Galmelio_pm_task_TaskIndexChanging")]
        public async Task<ActionResponse> Taskindexchanging(ActionRequest request, ExpandoObject obj)
        {
            // The updates run inside a request transaction. It is committed here only when this
            // call started it, so a transaction opened by an outer caller is left for that caller
            // to commit.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
            SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            IDictionary<string, dynamic> _dictObj = obj;
            // The "_ids" member must be present, or the dictionary indexer throws. Its text is
            // parsed as a JSON array of task ids; an empty array updates nothing and still returns
            // a success response.
            string jsonString = _dictObj["_ids"].ToString();
            long[] _array = JsonHelper.DeserializeJson<long[]>(jsonString);
            int _indexid = 0;
            for (int i = 0; i < _array.Length; i++)
            {
                long _taskid = _array[i];
                // Each task gets its own update keyed by taskid. An id that matches no row changes
                // nothing, and an id listed twice ends up with the index of its later position.
                Update _update = new Update("Unibasecommunications_tasks").Value("indexid", _indexid).Where(Exp.Eq("taskid", _taskid));
                ActionResponse _res = await _repository.ExecuteAsync(request, _update);
                _indexid++;
            }
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
            return ActionResponse.CreateSuccessResponse("Index Changed");
            }
        }

        /// <summary>
        /// Sets or clears the istemplate flag of one user story and leaves isdefault untouched. The
        /// success response it returns carries the repository's response from the update.
        /// </summary>
        [ActionMethod( ApiName = "setastemplate", AppName = "pm",
          Description = "setastemplate and remove from template",
          PackageName = AppConstants.GalmeLio, ModuleName = PMConstants.UserStoriesModuleName, MethodName = "updateIsTamplate",
          UniqueName = "galmelio_pm_tasks_setastemplate",
          ParamName1 = "userstoryid", ParamName2= "istemplate")]
        public async Task<ActionResponse> updateIsTamplate(ActionRequest request,long UserstoryId,bool IsTemplate)
                   {
            
                       Update _update = new Update(TablePrefixes.pm + PMConstants.UserStories)
                               .Value("istemplate", IsTemplate)
                               .Where(Exp.Eq("userstoryid", UserstoryId));
                       ActionResponse _res = await _repository.ExecuteAsync(request, _update);
                       return ActionResponse.CreateSuccessResponse("Updated successfully",_res);
                   }

        /// <summary>
        /// Makes one user story the default by marking it both default and template. Only if that
        /// update succeeds is isdefault cleared on every other user story. With stories 3, 5 and 8
        /// and story 5 as the default, a call for 8 leaves 8 with isdefault true and 3 and 5 with
        /// false.
        /// </summary>
        [ActionMethod(ApiName = "updateIsDefualt", AppName = "pm",
         Description = "updateIsDefualt",
         PackageName = AppConstants.GalmeLio, ModuleName = PMConstants.UserStoriesModuleName, MethodName = "updateIsDefualt",
         UniqueName = "galmelio_pm_tasks_updateIsDefualt",
         ParamName1 = "userstoryid")]
        public async Task<ActionResponse> updateIsDefualt(ActionRequest request, long UserstoryId)
                   {
                   SelectRequest srequest = SelectRequest.FromRequest(request);
                       Update _update = new Update(TablePrefixes.pm + PMConstants.UserStories)
                               .Value("isdefault", true).Value("istemplate", true)
                               .Where(Exp.Eq("userstoryid", UserstoryId));
                       ActionResponse _res = await _repository.ExecuteAsync(request, _update);
                if(_res.Status == ResponseStatus.Success)
                {
                    // The negated condition matches every row except the chosen story, which
                    // leaves the chosen story as the only one with isdefault set for
                    // getIsdefaultAsync to find.
                    Update _updatevalue = new Update(TablePrefixes.pm + PMConstants.UserStories)
                               .Value("isdefault", false)
                               .Where(!Exp.Eq("userstoryid", UserstoryId));
                     ActionResponse _updateRes = await _repository.ExecuteAsync(request, _updatevalue);
                }    
            return ActionResponse.CreateSuccessResponse("Updated successfully", _res);
        }
        /// <summary>
        /// Settles the bids of a task once BiddingId is picked. The picked bid moves to the
        /// Approved stage and every other bid of the task moves to the Rejected stage. The task
        /// then takes over the picked bid's points, dates and creator, and is moved to its Active
        /// stage.
        /// </summary>
        [ActionMethod(ApiName = "updatetaskbiddingStage", AppName = "pm",
         Description = "updatetaskbiddingStage",
         PackageName = AppConstants.GalmeLio, ModuleName = PMConstants.UserStoriesModuleName, MethodName = "updatetaskbiddingStage",
         UniqueName = "galmelio_pm_tasks_updatetaskbiddingStage",
         ParamName1 = "biddingid", ParamName2 = "taskid")]
        public async Task<ActionResponse> UpdateTaskBiddingStageAsync(ActionRequest request, long BiddingId, long TaskId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            // Holds all bid rows for the task, parsed from the JSON string result into one
            // dictionary per row, keyed by column name.
            SelectResponse _taskBiddings = await getTaskbiddingByTaskIdAsync(srequest, TaskId);
            List<Dictionary<string, object>> _systemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(_taskBiddings.Result.ToString());
            // Stage ids are looked up by name within the installed Bidding app. If the app or a
            // stage is not found, that id stays at 0.
            SelectResponse<InstalledApp> _taskBiddingAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_PM_Bidding_App_Bidding");
            long _approvedStageId = 0;
            long _rejectedStageId = 0;
            if (_taskBiddingAppInfo.Result != null)
            {
                SelectResponse<Stage> _approvedStageInfo = await _stageManager.GetStageAsync(srequest, _taskBiddingAppInfo.Result.InstalledAppId, "Approved");
                if (_approvedStageInfo.Result != null)
                {
                    _approvedStageId = _approvedStageInfo.Result.StageId;
                }
                SelectResponse<Stage> _rejectedStageInfo = await _stageManager.GetStageAsync(srequest, _taskBiddingAppInfo.Result.InstalledAppId, "Rejected");
                if (_rejectedStageInfo.Result != null)
                {
                    _rejectedStageId = _rejectedStageInfo.Result.StageId;
                }
            }
            long _biddingId = 0;
            
            if (_systemTextJson.Count > 0)
            {
                for (int i = 0; i < _systemTextJson.Count; i++)
                {
                    // A row whose biddingid is 0 is skipped. Each remaining bid is read again by
                    // its own id, so that its current stageid and versionguid can be passed to the
                    // stage change as the old stage and version.
                    _biddingId = Convert.ToInt64(_systemTextJson[i]["biddingid"].ToString());
                    if (_biddingId != 0)
                    {
                        SelectResponse _biddingInfo = await getBiddingsByBiddingIdAsync(srequest, _biddingId);
                        List<Dictionary<string, object>> _systemTextJsoninfo = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(_biddingInfo.Result.ToString());
                        // Bids other than the picked one go to the Rejected stage.
                        if (_biddingId != BiddingId)
                        {
                            if (_systemTextJsoninfo != null)
                            {
                                var StageReq = new ChangeStage
                                {
                                    StageId = _rejectedStageId,
                                    InstalledAppId = _taskBiddingAppInfo.Result.InstalledAppId,
                                    OldStageId = Convert.ToInt64(_systemTextJsoninfo[0]["stageid"].ToString()),
                                    VersionGuid = _systemTextJsoninfo[0]["versionguid"].ToString()
                                };
                                ActionResponse stageresult = await _stageManager.ChangeStageAsync(request, StageReq);
                                // A failed stage change stops the loop at once and returns error
                                // code 417 with the stage manager's message. The remaining bids,
                                // the task update and the task's stage move are then not
                                // processed.
                                if (stageresult.Status == ResponseStatus.Failure)
                                {
                                    return ActionResponse.CreateErrorResponse("417", stageresult.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            // The picked bid goes to Approved, and only after that change succeeds
                            // are its values written to the task.
                            if (_systemTextJsoninfo != null)
                            {
                                var StageReq = new ChangeStage
                                {
                                    StageId = _approvedStageId,
                                    InstalledAppId = _taskBiddingAppInfo.Result.InstalledAppId,
                                    OldStageId = Convert.ToInt64(_systemTextJsoninfo[0]["stageid"].ToString()),
                                    VersionGuid = _systemTextJsoninfo[0]["versionguid"].ToString()
                                };
                                ActionResponse stageresult = await _stageManager.ChangeStageAsync(request, StageReq);
                                if (stageresult.Status == ResponseStatus.Failure)
                                {
                                    return ActionResponse.CreateErrorResponse("417", stageresult.Message.ToString());
                                }
                                // The bid's creator becomes the task's assignee, and the bid's
                                // points replace the task's points.
                                long _employeeId = Convert.ToInt64(_systemTextJsoninfo[0]["createdby"].ToString());
                                DateTime _startTime = Convert.ToDateTime(_systemTextJsoninfo[0]["startdate"].ToString());
                                // The winning bid's start and end dates become the task's startdate
                                // and duedate.
                                DateTime _endTime = Convert.ToDateTime(_systemTextJsoninfo[0]["enddate"].ToString());
                                long _points = Convert.ToInt64(_systemTextJsoninfo[0]["points"].ToString());
                                var _parameters = new Dictionary<string, dynamic>();
                                    var _update = new Update("Unibasecommunications_tasks");
                                _parameters.Add("points", _points);
                                _parameters.Add("startdate", _startTime);
                                _parameters.Add("duedate", _endTime);
                                _parameters.Add("assignedto", _employeeId);

                                // All four columns are written in one update of the task row
                                // identified by TaskId.
                                _update.Values(_parameters).Where(Exp.Eq("taskid", TaskId));
                                var _res = await _repository.ExecuteAsync(request, _update);
                            }
                        }
                    }
                }
                // Runs only when the task has at least one bid row. With no bids, nothing is
                // changed and a success response is still returned.
                await UpdateUserStoryTaskStageAsync(request, TaskId);
            }
            return ActionResponse.CreateSuccessResponse(" Stage Updated Successfully.");
        }
        /// <summary>
        /// Selects every column of the bids whose TaskId equals the given id, and passes that id as
        /// the query parameter.
        /// </summary>
        public async Task<SelectResponse> getTaskbiddingByTaskIdAsync(SelectRequest request, long TaskId)
        {

            var select = new Select()
         .AllColumns()
         .From(new[] {
        TablePrefixes.pm+PMConstants.Biddings
         })
         .Where("TaskId", TaskId);
            var parameters = new List<Parameter>();
            parameters.Add(new Parameter("TaskId", TaskId));

           var dt =await GetDataTableAsync(request, select, parameters);
            // The rows are turned into JSON and then serialized into a string, which becomes
            // Result. UpdateTaskBiddingStageAsync parses Result.ToString() back into a list of
            // dictionaries.
            var tabledata = JsonHelper.ToJson(dt);
            var json = System.Text.Json.JsonSerializer.Serialize(tabledata);
            SelectResponse response = new SelectResponse();
            response.Result = json;
            return response;
        }
        /// <summary>
        /// Uses the same query and result shape as getTaskbiddingByTaskIdAsync, filtered by
        /// biddingid instead. Callers read only the first row, so each biddingid is expected to
        /// name a single bid.
        /// </summary>
        public async Task<SelectResponse>getBiddingsByBiddingIdAsync(SelectRequest request, long BiddingId)
        {
            
            var select = new Select()
            .AllColumns()
            .From(new[] {
           TablePrefixes.pm+PMConstants.Biddings
            })
            .Where("biddingid", BiddingId);
            

           var parameters = new List<Parameter>();
            parameters.Add(new Parameter("biddingid", BiddingId));

           var dt =await GetDataTableAsync(request, select, parameters);
            var tabledata = JsonHelper.ToJson(dt);
            var json = System.Text.Json.JsonSerializer.Serialize(tabledata);
            SelectResponse response = new SelectResponse();
            response.Result = json;

            return response;
        }
        /// <summary>
        /// Returns the pm task rows with the given pmtaskid as Json, highest id first. The pmtaskid
        /// condition is ANDed onto the request's existing filter, and both that filter and the
        /// descending sort are stored on the passed request itself, so a caller that reuses the
        /// request keeps them.
        /// </summary>
        public async Task<SelectResponse<Json>> getTaskSkillByIdAsync(SelectRequest request, long Id)
        {
            var select = new Select()
            .AllColumns()
            .From(new[] {
           TablePrefixes.pm+PMConstants.Tasks
            });
            var filter = request.Filter();
            filter &= Exp.Eq("pmtaskid", Id);
            request.Filter(filter);
            var options = new SelectOptions
            {
                DefaultSort = "pmtaskid",
                Parameters = null,
                Query = select.ToString()
            };
            request.SortBy(new SortList { new Sort("pmtaskid", SortOrder.Descending) });
            var data = await GetJsonAsync(request, string.Empty, options);

            return data;
        }

        /// <summary>
        /// Returns the user stories whose isdefault flag is set, ANDed with any filter the caller
        /// already put on the request, as Json sorted by userstoryid descending. After
        /// updateIsDefualt succeeds, this is the single story it chose.
        /// </summary>
        [SelectMethod(ApiName = "getIsdefault", AppName = "pm",
        Description = "updateIsDefualt",
        PackageName = AppConstants.GalmeLio, ModuleName = PMConstants.UserStoriesModuleName, MethodName = "getIsdefault",
        UniqueName = "galmelio_pm_tasks_getIsDefualt")]
        public async Task<SelectResponse<Json>> getIsdefaultAsync(SelectRequest sRequest)
        {
            var select = new Select()
                          .AllColumns()
                          .From(TablePrefixes.pm + PMConstants.UserStories);
                          var filter = sRequest.Filter();
            filter &= Exp.Eq("isdefault", true);
            sRequest.Filter(filter);
            var options = new SelectOptions
            {
                DefaultSort = "userstoryid",
                Parameters = null,
                Query = select.ToString()
            };
            sRequest.SortBy(new SortList { new Sort("userstoryid", SortOrder.Descending) });
            var data = await GetJsonAsync(sRequest, string.Empty, options);

            return data;
        }

        /// <summary>
        /// Moves a task from its current stage to the Active stage of the installed UserstoryTask
        /// app. If the app, the Active stage or the task row cannot be found, nothing changes and a
        /// success response is returned.
        /// </summary>
        public async Task<ActionResponse> UpdateUserStoryTaskStageAsync(ActionRequest request, long TaskId)
        {
            // The reads go through a new request that copies only Identity from the caller, while
            // the stage change itself uses the caller's request.
            ActionRequest aRequest = new ActionRequest() { Identity = request.Identity };
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
            IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            var _select = new Select("unibasecommunications_tasks")
                .AllColumns()
                .Where("taskid", TaskId)
                ;
            // The parameters for the task select come from the query itself, built with the
            // default SQL dialect.
            var _taskData =await GetDataTableAsync(sRequest, _select, _select.GetParameters(SqlDialect.Default()));
            SelectResponse<InstalledApp> _userStoryTaskAppInfo = await appManager.GetInstalledAppAsync(sRequest, "Galmelio_Extension_Communication_UserstoryTask_App_UserstoryTask");
            if (_userStoryTaskAppInfo != null && _userStoryTaskAppInfo.Result != null)
            {
                SelectResponse<Stage> _activeStageInfo = await stageManager.GetStageAsync(sRequest, _userStoryTaskAppInfo.Result.InstalledAppId, "Active");
                if (_taskData != null && _taskData.Rows.Count > 0)
                {
                    if (_activeStageInfo != null && _activeStageInfo.Result != null)
                    {
                        // The task row's current stageid and versionguid are given as the old
                        // stage and version for the change.
                        var StageReq = new ChangeStage
                        {
                            StageId = _activeStageInfo.Result.StageId,
                            InstalledAppId = _userStoryTaskAppInfo.Result.InstalledAppId,
                            OldStageId = Convert.ToInt64(_taskData.Rows[0]["stageid"].ToString()),
                            VersionGuid = _taskData.Rows[0]["versionguid"].ToString()
                        };
                        ActionResponse stageresult = await stageManager.ChangeStageAsync(request, StageReq);
                        // A failed change returns error code 417 with the stage manager's message.
                        if (stageresult.Status == ResponseStatus.Failure)
                        {
                            return ActionResponse.CreateErrorResponse("417", stageresult.Message.ToString());
                        }
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse(" Stage Updated Successfully.");
        }
    }
}
