using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Reminders.Managers
{
    /// <summary>Stand-in (Unibase platform): runs work as a platform task of an installed app.</summary>
    public interface IReminderManager
    {
        /// <summary>How many reminders (or, with isTask, tasks) an executed automation step made.</summary>
        /// <summary>Stores the reminder for its user.</summary>
        Task<ActionResponse> SendReminderAsync(ActionRequest request, Unibase.Platform.Reminders.Requests.Reminder reminder);
        Task<long> GetReminderCountAsync(SelectRequest request, string executedActionId, bool isTask);
        Task<ActionResponse> RunUnibaseTaskAsync(ActionRequest request, string name, Func<Task> work, bool notify = false, long installedAppId = 0);
        /// <summary>A task whose work is any task (one that gives a result too); the result is not kept.</summary>
        Task<ActionResponse> RunUnibaseTaskAsync<T>(ActionRequest request, string name, Func<T> work, bool notify = false, long installedAppId = 0) where T : Task;
        Task<ActionResponse> RunUnibaseTaskAsync<T>(ActionRequest request, string name, Func<T> work, bool notify, long installedAppId, long refId) where T : Task;
        /// <summary>The older, synchronous form: work that gives its result at once.</summary>
        ActionResponse RunUnibaseTask<T>(ActionRequest request, string name, Func<T> work, bool notify = false, long installedAppId = 0);
    }
}
