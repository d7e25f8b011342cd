/*
 * Marks a task's current session log row as paused, and optionally stopped, and records its end
 * date. It looks up a session log row for the task, then reads every row of that row's session. It
 * updates all rows carrying that session id inside a transaction and returns the reloaded session
 * log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.PM.Managers
{
    internal partial class TaskManager : BaseManager, ITaskManager
    {
        public async Task<ActionResponse> UpdateSessionLogEndDateAsync(ActionRequest request, dynamic obj)
        {
            // The commit below runs only when this call started the transaction, so an outer
            // caller's transaction is left for that caller to commit.
            using var transaction = await request.BeginTransactionAsync("UpdateSessionLogEndDateAsync");

                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                List<Dictionary<string, object>> dyObj = new List<Dictionary<string, object>>();
                // Only the first row of this result is used, so the ordering decides which session
                // is picked when a task has several log rows.
                var taskQuery = new Select()
                                  .AllColumns()
                                  .From("GalmelioPM_TaskSessionLog")
                                  .Where("TaskId", obj["TaskId"])
                                  .OrderBy("TaskId", false);
                var taskParameters = new List<Parameter>();
                taskParameters.Add(new Parameter("TaskId", obj["TaskId"]));
                List<Dictionary<string, object>> taskRows = JsonHelper.ToJson(await GetDataTableAsync(selectRequest, taskQuery, taskParameters));
                var taskSessionLog = taskRows.FirstOrDefault();
                // When the task has no log row, dyObj stays empty and the later dyObj[0] lookups
                // throw, so a session log must already exist for the task.
                if (taskSessionLog != null)
                {
                    var sessionQuery = new Select()
                                    .AllColumns()
                                    .From("GalmelioPM_TaskSessionLog")
                                    .Where("SessionId", taskSessionLog["sessionid"]);
                    var parameters = new List<Parameter>();
                    parameters.Add(new Parameter("SessionId", taskSessionLog["sessionid"]));
                    var sessionDetails = await GetDataTableAsync(selectRequest, sessionQuery, parameters);
                    dyObj = JsonHelper.ToJson(sessionDetails);
                }   
                
                Dictionary<string, object> values = new Dictionary<string, object>();

				// IsSessionStop is written only when true, and Timer only when non-empty, so
				// neither can clear an existing value.
				if (obj["IsSessionStop"])
					values.Add("IsSessionStop", true);
				if (!string.IsNullOrEmpty(obj["Timer"]))
					values.Add("Timer", obj["Timer"]);
				values.Add("EndDate", obj["EndDate"]);				
				
                // IsSessionPause is always set to true, even when the session is also being
                // stopped.
                values.Add("IsSessionPause", true);
                var options = new EntityOptions();
                options.IsIdentity = true;
                options.IsNewEntity = false;
                options.PkColumn   = "SessionId";
                options.TableName = "GalmelioPM_TaskSessionLog";

                // The filter matches on SessionId rather than the row id, so every log row in that
                // session receives the same values.
                var query = new Update(options.TableName).Values(values).Where(Exp.Eq(options.PkColumn, dyObj[0]["sessionid"]));
                var actionResponse = await _repository.ExecuteAsync(request, query);
                if (transaction.StartedLocal)
                    await request.CommitTransactionAsync("UpdateSessionLogEndDateAsync");
                // The returned log is reloaded by the row id of the first session row, after the
                // commit, so it shows the updated values.
                var response = await GetSessionLogAsync(selectRequest, Convert.ToInt64(dyObj[0]["id"]));
                return ActionResponse.CreateSuccessResponse("session log end date updated successfully.", response.Result);
        }
        }
}
