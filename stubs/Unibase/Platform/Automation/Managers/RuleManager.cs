using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Automation.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Automation.Managers
{
    /// <summary>Stand-in (Unibase platform): records an executed step and how many items it
    /// produced (table unibase_executedruleactions, one row a step).</summary>
    public class RuleManager : BaseManager, IRuleManager
    {
        public async Task<ActionResponse> _SaveExecutedRuleActionAsync(ActionRequest request, ExecuteAction obj)
        {
            try
            {
                var parameters = new List<Parameter>
                {
                    new Parameter("@executeactionid", obj.ExecuteActionId),
                    new Parameter("@actiontypename", obj.ActionTypeName),
                    new Parameter("@remindercount", obj.ReminderCount),
                    new Parameter("@tenantid", request.Identity?.TenantId ?? 0)
                };
                await Db.ExecuteAsync(request.Connection,
                    "INSERT INTO unibase_executedruleactions (executeactionid, actiontypename, remindercount, tenantid, createddate) " +
                    "VALUES (@executeactionid, @actiontypename, @remindercount, @tenantid, now()) " +
                    "ON CONFLICT (executeactionid) DO UPDATE SET actiontypename = EXCLUDED.actiontypename, remindercount = EXCLUDED.remindercount", parameters);
                return ActionResponse.CreateSuccessResponse("Saved", obj.ReminderCount);
            }
            catch (System.Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
