/*
 * Records a change in a task's timer session: the request says whether the task was stopped,
 * resumed or paused, and the matching columns of its row in unibasecommunications_tasks are
 * updated inside a transaction. The current row is read first, because the resume case needs its
 * stored pause and actual start dates and the update keys on its task id. After the update the
 * task is read again through GetTaskAsync and returned in a success response.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Constants;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Security;

namespace Galmelio.PM.Managers
{
    internal partial class TaskManager : BaseManager,ITaskManager
    {
        public async Task<ActionResponse> UpdateSessionAsync(ActionRequest request, dynamic obj)
        {
            // The commit below runs only when StartedLocal is set, so a transaction already held
            // by the caller is not committed here.
            using (var transaction = await request.BeginTransactionAsync())
            {
                var selectRequest = SelectRequest.FromRequest(request);
                dynamic data = obj;
                // Each payload value is turned into a string and then converted, so taskid must
                // parse as a 64-bit integer and both flags as booleans.
                var taskId = Convert.ChangeType(data["taskid"].ToString(), Type.GetType("System.Int64"));
                var isTaskStopped = Convert.ChangeType(data["istaskstopped"].ToString(), Type.GetType("System.Boolean"));
                var isResumeTask = Convert.ChangeType(data["isresumetask"].ToString(), Type.GetType("System.Boolean"));

                var select = new Select().AllColumns().From("unibasecommunications_tasks").Where("TaskId", taskId);
                var parameters = new List<Parameter>();
                parameters.Add(new Parameter("TaskId", taskId));
                // Later steps read row zero of this result, so the task must exist.
                var dataTable = await GetDataTableAsync(selectRequest, select, parameters);
                var tasks = Unibase.Core.Helpers.JsonHelper.ToJson(dataTable);

                var values = new Dictionary<string, object>();
                // Stop takes precedence: if both flags are true, only this branch runs.
                if (isTaskStopped == true)
                {
                    values.Add("Timer", Convert.ChangeType(data["timer"].ToString(), Type.GetType("System.String")));
                    values.Add("IsTaskPause", false);
                    values.Add("TimerStoppedDate", DateTime.UtcNow);
                }
                else if (isResumeTask == true)
                {
                    values.Add("Timer", Convert.ChangeType(data["timer"].ToString(), Type.GetType("System.String")));
                    values.Add("IsTaskPause", false);
                    // On resume, a pause date is written only if none is stored yet and the sent
                    // one is more than one minute after the actual start; with a start of 10:00, a
                    // pause at 10:00:30 (0.5 minutes) is skipped, while one at 10:05 is written.
                    if (tasks[0]["pausedate"] == null)
                    {
                        var pauseDate = Convert.ToDateTime(Convert.ChangeType(data["pausedate"].ToString(), Type.GetType("System.DateTime")));
                        TimeSpan difference = default(TimeSpan);
                        DateTime startDate = Convert.ToDateTime(tasks[0]["actualstartdate"]);
                        difference = pauseDate.Subtract(startDate);
                        if (difference.TotalMinutes > 1)
                        {
                            values.Add("PauseDate", Convert.ChangeType(data["pausedate"].ToString(), Type.GetType("System.DateTime")));
                        }
                    }
                }
                else
                {
                    // With neither flag set the task is being paused, and the timer, pause flag
                    // and pause date all come from the request.
                    values.Add("Timer", Convert.ChangeType(data["timer"].ToString(), Type.GetType("System.String")));
                    values.Add("IsTaskPause", true);
                    values.Add("PauseDate", Convert.ChangeType(data["pausedate"].ToString(), Type.GetType("System.DateTime")));
                }

                var options = new EntityOptions();
                options.IsIdentity = true;
                options.IsNewEntity = false;
                options.PkColumn = "TaskId";
                options.TableName = "unibasecommunications_tasks";

                // The update keys on the task id read back from the stored row, not on the
                // converted request value.
                var update = new Update(options.TableName).Values(values).Where(Exp.Eq(options.PkColumn, tasks[0]["taskid"]));
                var result = await _repository.ExecuteAsync(request, update);

                if (transaction.StartedLocal)
                    await request.CommitTransactionAsync();

                // The task is read again after the update so the response carries the stored
                // values.
                var task = await GetTaskAsync(selectRequest, tasks[0]["taskid"]);
                return ActionResponse.CreateSuccessResponse("task session updated successfully.", task.Result);
            }
        }
    }
}
