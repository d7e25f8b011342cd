/*
 * Contract for task data: fetch one task by id, list tasks by executed-action id or by reference
 * id, and save a task. Results use the Infos.Task model through the Task alias.
 */
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform;
using System.Reflection.Metadata;
using Galmelio.Communications.Entities;
using Galmelio.Communications.Infos;
using System.Net.Http.Headers;
using System.Dynamic;
using Task = Galmelio.Communications.Infos.Task;
namespace Galmelio.Communications.Managers
{
    public interface ITaskManager: IManager
    {
        SelectResponse<Task> GetTask(SelectRequest request, long TaskId);
        /// <summary>
        /// Takes a Requests.Task as input, a different type from the Task alias, while the response
        /// carries the Infos.Task model.
        /// </summary>
        ActionResponse<Task> SaveTask(ActionRequest request, Requests.Task obj);
        SelectResponse<List<Task>>GetTasksByExecutionActionId(SelectRequest request, string ExecutionActionId);
        SelectResponse<List<Task>>GetTasks(SelectRequest request, string RefId);
    }
}
