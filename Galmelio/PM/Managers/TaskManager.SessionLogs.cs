/*
 * Records task timer sessions in GalmelioPM_TaskSessionLog and keeps the matching task row in
 * unibasecommunications_tasks in step with them. SaveSessionLogAsync inserts or updates one
 * session row. It then reacts to whether that row is the task's first session, a pause or a stop:
 * it closes the open session, clears the task's pause flag, or calls UpdateTaskDateAsync to write
 * the task's actual dates and total duration. ValidateSessionLogAsync decides whether a manual
 * entry is allowed, and ErasePauseButtonAsync clears IsTaskPause. One SelectRequest is reused for
 * many queries, so several of them reset its filter with Filter(null) before adding their own
 * conditions.
 */
namespace Galmelio.PM.Managers
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Galmelio.PM.Infos;
    using Galmelio.PM.Requests;
    using Unibase.Data;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;
    using Unibase.Platform.DataSources.Attributes;
    using Unibase.Platform.Managers;
    using System.Collections.Generic;
    using Unibase.Core;
    using System.Text.Json;
    using Unibase.Core.Helpers;

    internal partial class TaskManager : BaseManager, ITaskManager
    {
        /// <summary>
        /// Builds one column-to-value dictionary for the task row from whichever inputs are
        /// present, then writes it with a single Update keyed on TaskId. SaveSessionLogAsync calls
        /// it with null strings to skip the start or end parts. With both dates null and
        /// IsDirectComplete false, the only value that can be written is the recomputed
        /// ActualDuration.
        /// </summary>
        [ActionMethod(ModuleName = "tasks", MethodName = "updatetaskdate", ApiName = "update task date", PackageName = "unibase", AppName = "pm", Description = "update task date", UniqueName = "unibase_pm_update_task_date", ParamName1 = "TaskId", ParamName2 = "ActualStartDate", ParamName3 = "ActualEndDate", ParamName4 = "Timer", ParamName5 = "IsDirectComplete", ParamName6= "IsManual")]

        public async Task<ActionResponse> UpdateTaskDateAsync(ActionRequest request, Int64 TaskId, string ActualStartDate, string ActualEndDate, string Timer, bool IsDirectComplete, bool IsManual)
        {
            // The commit at the end runs only when this call started the transaction; when the
            // transaction was already open, committing is left to whoever opened it.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var srequest = SelectRequest.FromRequest(request);

                // The task is read through GetTaskAsync and then re-parsed from its JSON text.
                // Element [0] is read without a count check, so the task must exist.
                SelectResponse<Galmelio.PM.Infos.Task> taskinfo = await this.GetTaskAsync(srequest, TaskId);

                var dict = new Dictionary<String, Object>();

                List<Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(taskinfo.Result.ToString());
           
                string AlertTime = SystemTextJson[0]["alerttime"].ToString();

                // Convert.ToDateTime throws if the stored value is not a parseable date.
                DateTime StartDate = Convert.ToDateTime(SystemTextJson[0]["startdate"].ToString()); 
                
                DateTime DueDate = Convert.ToDateTime(SystemTextJson[0]["duedate"].ToString());

                string ActualDateStart = Convert.ToString(SystemTextJson[0]["actualstartdate"]);

                // A null or empty ActualStartDate leaves the stored start date and timer as they
                // are.
                if (!string.IsNullOrEmpty(ActualStartDate))
                {
                    dict.Add("ActualStartDate", Convert.ToDateTime(ActualStartDate));

                    dict.Add("Timer", Timer);

                    if ((StartDate == DateTime.MinValue && DueDate == DateTime.MinValue && AlertTime is not null && AlertTime != "") || (IsManual && AlertTime is not null && AlertTime != "" ))
                    {
                        string[] time = AlertTime.Split(' ');

                        if (time[1] == "days")
                        {
                        }
                        else if (time[1] == "hrs")
                        {
                        }
                        else if (time[1] == "mins")
                        {
                        }
                    }
                }

                // Setting an end date also marks the task complete: TimerStoppedDate is given the
                // same value, Percentage becomes 100 and the pause flag is cleared.
                if (ActualEndDate is not null && !string.IsNullOrEmpty(ActualEndDate.ToString()))
                {
                    dict.Add("ActualEndDate", Convert.ToDateTime(ActualEndDate));

                    dict.Add("TimerStoppedDate", Convert.ToDateTime(ActualEndDate));

                    // The indexer is used because the start-date block may already have added
                    // Timer; a second Add would throw on the duplicate key.
                    dict["Timer"] = Timer;

                    dict.Add("Percentage", 100);

                    dict.Add("IsTaskPause", false);
                }

                // direct complete calculations
                if (IsDirectComplete)
                {
                    // Direct completion with no start date works backwards from the end date,
                    // using the task's planned duration in minutes.
                    if (ActualStartDate is null)
                    {
                        DateTime ActualEndDateformat = Convert.ToDateTime(ActualEndDate);
                        // Example: end 10:00 with duration 90 gives an ActualStartDate of 08:30.
                        // Convert.ToInt16 rounds the decimal and throws OverflowException above
                        // 32767 minutes.
                        dict.Add("ActualStartDate", ActualEndDateformat.AddMinutes(-Convert.ToInt16((Convert.ToDecimal(SystemTextJson[0]["duration"].ToString())))));
                        dict.Add("ActualDuration", Convert.ToDecimal(SystemTextJson[0]["duration"].ToString()));
                        // The indexer is used because the end-date block has normally added
                        // ActualEndDate already.
                        dict["ActualEndDate"] = ActualEndDateformat;
                        dict.Add("DueDate", ActualEndDateformat);

                    }
                  
                }

                // Sums Duration over every session of the task under the name ActualDuration,
                // which is the key read back below.
                Select select = new Select().SelectSum("Duration","ActualDuration").From("GalmelioPM_TaskSessionLog").Where("TaskId", TaskId);

                var parameters = new List<Parameter> { new Parameter("TaskId", TaskId) };

                var dbdt = await GetDataTableAsync(srequest, select, parameters);
                if (dbdt.Rows.Count > 0)
                {
                    var totalDuration = dbdt.Rows[0]["actualduration"];

                    // This replaces any ActualDuration set by the direct-complete block, so the
                    // session total takes precedence.
                    dict["ActualDuration"] = Convert.ToDecimal(totalDuration);
                }

                var options = new EntityOptions();
                options.IsIdentity = true;
                options.IsNewEntity = false;
                options.PkColumn = "TaskId";
                options.TableName = "unibasecommunications_tasks";

                var dmlQuery = new Update(options.TableName)
                .Values(dict)
                .Where(Exp.Eq(options.PkColumn, TaskId));

                var res = await _repository.ExecuteAsync(request, dmlQuery);

                // Commit happens after the update, and only for a transaction opened here.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Task Date updated successfully");

            }
                   
            

        }

        /// <summary>
        /// Saves one session row and then updates the task accordingly. SessionId 0 means a new
        /// row, and a pause rewrites the task's latest session rather than inserting one. The
        /// returned Result is the saved session read back before the follow-up task updates run.
        /// </summary>
        [ActionMethod(ModuleName = "tasks", MethodName = "savesessionlog", ApiName = "save session log", PackageName = "unibase", AppName = "pm", Description = "save session log", UniqueName = "unibase_pm_savesessionlog")]
        public async Task<ActionResponse> SaveSessionLogAsync(ActionRequest request, SessionLog obj)
        {

            string message = "SessionLog saved successfully.";

            bool issessionstart = false;

            var selrequest = SelectRequest.FromRequest(request);

            // The flag stays on this request object, which is passed on to the nested
            // UpdateTaskDateAsync, ErasePauseButtonAsync and recursive calls.
            request.DisablePermissionCheck = true;

            bool isdirectmovetocomplete = false;

            var exp = selrequest.Filter();

            var dict = new Dictionary<String, Object>();

            // Defaults to updating the row named by obj.SessionId; the new-entity and pause
            // branches below change Id and IsNewEntity.
            var options = new EntityOptions();
            options.PkColumn = "SessionId";
            options.Id = obj.SessionId;
            options.IsIdentity = true;
            options.TableName = "galmeliopm_tasksessionlog";

            // For a new row, the pause path below may still switch this into an update of an
            // existing session.
            if (obj.SessionId == 0)
            {
                
                options.IsNewEntity = true;

                // Entries with the __ prefix and the audit columns set to empty strings are only
                // wanted on insert; the pause path removes them when it turns the save into an
                // update.
                dict.Add("__IsNewEntity", true);

                dict.Add("__Id", obj.SessionId);

                int status = (int)Statuses.Published;

                dict.Add("StatusId", status);

                dict.Add("CreatedBy", "");

                dict.Add("CreatedDate", "");

                dict.Add("LatId", "");

                dict.Add("LngId", "");

                dict.Add("SourceId", "");

                dict.Add("VersionGuid", "");

                dict.Add("LastUpdatedBy", "");

                dict.Add("LastUpdatedDate", "");

                dict.Add("DeviceId", "");

                Select sq = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where("TaskId", obj.TaskId);

                var parameter = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                var dt = await GetDataTableAsync(selrequest, sq, parameter);

                List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);

                // No earlier session for the task makes this the first one: a non-stop save starts
                // the task, while a stop on the very first save completes it directly.
                if (dt.Rows.Count == 0 && obj.IsSessionStop is false)
                {
                    issessionstart = true;
                }
                else if  (dt.Rows.Count == 0 && obj.IsSessionStop is true)
                {
                    isdirectmovetocomplete = true;
                }
            }
            else
            {
                var sq = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where("SessionId", obj.SessionId);

                var parameter1 = new List<Parameter> { new Parameter("SessionId", obj.SessionId) };

                var dt = await GetDataTableAsync(selrequest, sq, parameter1);

                List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);

                selrequest.Filter(null);

                // Builds TaskId and IsSessionStop = true on a cleared filter and leaves it set on
                // selrequest, which is later passed to GetSessionLogAsync.
                exp = selrequest.Filter() & Exp.Eq("TaskId", obj.TaskId);
   
                exp &= Exp.Eq("IsSessionStop", true);

                selrequest.Filter(exp);

                sq = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where(exp);

                parameter1 = new List<Parameter> { new Parameter("TaskId", obj.TaskId), new Parameter("IsSessionStop", true) };

                var isstop = await GetDataTableAsync(selrequest, sq, parameter1);
            }

            if (obj.IsManual)
            {
                // Returns an error and saves nothing when validation fails, that is, while the
                // task's timer is running.
                bool status = await ValidateSessionLogAsync(request, obj.TaskId);

                if (!status)
                    return ActionResponse.CreateErrorResponse("1", "session log validation failed.");

                // The Add here is later overwritten through the indexer, by the pause branch or
                // the else branch.
                dict.Add("StartDate", obj.StartDate.ToUniversalTime());

                obj.StartDate = Convert.ToDateTime(obj.StartDate).ToUniversalTime();

                // Convert.ToDateTime turns a null EndDate into DateTime.MinValue, so after this
                // step EndDate is no longer null and a duration is computed below.
                obj.EndDate =Convert.ToDateTime(obj.EndDate).ToUniversalTime();
            }
                
                    

            // last pause date update

            if (obj.IsSessionPause && obj.TaskId != 0)
            {
                
                // The pause path reuses one existing session of the task, the one picked by Top(1)
                // with this SessionId ordering, instead of inserting a new row.
                var sql = new Select().Top(1).AllColumns().From("GalmelioPM_TaskSessionLog").Where("TaskId", obj.TaskId).OrderBy("SessionId",false);

                var parameter1 = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                var dbdt = await GetDataTableAsync(selrequest, sql, parameter1);

                if (dbdt.Rows.Count > 0)
                {
                    var SessionId = dbdt.Rows[0]["SessionId"];
                     
                    var StartDate = dbdt.Rows[0]["StartDate"];
                     
                   

                    options.IsNewEntity = false;

                    // The save now targets the found session, whatever SessionId the caller sent.
                    options.Id = SessionId;

                    // Dictionary.Remove returns false without throwing when a key is absent, so
                    // these calls are harmless when the entry was never added.
                    dict.Remove("__IsNewEntity");

                    dict.Remove("__Id");

                    dict.Remove("StatusId");

                    dict.Remove("CreatedBy");

                    dict.Remove("CreatedDate");

                    dict.Remove("LatId");

                    dict.Remove("LngId");

                    dict.Remove("SourceId");

                    dict.Remove("VersionGuid");

                    dict.Remove("LastUpdatedBy");

                    dict.Remove("LastUpdatedDate");

                    dict.Remove("DeviceId");

                    // Keeps the stored start so the duration below runs from the session's
                    // original start, not from the resume time.
                    dict["StartDate"] = Convert.ToDateTime(Convert.ToString(StartDate));

                }

            }
            else
            {
                // Outside a pause, the caller's start date is written as given, or its UTC form in
                // manual mode.
                dict["StartDate"] = obj.StartDate;
            }

            //for calculating duration

            if (obj.StartDate != DateTime.MinValue && obj.EndDate is not null)
            {
                // Duration is in minutes from the dictionary's StartDate. Example: 09:00 to 10:30
                // gives 90. Under a pause, that start is the reused session's stored start.
                DateTime now = Convert.ToDateTime(obj.EndDate);

                TimeSpan span = now.Subtract(Convert.ToDateTime(dict["StartDate"]));

                dict.Add("Duration", Convert.ToDecimal(span.TotalMinutes));
            }

            // These columns are written on every save, insert or update, after the branch-specific
            // entries above.
            dict.Add("TaskId", obj.TaskId);

            dict.Add("EndDate", obj.EndDate);

            dict.Add("TenantId", request.Identity.TenantId);

            dict.Add("Timer", obj.Timer);

            dict.Add("IsSessionPause", obj.IsSessionPause);

            dict.Add("IsSessionStop", obj.IsSessionStop);

            dict.Add("IsManual", obj.IsManual);





            // The repository inserts or updates according to options; for an insert it reports the
            // new key in its result dictionary.
            ActionResponse result = await _repository.SaveAsync(request, options, dict);

            var dictObj = result.Result as IDictionary<string, object>;

            dynamic dictObj1 = options.Id;

            var sessionId = Convert.ToInt64(options.Id);

            // A new row's key comes from the "_Id" entry of the save result; an update keeps the
            // Id set in options.
            if (options.IsNewEntity)
                sessionId = Convert.ToInt64(dictObj["_Id"]);

            // Read here, before the task updates below, so the returned Result reflects the
            // session row only.
            SelectResponse info = await this.GetSessionLogAsync(selrequest, sessionId);

            if (issessionstart)
            {
                
                // StageStatusId 10 passes the end date too, so the task's start and end are set
                // together; otherwise only the start is set.
                if (obj.StageStatusId == 10)
                {
                    // UpdateTaskDateAsync skips the end-date block when the string it receives is
                    // null or empty.
                    await UpdateTaskDateAsync(request, obj.TaskId, obj.StartDate.ToString(), obj.EndDate.ToString(), "00:00:00",false, false);
                }
                else
                {
                   
                   await UpdateTaskDateAsync(request, obj.TaskId, obj.StartDate.ToString(), null, "00:00:00", false, false);  
                 
                    if (obj.InstalledAppId == 0)
                        message = "Task status changed & timer started successfully.";
                }

                // A manual first session immediately opens a follow-on session starting at its end
                // date. That nested save finds existing sessions, so it does not take this start
                // branch again.
                if(obj.IsManual) await this.SaveSessionLogAsync(request, new SessionLog{ StartDate = Convert.ToDateTime(obj.EndDate),TaskId = obj.TaskId});
            }

            else if (obj.IsSessionPause)
            {
                var ExpandoObj = new ExpandoObject();
                ExpandoObj.AddOrUpdate("istaskpause", true);
                ExpandoObj.AddOrUpdate("pausedate", DateTime.UtcNow);
                ExpandoObj.AddOrUpdate("timer", obj.Timer);
                ExpandoObj.AddOrUpdate("taskid", obj.TaskId);
                ExpandoObj.AddOrUpdate("istaskstopped", false);
                ExpandoObj.AddOrUpdate("isresumetask", false);
            }

            else if (obj.IsSessionStop)
            {
                // On stop, two lookups run: the top session not yet stopped (lastrecord) and the
                // top stopped one (closedrecord), both with the same ordering.
                selrequest.Filter(null);

                exp = selrequest.Filter() & Exp.Eq("TaskId", obj.TaskId);

                exp &= !Exp.Eq("IsSessionStop", true);

                selrequest.Filter(exp);

                var select = new Select().Top(1).AllColumns().From("GalmelioPM_TaskSessionLog").Where(exp).OrderBy("SessionId", false);

                var parameter1 = new List<Parameter> { new Parameter("TaskId", obj.TaskId), new Parameter("IsSessionStop", true) };

                var dt = await GetDataTableAsync(selrequest, select, parameter1);

                List<Dictionary<string, object>> lastrecord = JsonHelper.ToJson(dt);

                // Select Stop end date to use in end date for live records

                selrequest.Filter(null);

                exp = selrequest.Filter() & Exp.Eq("TaskId", obj.TaskId);

                exp &= Exp.Eq("IsSessionStop", true);

                selrequest.Filter(exp);

                // closedrecord[0] is read below without a count check. The row saved above has
                // IsSessionStop set to true and matches this filter.
                select = new Select().Top(1).AllColumns().From("GalmelioPM_TaskSessionLog").Where(exp).OrderBy("SessionId",false);

                parameter1 = new List<Parameter> { new Parameter("TaskId", obj.TaskId), new Parameter("IsSessionStop", true) };

                dt = await GetDataTableAsync(selrequest, select, parameter1);

                List<Dictionary<string, object>> closedrecord = JsonHelper.ToJson(dt);

                //Duration and Time update

                if (lastrecord.Count != 0)
                {
                    // Only an open session with an empty end date is closed. It receives the
                    // stop's end date, and its duration runs from its own start to that date.
                    if (string.IsNullOrEmpty(lastrecord[0]["enddate"].ToString()))
                    {
                        var entity = await this.GetSessionAsync(selrequest, Convert.ToInt64(lastrecord[0]["sessionid"]));

                        dict = new Dictionary<String, Object>();

                        options = new EntityOptions();

                        options.Id = lastrecord[0]["sessionid"];
                        options.IsNewEntity = false;
                        options.PkColumn = "SessionId";
                        options.TableName = "GalmelioPM_TaskSessionLog";

                        dict.Add("EndDate", closedrecord[0]["enddate"]);

                        List<Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(entity.Result.ToString());

                        DateTime now = Convert.ToDateTime(closedrecord[0]["enddate"]);

                        // Example: start 09:00 and stop end date 09:45 give a Duration of 45
                        // minutes.
                        TimeSpan span = now.Subtract(Convert.ToDateTime(SystemTextJson[0]["startdate"].ToString()));

                        dict.Add("Duration", Convert.ToDecimal(span.TotalMinutes));

                        var dmlQuery = new Update(options.TableName)
                        .Values(dict)
                        .Where(Exp.Eq(options.PkColumn, Convert.ToInt64(lastrecord[0]["sessionid"])));

                        var res = await _repository.ExecuteAsync(request, dmlQuery);

                    }

                }

                // Only the message depends on InstalledAppId and stage 10; the task update below
                // runs in every stop case.
                if (obj.InstalledAppId != 0 && !(obj.StageStatusId == 10))
                { 
                    message = "Timer ended & task status changed succesfully.";
                }

                else message =  "Task status changed & timer ended successfully.";

                // isdirectmovetocomplete is true only when the task had no sessions before this
                // stop, so UpdateTaskDateAsync derives the start date from the task's planned
                // duration.
                await UpdateTaskDateAsync(request, obj.TaskId, null, obj.EndDate.ToString(), obj.Timer, isdirectmovetocomplete, false);
            }

            else if (!obj.IsSessionPause && !obj.IsManual)
            {

                // Reached when the save is not the first session and is neither a pause, a stop
                // nor a manual entry; it clears the task's pause flag.
                var req = new Galmelio.PM.Requests.Task
                {
                    TaskId = obj.TaskId,
                    IsTaskPause = false
                };

                await ErasePauseButtonAsync(request, req);   
            }
            
            // Stage 5 recomputes task dates from the sessions, skipping zero-length ones whose
            // StartDate equals their EndDate.
            if (obj.StageStatusId == 5)
            {
                selrequest.Filter(null);

                exp = selrequest.Filter();

                exp &= Exp.Eq("TaskId", obj.TaskId);

                exp &= !Exp.EqColumns("StartDate","EndDate");

                selrequest.Filter(exp);

                // The earliest session start is read from column 0 of the first row of this MIN
                // query.
                var sq = new Select().SelectMin("StartDate").From("GalmelioPM_TaskSessionLog").Where(exp);

                var parameter = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                var firstrecord = await GetDataTableAsync(selrequest, sq, parameter);

                // The fallback without the zero-length exclusion runs only when the first query
                // returns null.
                if (firstrecord == null)
                {
                    selrequest.Filter(null);

                    exp = selrequest.Filter();

                    exp &= Exp.Eq("TaskId", obj.TaskId);

                    selrequest.Filter(exp);

                    sq = new Select().SelectMin("StartDate").From("GalmelioPM_TaskSessionLog").Where(exp);

                    parameter = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                    firstrecord = await GetDataTableAsync(selrequest, sq, parameter);

                }

                // Manual saves rewrite the actual start date. Otherwise all date arguments are
                // null, so only ActualDuration is refreshed from the session sum.
                if (obj.IsManual) await UpdateTaskDateAsync(request, obj.TaskId, firstrecord.Rows[0].ItemArray.GetValue(0).ToString(), null,null, false, true);

                else await UpdateTaskDateAsync(request, obj.TaskId, null, null, null, false, true);

            }else if (obj.StageStatusId == 6 || obj.StageStatusId == 10)
            {
                // Stages 6 and 10 set both the actual start (earliest session start) and the
                // actual end (latest session end) from the logged sessions.
                selrequest.Filter(null);

                exp = selrequest.Filter();

                exp &= Exp.Eq("TaskId", obj.TaskId);

                exp &= !Exp.EqColumns("StartDate", "EndDate");

                selrequest.Filter(exp);

                var sq = new Select().SelectMin("StartDate").From("GalmelioPM_TaskSessionLog").Where(exp);

                var parameter = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                var firstrecord = await GetDataTableAsync(selrequest, sq, parameter);

                if (firstrecord == null)
                {
                    exp = selrequest.Filter();

                    exp &= Exp.Eq("TaskId", obj.TaskId);

                    selrequest.Filter(exp);

                     sq = new Select().SelectMin("StartDate").From("GalmelioPM_TaskSessionLog").Where(exp);

                     parameter = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                     firstrecord = await GetDataTableAsync(selrequest, sq, parameter);

                }

                // Without a Filter(null) reset, these conditions are added to the filter already
                // on selrequest.
                exp = selrequest.Filter();

                exp &= Exp.Eq("TaskId", obj.TaskId);

                exp &= !Exp.EqColumns("StartDate", "EndDate");

                selrequest.Filter(exp);

                 sq = new Select().SelectMax("EndDate").From("GalmelioPM_TaskSessionLog").Where(exp);
                
                 parameter = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                var lastrecord = await GetDataTableAsync(selrequest, sq, parameter);

                if (lastrecord == null)
                {
                    exp = selrequest.Filter();

                    exp &= Exp.Eq("TaskId", obj.TaskId);

                    exp &= !Exp.EqColumns("StartDate", "EndDate");

                    selrequest.Filter(exp);

                    sq = new Select().SelectMax("EndDate").From("GalmelioPM_TaskSessionLog").Where(exp);

                    parameter = new List<Parameter> { new Parameter("TaskId", obj.TaskId) };

                    lastrecord = await GetDataTableAsync(selrequest, sq, parameter);

                }

                if (firstrecord != null && lastrecord != null )
                {
                    // IsManual is passed as true, and IsDirectComplete as false, so no start date
                    // is derived from the planned duration.
                    await UpdateTaskDateAsync(request, obj.TaskId, firstrecord.Rows[0].ItemArray.GetValue(0).ToString(), lastrecord.Rows[0].ItemArray.GetValue(0).ToString(), null, false, true);

                }
                


            }



            return ActionResponse.CreateSuccessResponse(message, info.Result);

        }

        /// <summary>
        /// Returns false only when the task shows a running timer: not paused, no TimerStoppedDate
        /// and an ActualStartDate present. Element [0] requires the task row to exist.
        /// </summary>
        public async Task<bool> ValidateSessionLogAsync(ActionRequest request, Int64 TaskId)
        {

            var selrequest = SelectRequest.FromRequest(request);

            Select select = new Select().AllColumns().From("unibasecommunications_tasks").Where("TaskId", TaskId);

            var parameter = new List<Parameter> { new Parameter("TaskId", TaskId) };

            var dt = await GetDataTableAsync(selrequest, select, parameter);

            List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);


            // Convert.ToBoolean of a null value gives false, so a null IsTaskPause counts as not
            // paused.
            if (!Convert.ToBoolean(tabledata[0]["IsTaskPause"]) && tabledata[0]["TimerStoppedDate"] == null && tabledata[0]["ActualStartDate"] != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears IsTaskPause on the task only when it is currently set; otherwise nothing is
        /// written and success is still returned.
        /// </summary>
        public async Task<ActionResponse> ErasePauseButtonAsync(ActionRequest request, Galmelio.PM.Requests.Task obj)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
               

                var selrequest = SelectRequest.FromRequest(request);

                SelectResponse<Galmelio.PM.Infos.Task> task = await this.GetTaskAsync(selrequest, obj.TaskId);

                List<Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(task.Result.ToString());


                // The stored flag is parsed from its string form; text other than true or false
                // makes Convert.ToBoolean throw.
                if (Convert.ToBoolean(SystemTextJson[0]["istaskpause"].ToString()))
                {

                    var dict = new Dictionary<String, Object>();

                    dict.Add("IsTaskPause", false);

                    var options = new EntityOptions();
                    options.IsIdentity = true;
                    options.IsNewEntity = false;
                    options.PkColumn = "TaskId";
                    options.TableName = "unibasecommunications_tasks";   

                    var dmlQuery = new Update(options.TableName)
                    .Values(dict)
                    .Where(Exp.Eq("TaskId", obj.TaskId));

                    var res = await _repository.ExecuteAsync(request, dmlQuery);

                }

                // Commits only a transaction this call opened, as in UpdateTaskDateAsync.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();


                return ActionResponse.CreateSuccessResponse("pause button updated successfully.");

            }
            
        }



    }
}
