/*
 * Reads tasks through the Task info query and writes them through TaskEntity via the shared
 * repository. Each read method copies the caller's request with SelectRequest.FromRequest, adds
 * one equality filter named by a Task.Property member, and hands it to GetSingle or GetList.
 * SaveTask copies the request object field by field into a new entity, saves it, then calls
 * GetTask to return the row as read back through the info query.
 */
using System.Collections.Generic;
using Galmelio.Communications.Entities;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Task = Galmelio.Communications.Infos.Task;

namespace Galmelio.Communications.Managers
{
    /// <summary>
    /// The tasks of the communications module (table unibasecommunications_tasks), read through the
    /// Task info and written through TaskEntity.
    /// </summary>
    internal class TaskManager : BaseManager, ITaskManager
    {
        public SelectResponse<Task> GetTask(SelectRequest request, long TaskId)
        {
            var srequest = SelectRequest.FromRequest(request);
            // The filter name comes from the Property enum, so it must match a column the Task
            // query selects; here taskid.
            srequest.Filter(Exp.Eq(Task.Property.TaskId.ToString(), TaskId));
            return GetSingle<Task>(srequest);
        }

        /// <summary>
        /// Adds the task (TaskId 0) or changes the task of that id. The request object is left as it
        /// came, so a caller may save it again for another assignee as a new task.
        /// </summary>
        public ActionResponse<Task> SaveTask(ActionRequest request, Requests.Task obj)
        {
            // A TaskId of 0 marks the entity as new; any other value updates the row with that id.
            var entity = new TaskEntity
            {
                __Id = obj.TaskId,
                __IsNewEntity = obj.TaskId == 0,
                SeriesId = obj.SeriesId,
                Subject = obj.Subject,
                Body = obj.Body,
                Code = obj.Code,
                InstalledAppId = obj.InstalledAppId,
                FromUserId = obj.FromUserId,
                AcceptedBy = obj.AcceptedBy,
                AcceptedDate = obj.AcceptedDate,
                ClosedDate = obj.ClosedDate,
                TaskUrl = obj.TaskUrl,
                WorkflowId = obj.WorkflowId,
                TaskStatusId = obj.TaskStatusId,
                RuleId = obj.RuleId,
                ParentTaskId = obj.ParentTaskId,
                MaxResTime = obj.MaxResTime,
                AssignedRoles = obj.AssignedRoles,
                AssignedUsers = obj.AssignedUsers,
                RejectStageId = obj.RejectStageId,
                ApproveStageId = obj.ApproveStageId,
                DelayTime = obj.DelayTime,
                RuleActionId = obj.RuleActionId,
                RefId = obj.RefId,
                RefGuid = obj.RefGuid,
                AccessTypeId = obj.AccessTypeId,
                StageId = obj.StageId,
                StageUpdatedDate = obj.StageUpdatedDate,
                ReasonId = obj.ReasonId,
                Remarks = obj.Remarks,
                AssignedTo = obj.AssignedTo,
                ExecutedActionId = obj.ExecutedActionId,
                StartDate = obj.StartDate,
                Points = obj.Points,
                Followers = obj.Followers,
                AlertTime = obj.AlertTime,
                PriorityId = obj.PriorityId,
                Duration = obj.Duration,
                ActualDuration = obj.ActualDuration,
                TaskTypeId = obj.TaskTypeId,
                TaskType = obj.TaskType,
                DueDate = obj.DueDate,
                IsReopened = obj.IsReopened,
                ApprovalFormId = obj.ApprovalFormId,
                ApprovalFormPkId = obj.ApprovalFormPkId,
                RejectFormId = obj.RejectFormId,
                RejectFormPkId = obj.RejectFormPkId,
                ConfirmKeyText = obj.ConfirmKeyText,
                RejectKeyText = obj.RejectKeyText,
                ParentRefGuid = obj.ParentRefGuid,
                ActualStartDate = obj.ActualStartDate,
                ActualEndDate = obj.ActualEndDate
            };
            var saved = _repository.Save<TaskEntity>(request, entity);
            // On a failed save the error code and message are passed through, and no read-back is
            // attempted.
            if (saved.Status != ResponseStatus.Success)
            {
                return ActionResponse<Task>.CreateErrorResponse(saved.Code, saved.Message);
            }
            // The read uses the entity's __Id as it stands after the save. Because the Task query
            // inner-joins the creating user, a row whose createdby has no user row is not found
            // here.
            var info = GetTask(SelectRequest.FromRequest(request), entity.__Id);
            var response = ActionResponse<Task>.CreateSuccessResponse("Task saved successfully", info.Result);
            // PkValue is taken from the entity, not from the read-back, so it is set even when the
            // read-back finds nothing.
            response.PkValue = entity.__Id;
            return response;
        }

        public SelectResponse<List<Task>> GetTasksByExecutionActionId(SelectRequest request, string ExecutionActionId)
        {
            var srequest = SelectRequest.FromRequest(request);
            // ExecutedActionId is compared as a string, so "5" and "05" are different values.
            srequest.Filter(Exp.Eq(Task.Property.ExecutedActionId.ToString(), ExecutionActionId));
            return GetList<Task>(srequest);
        }

        public SelectResponse<List<Task>> GetTasks(SelectRequest request, string RefId)
        {
            var srequest = SelectRequest.FromRequest(request);
            // Matches tasks on RefId alone. An empty or unmatched RefId gives whatever GetList
            // returns for no rows.
            srequest.Filter(Exp.Eq(Task.Property.RefId.ToString(), RefId));
            return GetList<Task>(srequest);
        }
    }
}
