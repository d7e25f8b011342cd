/*
 * Runs before a task's stage changes. It looks up the old and new stage records and the task,
 * found by its version guid, then writes date fields straight to the tasks table with the
 * inherited repository. A move from a Planning stage to a Started stage stamps the actual start
 * date. A move to a Confirmed stage stamps the end and closed dates and may flag the task overdue.
 * Planning to Confirmed also back-dates the start by the task's duration. A move to Started from
 * NotStarted or InProgress returns an error response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.PM.Managers;
using Galmelio.PM.Infos;

namespace Galmelio.PM.Providers.ActionProviders
{
    using Data = Unibase.Data;
    public class TaskStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
		public string ControllerClass
        {
            get { return "Galmelio.PM.Objects.Providers.ActionProviders.TaskStageChangeActionProvider"; }
        }

        public string FormActionName
        {
            get { return "TaskStageChange"; }
        }

        public string Description
        {
            get { return "To generate Date in Task when stage changed to confirm"; }
        }

        public int ActionType
        {
            // Registered as a pre-action, so the work happens in OnChangingAsync rather than
            // OnChangedAsync.
            get { return (int)ActionTypes.PreAction; }
        }

        public UniqueKey UniqueId => Resources.Actions.TaskStageChange;

        /// <summary>
        /// The post-change hook does nothing: Task.Delay(0) only gives the async method something
        /// to await, and it returns null instead of a response.
        /// </summary>
        async Task<ActionResponse> IDocPropertyActionProvider.OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await System.Threading.Tasks.Task.Delay(0);
            return null;
        }

        async Task<ActionResponse> IDocPropertyActionProvider.OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;
            ITaskManager taskManager = DependencyConfig.Resolve<ITaskManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            var srequest = SelectRequest.FromRequest(request);
            var newStageInfo = await stageManager.GetStageAsync(srequest, NewId);
            // Stays NotStarted when the new stage lookup yields no result, so none of the Started
            // or Confirmed branches below fire.
            int stagestatus = (int)Data.StageStatuses.NotStarted;

            var taskinfo = await taskManager.GetTaskByVersionGuidAsync(srequest, Versionguid.ToString());
            var oldStageInfo = await stageManager.GetStageAsync(srequest, OldId);

            if (newStageInfo.Result != null)
            {
                stagestatus = newStageInfo.Result.RefStatusId;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // This one UTC instant feeds the overdue check and both end dates, so ActualEndDate
            // and ClosedDate are always equal.
            DateTime currentindianTime = DateTime.UtcNow;
            // This update runs before the rejection check below. It cannot clash with that check,
            // because the two tests need different old statuses.
            if (stagestatus == (int)Data.StageStatuses.Started && oldStageInfo.Result.RefStatusId == (int)Data.StageStatuses.Planning)
            {
                var taskUpdate = new Unibase.Data.Sql.Update("unibasecommunications_tasks");
                parameters = new Dictionary<string, object>();
                parameters.Add("ActualStartDate", DateTime.UtcNow);
                taskUpdate.Values(parameters).Where(Exp.Eq("taskid", taskinfo.Result.TaskId));
                var taskUpdateResponse = await _repository.ExecuteAsync(request, taskUpdate);
            }

            // Only NotStarted or InProgress as the old status is rejected here. Started reached
            // from any other old status passes.
            if(stagestatus == (int)Data.StageStatuses.Started && ( oldStageInfo.Result.RefStatusId == (int)Data.StageStatuses.NotStarted || oldStageInfo.Result.RefStatusId == (int)Data.StageStatuses.InProgress))
            {
                return ActionResponse.CreateErrorResponse("4", "Invalid Operation.");
            }

            // Applies whatever the old stage was. The overdue flag is set only when now is
            // strictly later than DueDate; otherwise isoverdue is left as stored.
            if (stagestatus == (int)Data.StageStatuses.Confirmed)
            {
                var taskUpdate = new Unibase.Data.Sql.Update("unibasecommunications_tasks");
                parameters = new Dictionary<string, object>();
                if (currentindianTime > taskinfo.Result.DueDate)
                {
                    parameters.Add("isoverdue", true);
                }
                parameters.Add("ActualEndDate", currentindianTime);
                parameters.Add("ClosedDate", currentindianTime);
                taskUpdate.Values(parameters).Where(Exp.Eq("taskid", taskinfo.Result.TaskId));
                var taskUpdateResponse = await _repository.ExecuteAsync(request, taskUpdate);
            }

            // Runs after the Confirmed update, so a Planning-to-Confirmed move issues two separate
            // updates. Duration is subtracted as minutes: a Duration of 90 at 12:00 UTC gives an
            // ActualStartDate of 10:30.
            if (oldStageInfo.Result.RefStatusId == (int)Data.StageStatuses.Planning && stagestatus == (int)Data.StageStatuses.Confirmed)
            {
                decimal alertime = taskinfo.Result.Duration;
                DateTime actualstartdate = DateTime.UtcNow.AddMinutes(-Convert.ToInt32(alertime));
                var taskUpdate = new Unibase.Data.Sql.Update("unibasecommunications_tasks");
                parameters = new Dictionary<string, object>();
                parameters.Add("ActualStartDate", actualstartdate);
                taskUpdate.Values(parameters).Where(Exp.Eq("taskid", taskinfo.Result.TaskId));
                var taskUpdateResponse = await _repository.ExecuteAsync(request, taskUpdate);
            }
            // Returned for every change not rejected above, including when no update ran; the
            // update responses are not inspected.
            return ActionResponse.CreateSuccessResponse("Success");
        }
    }
}
