/*
 * Serves select and action endpoints for tasks, projects and task session logs. Read methods
 * either add a key condition to the request's filter and call GetSingleAsync or GetListAsync, or
 * build a raw Select, run it through GetDataTableAsync, turn the rows into dictionaries and return
 * them as a JSON string in SelectResponse.Result. GetLatestTimerDetailsAsync combines the task row
 * with its closed and open session log rows to report elapsed timer time as a prefixed string. The
 * two action methods open a request transaction, read current state through this file's select
 * methods, write through _repository, and commit only when the transaction was started locally.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.Json;
using Galmelio.CRM;
using Galmelio.PM;
using Galmelio.PM.Infos;
using Galmelio.PM.Requests;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
namespace Galmelio.PM.Managers
{
	internal partial class TaskManager
	{
		/// <summary>
		/// ANDs a TaskId equality onto whatever filter the caller's request already holds.
		/// UpdateTimerAsync and DeleteSessionAsync parse the Result of this call as a JSON list and
		/// read its first element.
		/// </summary>
		[SelectMethod(ApiName = "get taskByid", AppName = "pm", Description = "get task based on taskid", ModuleName = "tasks", UniqueName = "unibase_platform_pm_gettaskbyid", MethodName = "gettask", PackageName = "unibase", ParamName1 = "taskid")]
		public async Task<SelectResponse<Galmelio.PM.Infos.Task>> GetTaskAsync(SelectRequest request, Int64 TaskId)
		{
			// The combined filter is written back into the request, so the same request object
			// still carries the TaskId condition after this call returns.
			Exp filterExp = request.Filter();
			filterExp &= Exp.Eq(Galmelio.PM.Infos.Task.Property.TaskId.ToString(), TaskId);
			request.Filter(filterExp);
			return await this.GetSingleAsync<Galmelio.PM.Infos.Task>(request);
		}
		/// <summary>
		/// Returns projects matching only the request's own filter. No condition is added here.
		/// </summary>
		[SelectMethod(ApiName = "get all projects", AppName = "pm", Description = "get all projects", ModuleName = "tasks", UniqueName = "unibase_platform_pm_getallprojects", MethodName = "getprojects", PackageName = "unibase")]
		public async Task<SelectResponse<List<Project>>> GetProjectsAsync(SelectRequest request)
		{
			return await this.GetListAsync<Project>(request);
		}
		/// <summary>
		/// Same pattern as GetTaskAsync, keyed on ProjectId, and it also leaves the added condition
		/// on the request.
		/// </summary>
		[SelectMethod(ApiName = "get projectByid", AppName = "pm", Description = "get project based on projectid", ModuleName = "tasks", UniqueName = "galmelio_pm_getprojectbyid", MethodName = "getproject", PackageName = "galmelio", ParamName1 = "projectid")]
		public async Task<SelectResponse<Project>> GetProjectAsync(SelectRequest request, Int64 ProjectId)
		{
			Exp filterExp = request.Filter();
			filterExp &= Exp.Eq(Project.Property.ProjectId.ToString(), ProjectId);
			request.Filter(filterExp);
			return await this.GetSingleAsync<Project>(request);
		}

		/// <summary>
		/// Reads the view directly instead of going through GetListAsync, so Result is a JSON
		/// string of row dictionaries rather than typed Task objects. The two parameters use the
		/// same names as the columns in the conditions.
		/// </summary>
		[SelectMethod(ApiName = "get task by assignto and refstatus", AppName = "pm", Description = "get task by assignto and refstatus", ModuleName = "tasks", UniqueName = "unibase_platform_pm_gettaskbyassigntoandrefstatus", MethodName = "gettaskbyassigntoandrefstatus", PackageName = "unibase", ParamName1 = "contactid",ParamName2="refstatus")]
		public async Task<SelectResponse> GetTaskByAssignToAndRefStatusAsync(SelectRequest request, Int64 ContactId, Int64 Refstatus)
		{

            Exp exp = Exp.Eq("AssignedTo", ContactId);
            exp &= Exp.Eq("RefStatusId", Refstatus);
            Select select = new Select().AllColumns().From("vw_GalmelioCommunications_TaskInfo").Where(exp);
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("AssignedTo", ContactId));
            parameters.Add(new Parameter("RefStatusId", Refstatus));
			var dt = await GetDataTableAsync(request, select, parameters);
            List<Dictionary<string, object>> tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
            string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
            return new SelectResponse() { Result = json };

        }

		/// <summary>
		/// Result is a prefix, an underscore and a number. "NotStarted_" carries the stored timer
		/// value when the task has no actual start date, or 0 for a very short first run. "True_"
		/// carries seconds for a paused, ended or stopped timer. "False_" carries seconds for a
		/// running timer. Result is an empty string when no task row matches.
		/// </summary>
		[SelectMethod(ApiName = "get latest timer details", AppName = "pm", Description = "get latest tmer details", ModuleName = "tasks", UniqueName = "unibase_platform_pm_getlatesttimerdetails", MethodName = "getlatesttimerdetails", PackageName = "unibase", ParamName1 = "taskid")]
		public async Task<SelectResponse> GetLatestTimerDetailsAsync(SelectRequest request, Int64 TaskId)
		{
			// Left empty when the task query returns no rows.
			string totalseconds = "";
			Select select = new Select().AllColumns().From("unibasecommunications_tasks").Where("TaskId", TaskId);
			List<Parameter> parameters = new List<Parameter>();
			parameters.Add(new Parameter("TaskId", TaskId));
			var dt = await GetDataTableAsync(request, select, parameters);
			List<Dictionary<string, object>> tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
			if (tabledata.Count != 0)
			{
				// Convert.ToString of a null value gives "", so a missing actual start date takes
				// this branch.
				if (Convert.ToString(tabledata[0]["actualstartdate"]) == "")
				{
					totalseconds = "NotStarted_" + Convert.ToString(tabledata[0]["timer"]);
				}
				else
				{
					// First query: the task's closed sessions, meaning those with an end date that
					// differs from the start date. Zero-length sessions are excluded.
					Exp exp = Exp.Eq("TaskId", tabledata[0]["taskid"].ToString());
					exp &= Exp.Not(Exp.Null("EndDate"));
					exp &= Exp.Not(Exp.EqColumns("StartDate", "EndDate"));
					select = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where(exp);
					parameters = new List<Parameter>();
					parameters.Add(new Parameter("TaskId", tabledata[0]["taskid"]));
					var dbdt = await GetDataTableAsync(request, select, parameters);
					List<Dictionary<string, object>> tabledata1 = Unibase.Core.Helpers.JsonHelper.ToJson(dbdt);

					// Second query: the first session by SessionId that has no end date, which is
					// the open session if there is one.
					exp = Exp.Eq("TaskId", tabledata[0]["taskid"].ToString());
					exp &= Exp.Null("EndDate");
					select = new Select().Top(1).AllColumns().From("GalmelioPM_TaskSessionLog").Where(exp).OrderBy("SessionId");
					parameters = new List<Parameter>();
					parameters.Add(new Parameter("TaskId", tabledata[0]["taskid"]));
					var dbdt1 = await GetDataTableAsync(request, select, parameters);
					List<Dictionary<string, object>> tabledata2 = Unibase.Core.Helpers.JsonHelper.ToJson(dbdt1);
					// Taken when at least one closed session exists or the timer has a stop date.
					// Otherwise the elapsed time is measured from actualstartdate alone.
					if (dbdt.Rows.Count > 0 || Convert.ToString(tabledata[0]["timerstoppeddate"]) != "")
					{
						double total = 0;
						// Sums the column at index 22 of each closed session row as minutes and
						// skips blank values. For example, rows holding 12.5 and 7.5 give a total
						// of 20, reported as 1200 seconds. Double.Parse uses the current culture.
						for (int i = 0; i < dbdt.Rows.Count; i++)
						{
							string ti = dbdt.Rows[i].ItemArray[22].ToString();
							if (ti != "")
							{
								double duration = Double.Parse(ti);
								total += duration;
							}
						}
						// A paused task reports only the closed-session total. The open session is
						// not added.
						if (Convert.ToBoolean(tabledata[0]["istaskpause"]))
							totalseconds = "True_" + (total * 60).ToString();
						else if (Convert.ToString(tabledata[0]["actualenddate"]) != "" || Convert.ToString(tabledata[0]["timerstoppeddate"]) != "")
						{
							// Adding total minutes to the start date and subtracting the start
							// again leaves a span of exactly total minutes, so a total of 20 gives
							// "True_1200".
							DateTime startdate = Convert.ToDateTime(Convert.ToString(tabledata[0]["actualstartdate"]));
							DateTime enddate = startdate.AddMinutes(total);
							TimeSpan span = enddate.Subtract(startdate);

							totalseconds = "True_" + span.TotalSeconds.ToString();
						}
						else
						{
							// For a running timer, the time since the open session began is added.
							// The session start is read from index 2 of its row and compared with
							// the current UTC time. Example: 20 closed minutes plus an open
							// session begun 5 minutes ago gives total 25 and "False_1500".
							if (dbdt1.Rows.Count > 0)
							{
								DateTime startdate = Convert.ToDateTime(dbdt1.Rows[0].ItemArray[2]);
								DateTime enddate = DateTime.Now.ToUniversalTime();
								TimeSpan span = enddate.Subtract(startdate);
								total += span.TotalMinutes;
							}
							totalseconds = "False_" + (total * 60).ToString();
						}
					}
					else
					{
						// With no closed sessions and no stop date, the elapsed time runs from
						// actualstartdate to now.
						DateTime startdate = Convert.ToDateTime(Convert.ToString(tabledata[0]["actualstartdate"]));
						TimeSpan span1= new TimeSpan();
						if(Convert.ToString(tabledata[0]["pausedate"]) != "")
						{
							DateTime pausedate = Convert.ToDateTime(Convert.ToString(tabledata[0]["pausedate"]));
							 span1 = pausedate.Subtract(startdate);
						}
						// A pause date less than one minute after the start reports
						// "NotStarted_0". For example, a start at 10:00:00 and a pause at 10:00:40
						// give a span of 40 seconds. With no pause date, or a pause of one minute
						// or more, control falls to the branch below.
						if (Convert.ToString(tabledata[0]["pausedate"]) != "" && span1.TotalMinutes < 1)
						{
							totalseconds = "NotStarted_0";
						}
						else
						{ 
						// The pause date does not bound this span. It always ends at the current
						// UTC time.
						DateTime enddate = DateTime.Now.ToUniversalTime();
						TimeSpan span = enddate.Subtract(startdate);

						totalseconds = "False_" + span.TotalSeconds.ToString();
						}
					}
				}
			}
			return new SelectResponse() { Result = totalseconds };
		}
		/// <summary>
		/// Returns the rows with this SessionId as a JSON array string.
		/// GetSessionLogBySessionIdAsync and GetSessionAsync below build the identical query.
		/// </summary>
		[SelectMethod(ApiName = "get session log", AppName = "pm", Description = "get session log", ModuleName = "tasks", UniqueName = "unibase_platform_pm_getsessionlog", MethodName = "getsessionlog", PackageName = "unibase", ParamName1 = "sessionid")]
		public async Task<SelectResponse> GetSessionLogAsync(SelectRequest request, Int64 SessionId)
		{
			Select select = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where("SessionId", SessionId);
			List<Parameter> parameters = new List<Parameter>();
			parameters.Add(new Parameter("SessionId", SessionId));
			var dt = await GetDataTableAsync(request, select, parameters);
			List<Dictionary<string, object>> tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
			string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
			return new SelectResponse() { Result = json };
		}
		/// <summary>
		/// Delegates to GetSessionLogsAsync. Any exception becomes an error response whose code is
		/// built from the class name, the current method name and the exception message.
		/// </summary>
		[SelectMethod(ApiName = "get session log details by taskid", AppName = "pm", Description = "get session log based on taskid", ModuleName = "projects", UniqueName = "unibase_platform_projects_getsessionlogdetailsbytaskid", MethodName = "getsessionlogdetails", PackageName = "unibase", ParamName1 = "taskid")]
		public async Task<SelectResponse> GetSessionLogDetailsAsync(SelectRequest request, Int64 TaskId)
		{
			try
			{
				var result = await this.GetSessionLogsAsync(request, TaskId);
				return result;


			}
			catch (Exception ex)
			{
				return SelectResponse.CreateErrorResponse(base.GetErrorCodeAsync(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message.ToString()), ex.Message.ToString());
			}
		}
		/// <summary>
		/// Uses the same closed-session filter as GetLatestTimerDetailsAsync: the task's sessions
		/// with a non-null EndDate that differs from StartDate.
		/// </summary>
		[SelectMethod(ApiName = "get session logs", AppName = "platform", Description = "get session logs", ModuleName = "tasks", UniqueName = "unibase_platform_pm_getsessionlogs", MethodName = "getsessionlogs", PackageName = "unibase", ParamName1 = "taskid")]
		public async Task<SelectResponse> GetSessionLogsAsync(SelectRequest request, Int64 TaskId)
		{
			Exp exp = Exp.Eq("TaskId", TaskId);
			exp &= Exp.Not(Exp.Null("EndDate"));
			exp &= Exp.Not(Exp.EqColumns("StartDate", "EndDate"));
			Select select = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where(exp);
			List<Parameter> parameters = new List<Parameter>();
			parameters.Add(new Parameter("TaskId", TaskId));
			var dt = await GetDataTableAsync(request, select, parameters);
			List<Dictionary<string, object>> tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);

			string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
			return new SelectResponse() { Result = json };
		}
		[SelectMethod(ApiName = "get session log by sessionid", AppName = "pm", Description = "get session log by sessionid", ModuleName = "tasks", UniqueName = "unibase_platform_pm_getsessionlogbysessionid", MethodName = "getsessionlogbysessionid", PackageName = "unibase", ParamName1 = "sessionid")]
		public async Task<SelectResponse> GetSessionLogBySessionIdAsync(SelectRequest request, Int64 SessionId)
		{
			Select select = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where("SessionId", SessionId);
			List<Parameter> parameters = new List<Parameter>();
			parameters.Add(new Parameter("SessionId", SessionId));
			var dt = await GetDataTableAsync(request, select, parameters);
			List<Dictionary<string, object>> tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
			string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
			return new SelectResponse() { Result = json };
		}

		/// <summary>
		/// Reads the task through GetTaskAsync on a SelectRequest derived from the action request.
		/// Then it updates only the Timer and TimerStoppedDate columns of that task's row.
		/// </summary>
		[ActionMethod(ApiName = "update task timer", AppName = "pm", Description = "update task timer", ModuleName = "tasks", UniqueName = "unibase_pm_update_task_timer", MethodName = "updatetimer", PackageName = "unibase")]
		public async Task<ActionResponse> UpdateTimerAsync(ActionRequest request, Galmelio.PM.Requests.Task obj)
		{
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
			{

				SelectRequest selrequest = SelectRequest.FromRequest(request);
				var entity = await GetTaskAsync(selrequest, obj.TaskId);
				Dictionary<string, object> dict = new Dictionary<string, object>();
                // The task's Result is parsed as a list and its first element is used. If no task
                // matches, indexing throws before any write.
                List<Dictionary<string, object>> SystemTextJson = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(entity.Result.ToString());
                bool _IsTaskPause = Convert.ToBoolean(SystemTextJson[0]["istaskpause"].ToString());
                DateTime StartDate = Convert.ToDateTime(SystemTextJson[0]["startdate"].ToString());
				// Convert.ToDateTime of null gives DateTime.MinValue, which the check below reads
				// as "not set".
				DateTime _TimerStoppedDate = Convert.ToDateTime(SystemTextJson[0]["timerstoppeddate"]);
				DateTime _ActualEndDate = Convert.ToDateTime(SystemTextJson[0]["actualenddate"]);
				// A paused, ended or stopped task keeps its timer. The method reports success even
				// when nothing was saved.
				if (_IsTaskPause == true || _ActualEndDate != DateTime.MinValue || _TimerStoppedDate != DateTime.MinValue)
					return ActionResponse.CreateSuccessResponse("session log end date updated successfully.");
				
				// IsNewEntity false makes SaveAsync update the existing row in
				// unibasecommunications_tasks whose TaskId equals obj.TaskId.
				EntityOptions options = new EntityOptions();
				options.IsNewEntity = false;
				options.PkColumn = "TaskId";
				options.Id = obj.TaskId;
				options.TableName = "unibasecommunications_tasks";
				
				// Dictionary keys are column names. Only these two columns are written.
				dict.Add("Timer", obj.Timer);
                dict.Add("TimerStoppedDate", obj.TimerStoppedDate);

				ActionResponse result = await _repository.SaveAsync(request, options, dict);
				if (result.Status == ResponseStatus.Failure)
				{
					// Rollback and commit run only when this call began the transaction. A
					// transaction opened by an enclosing caller is left for that caller to finish.
					if (requestTrans.StartedLocal)
						await request.RollbackTransactionAsync();
				}

				if (requestTrans.StartedLocal)
					await request.CommitTransactionAsync();


				return ActionResponse.CreateSuccessResponse(
					"session log end date updated successfully.",
					null);
			}
		}
		[SelectMethod(ApiName = "get session By id", AppName = "pm", Description = "get session based on sessionid", ModuleName = "tasks", UniqueName = "unibase_platform_pm_getsessionbyid", MethodName = "getsession", PackageName = "unibase", ParamName1 = "sessionid")]
		public async Task<SelectResponse> GetSessionAsync(SelectRequest request, Int64 SessionId)
		{
			Select select = new Select().AllColumns().From("GalmelioPM_TaskSessionLog").Where("SessionId", SessionId);
			List<Parameter> parameters = new List<Parameter>();
			parameters.Add(new Parameter("SessionId", SessionId));
			var dt = await GetDataTableAsync(request, select, parameters);
			List<Dictionary<string, object>> tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
			string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
			return new SelectResponse() { Result = json };
		}
		/// <summary>
		/// Deletes one session log row, then recomputes the owning task's actual start and end
		/// dates from the sessions that remain and writes them through UpdateTaskDateAsync. All of
		/// this runs inside one request transaction.
		/// </summary>
		[ActionMethod(ApiName = "delete session", AppName = "pm", Description = "delete session by sessionid", ModuleName = "tasks", UniqueName = "unibase_pm_tasks_deletesession", MethodName = "deletesession", PackageName = "unibase", ParamName1 = "sessionid")]
		public async Task<ActionResponse> DeleteSessionAsync(ActionRequest request, Int64 SessionId)
		{
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
			{
				SelectRequest selrequest = SelectRequest.FromRequest(request);
				Int64 TaskId = 0;
				var entity = await GetSessionAsync(selrequest, SessionId);
                // The session is read before deletion because its taskid is needed afterwards. An
                // unknown SessionId yields an empty list, and indexing its first element throws.
                List<Dictionary<string, object>> SystemTextJson = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(entity.Result.ToString());
                string AlertTime = Convert.ToString(SystemTextJson[0]["alerttime"]);
				if (entity.Result != null)
					TaskId = Convert.ToInt64(SystemTextJson[0]["taskid"].ToString());
				else
					return ActionResponse.CreateSuccessResponse("Session Deleted Successfully.");
				await _repository.DeleteAsync(request, new EntityOptions { TableName = "GalmelioPM_TaskSessionLog", PkColumn = "SessionId", Id = SessionId });

				// Starts from the request's current filter and adds the task id and the
				// non-zero-length condition. The result is stored on selrequest for the next
				// query.
				Exp exp = selrequest.Filter();
				exp = exp & Exp.Eq("TaskId", TaskId) & Exp.Not(Exp.EqColumns("StartDate", "EndDate"));
				selrequest.Filter(exp);
				// The earliest StartDate among the remaining non-zero-length sessions becomes the
				// actual start date. If that query returns no rows, the minimum over all of the
				// task's sessions is used instead.
				Select sq = new Select().SelectMin("StartDate").From("GalmelioPM_TaskSessionLog").Where(exp);
				List<Parameter> parameters = new List<Parameter>();
				parameters.Add(new Parameter("TaskId", TaskId));
				string _ActualStartDate = "";
				var dbdt = await GetDataTableAsync(selrequest, sq, parameters);
				if(dbdt.Rows.Count==0)
                {
					Select sq1 = new Select().SelectMin("StartDate").From("GalmelioPM_TaskSessionLog").Where("TaskId", TaskId);
					List<Parameter> parameters1 = new List<Parameter>();
					parameters.Add(new Parameter("TaskId", TaskId));
					var ddt= await GetDataTableAsync(selrequest, sq1, parameters1);
					if(ddt.Rows.Count>0)
                    {
						// A NULL aggregate value becomes an empty string through
						// DBNull.ToString().
						_ActualStartDate = ddt.Rows[0].ItemArray.GetValue(0).ToString();
					}
                }
                else 
				{
				_ActualStartDate = dbdt.Rows[0].ItemArray.GetValue(0).ToString();
				}

				// Clears the filter so the end-date query's conditions are not ANDed onto the
				// start-date filter that is still stored on selrequest.
				selrequest.Filter(null);
				exp = selrequest.Filter();
				exp = exp & Exp.Eq("TaskId", TaskId) & Exp.Not(Exp.EqColumns("StartDate", "EndDate"));
				selrequest.Filter(exp);
				// The latest EndDate among the remaining non-zero-length sessions becomes the
				// actual end date. It has the same fallback to all of the task's sessions when no
				// row comes back.
				Select maxsql = new Select().SelectMax("EndDate").From("GalmelioPM_TaskSessionLog").Where(exp);
				List<Parameter> parameters2 = new List<Parameter>();
				parameters.Add(new Parameter("TaskId", TaskId));
				string _ActualEndDate = "";
				var maxtbl = await GetDataTableAsync(selrequest, maxsql, parameters2);
				if(maxtbl.Rows.Count == 0)
                {
					Select maxsq1 = new Select().SelectMax("EndDate").From("GalmelioPM_TaskSessionLog").Where("TaskId", TaskId);
					List<Parameter> parameters1 = new List<Parameter>();
					parameters.Add(new Parameter("TaskId", TaskId));
					var maxddt = await GetDataTableAsync(selrequest, maxsq1, parameters1);
					if(maxddt.Rows.Count > 0)
                    {
						_ActualEndDate = maxddt.Rows[0].ItemArray.GetValue(0).ToString();
                    }
				
				}
				else
				{
					_ActualEndDate = maxtbl.Rows[0].ItemArray.GetValue(0).ToString();
				}
				// Stays 0 when no task information is read, which sends control to the
				// start-date-only update below.
				int StageStatusId = 0;
				// The task is read by its id alone, not under the sessions' conditions.
				selrequest.Filter(null);
                var taskinfo = await GetTaskAsync(selrequest, TaskId);
                List<Dictionary<string, object>> TaskTextJson = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(taskinfo.Result.ToString());
                if (taskinfo.Result != null)
                {
                    //stagestatus and refstatus are same for PM module
                    StageStatusId = Convert.ToInt32(TaskTextJson[0]["refstatusid"].ToString());
                }
                // When refstatusid is 6 or 10, both recomputed dates are passed. Otherwise the end
                // date is passed as null. Example: remaining sessions of 09:00–10:00 and
                // 11:00–11:30 give a start of 09:00 and an end of 11:30.
                if (_ActualStartDate != null && _ActualEndDate != null && (StageStatusId == 6 || StageStatusId == 10))
                    await UpdateTaskDateAsync(request, TaskId, _ActualStartDate.ToString(), _ActualEndDate.ToString(), null, false, true);
				else if (_ActualStartDate != null && _ActualEndDate != null)
					await UpdateTaskDateAsync(request, TaskId, _ActualStartDate.ToString(), null, null, false, true);
				// Commits only a transaction this call started, and then reports success.
				if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
				return ActionResponse.CreateSuccessResponse("Session Deleted Successfully.");
			}
		}
	}
}
