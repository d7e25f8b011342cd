using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Reminders.Managers
{
    /// <summary>Stand-in (Unibase platform): runs the task at once and reports how it ended.</summary>
    public class ReminderManager : IReminderManager
    {
        public async Task<ActionResponse> RunUnibaseTaskAsync(ActionRequest request, string name, Func<Task> work, bool notify, long installedAppId)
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
