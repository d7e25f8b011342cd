using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Communications.Managers
{
    /// <summary>Stand-in (Unibase platform): the workflow tasks of records.</summary>
    public interface ITaskManager
    {
        /// <summary>The tasks linked to a record by its version guid (RefGuid).</summary>
        Task<SelectResponse<List<Infos.Task>>> GetTasksByRefGuidAsync(SelectRequest request, string refGuid);

        /// <summary>Adds the task (TaskId 0) or changes the task of that id; the response holds the saved task.</summary>
        Task<ActionResponse<Infos.Task>> SaveTaskAsync(ActionRequest request, Requests.Task task);
    }
}
