using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Reminders.Managers
{
    /// <summary>Stand-in (Unibase platform): runs the task (after the starting request's transaction commits) and reports how it ended.</summary>
    public class ReminderManager : IReminderManager
    {
        public Task<ActionResponse> RunUnibaseTaskAsync<T>(ActionRequest request, string name, Func<T> work, bool notify, long installedAppId, long refId) where T : Task =>
            RunUnibaseTaskAsync(request, name, work, notify, installedAppId);

        public async Task<ActionResponse> SendReminderAsync(ActionRequest request, Unibase.Platform.Reminders.Requests.Reminder reminder)
        {
            var options = new EntityOptions { TableName = "unibase_reminders", PkColumn = "reminderid", IsNewEntity = true, IsIdentity = true };
            var values = new System.Collections.Generic.Dictionary<string, object>
            {
                { "subject", reminder.Subject }, { "message", reminder.Message }, { "reminderurl", reminder.ReminderUrl },
                { "urltype", reminder.UrlType }, { "touserid", reminder.ToUserId }, { "fromuserid", reminder.FromUserId },
                { "remindertypeid", reminder.ReminderTypeId }, { "reminderdate", reminder.ReminderDate }
            };
            return await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, options, values);
        }

        public async Task<long> GetReminderCountAsync(SelectRequest request, string executedActionId, bool isTask)
        {
            var sql = "SELECT count(*) FROM " + (isTask ? "unibasecommunications_tasks" : "unibase_reminders") + " WHERE executedactionid = @executedactionid";
            var value = await Unibase.Data.Db.ScalarAsync(request.Connection, sql, new[] { new Unibase.Data.Parameter("@executedactionid", executedActionId) });
            return System.Convert.ToInt64(value);
        }

        public Task<ActionResponse> RunUnibaseTaskAsync<T>(ActionRequest request, string name, Func<T> work, bool notify = false, long installedAppId = 0) where T : Task =>
            RunUnibaseTaskAsync(request, name, (Func<Task>)(() => work()), notify, installedAppId);

        public ActionResponse RunUnibaseTask<T>(ActionRequest request, string name, Func<T> work, bool notify = false, long installedAppId = 0)
        {
            try
            {
                work();
                return ActionResponse.CreateSuccessResponse(name + " completed");
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", name + " failed: " + ex.Message);
            }
        }

        /// <summary>A task runs on its own, as the platform's tasks do: after the transaction of the request that starts
        /// it commits (so it waits on none of that transaction's rows, and a rollback drops it), at once when none is open.</summary>
        public async Task<ActionResponse> RunUnibaseTaskAsync(ActionRequest request, string name, Func<Task> work, bool notify = false, long installedAppId = 0)
        {
            if (request?.Session != null && request.Session.InTransaction)
            {
                request.Session.AfterCommit(() => RunAsync(name, work));
                return ActionResponse.CreateSuccessResponse(name + " started");
            }
            return await RunAsync(name, work);
        }

        private static async Task<ActionResponse> RunAsync(string name, Func<Task> work)
        {
            try
            {
                await work();
                return ActionResponse.CreateSuccessResponse(name + " completed");
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", name + " failed: " + ex.Message);
            }
        }
    }
}
