/*
 * Brings the stored task list in line with the incoming records: each incoming task is inserted if
 * its Id is not yet stored (with one "Assignee" row per assigned user) or updated if it is, and
 * stored tasks missing from the input are deleted. The current tasks are read first through one
 * transaction, and the matching, inserts and updates run against that snapshot. Deletes go through
 * a second transaction. The first transaction is completed before the second.
 */
namespace Galmelio.PM.Managers
{
    using Microsoft.Data.SqlClient;
    using Galmelio.CRM.Data;
    using Galmelio.PM.Data;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Linq;
    using System.Threading.Tasks;
    using Unibase.Data;
    using Unibase.Data.Sql;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;
    using Unibase.Platform.Objects;
    using Unibase.Utilities;
    using System.Data.SqlClient;
    using System.Data.Common;

    internal partial class TaskManager : BaseManager, ITaskManager
    {
        public async Task<ActionResponse> UpdateTaskList(ActionRequest request)
        {
            var response = new ActionResponse();
            // With no records, an empty response comes back before any transaction is opened or
            // any task is read.
            if (request.Records.Length == 0) return response;
            using RequestTransaction transaction = new(request);
            using RequestTransaction transaction1 = new(request);
            var sr = new SelectRequest(request.ProgramName, "UpdateTaskList")
            {
                KeyValues = request.KeyValues,
                Columns = new List<TaskField>
                { TaskField.Id, TaskField.Name,
                TaskField.CompletedOn,
                TaskField.CreatedOn,
                TaskField.CreatedByName,
                TaskField.DueDate,
                TaskField.StartDate,
                TaskField.ListName,
                TaskField.StoryPoints }
            };
            // The tasks matching the request's key values are loaded once, and the later insert,
            // update and delete choices are all made against this snapshot.
            var srp = await transaction.Service.TaskDataService.SelectRecords(sr);
            List<Dictionary<string, object>> taskList = (List<Dictionary<string, object>>)srp.Data;
            foreach (IDictionary<string, object> task in request.Records)
            {
                var obj = new ExpandoObject();
                var assignment = new Dictionary<string, object>();
                // Ids are compared as strings on both sides, so a numeric Id and its text form
                // count as the same task.
                var existing = taskList.Where(x => x[TaskField.Id.ToString()].ToString() == task[TaskField.Id.ToString()].ToString()).FirstOrDefault();
                if (existing == null)
                {
                    await InsertEntity(transaction.Request, EntityNames.TaskEntity, task, ProgramFeature.UpdateTask);
                    //INSERT ASSIGNMENT
                    if (task.ContainsKey(TaskField.AssignedToUsers.ToString()) && task[LetterCaseFormatter.GetInputFormat(TaskField.AssignedToUsers.ToString())] != null)
                    {
                        // The assigned users are expected as a list of dictionaries, each carrying
                        // a user Id.
                        object assignee = task[LetterCaseFormatter.GetInputFormat(TaskField.AssignedToUsers.ToString())];
                        foreach (var u in (IList<object>)assignee)
                        {
                            var assin = (IDictionary<string, object>)u;
                            ((IDictionary<string, object>)obj)[UserField.Id.ToString()] = assin[UserField.Id.ToString()];
                            ((IDictionary<string, object>)obj)[TaskField.Id.ToString()] = task[TaskField.Id.ToString()];
                            // The one assignment dictionary is overwritten on each pass and
                            // inserted right away, so each user gets its own assignment row tying
                            // that user to the new task.
                            assignment[AssignmentField.UserId.ToString()] = assin[UserField.Id.ToString()];
                            assignment[AssignmentField.TaskId.ToString()] = task[TaskField.Id.ToString()];
                            assignment[AssignmentField.AssignmentType.ToString()] = "Assignee";
                            await InsertEntity(transaction.Request, EntityNames.TaskAssignmentEntity, assignment, ProgramFeature.UpdateTask);
                        }

                    }

                }
                else
                {
                    var entityOptions = new EntityOptions();
                    var updateBuilder = new Update(Entity.Task).Values(task).Where(TaskField.Id.ToString(), task[TaskField.Id.ToString()]);
                    // The response is replaced on each update, so the method returns the result of
                    // the last updated task; inserts and deletes leave it unchanged.
                    response = await UpdateEntity(transaction.Request, updateBuilder, entityOptions, Entity.Task);
                }

            }
            var list = new List<string>();
            foreach (IDictionary<string, object> task in request.Records)
            {
                list.Add(task[TaskField.Id.ToString()].ToString());
            }
            // Stored tasks whose Id is not among the incoming records are picked out for deletion.
            // For example, stored Ids 1, 2, 3 and incoming 2, 4 give 4 inserted, 2 updated, and 1
            // and 3 deleted.
            var subList = taskList.Where(x => !(list.Contains(x[TaskField.Id.ToString()].ToString()))).ToList();

            foreach (Dictionary<string, object> task in subList)
            {
                var delRequest = new DeleteRequest
                {
                    ProgramName = ProgramName.Task
                };
                delRequest.Keys = new Dictionary<string, object>();
                // Each delete is keyed only by the task Id, one request per task.
                delRequest.Keys.Add(TaskField.Id.ToString(), task[TaskField.Id.ToString()]);
                await transaction1.Service.TaskDataService.DeleteRecords(delRequest);
            }

            // The insert and update transaction is completed first, then the delete transaction.
            await transaction.CompleteAsync();
            await transaction1.CompleteAsync();
            return response;
        }
    }
}
