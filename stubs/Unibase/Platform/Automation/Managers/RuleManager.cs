/*
 * Stands in for the platform's rule manager by running SQL directly over request.Connection. It
 * upserts one executed-step row keyed by executeactionid and reads a rule or rule provider by id.
 * It runs an external report's stored query with the record's guid bound as @refguid and inserts
 * error-log rows. Both save methods turn a caught exception into an error response with code "1".
 */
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
                // A second save with the same executeactionid overwrites the type name and count
                // but keeps the first createddate.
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

        public Task<SelectResponse<Infos.Rule>> GetRuleAsync(SelectRequest request, long ruleId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Unibase.Data.Expressions.Exp.Eq("ruleid", ruleId));
            return GetSingleAsync<Infos.Rule>(srequest);
        }

        public SelectResponse<Infos.Rule> GetRule(SelectRequest request, long ruleId) => GetRuleAsync(request, ruleId).GetAwaiter().GetResult();

        public Task<SelectResponse<Infos.RuleProvider>> GetRuleProviderAsync(SelectRequest request, long ruleProviderId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Unibase.Data.Expressions.Exp.Eq("ruleproviderid", ruleProviderId));
            return GetSingleAsync<Infos.RuleProvider>(srequest);
        }

        public SelectResponse<Infos.RuleProvider> GetRuleProvider(SelectRequest request, long ruleProviderId) => GetRuleProviderAsync(request, ruleProviderId).GetAwaiter().GetResult();

        /// <summary>Stand-in: runs the external report's stored query (table unibase_externalreports),
        /// which names the record's version guid as @refguid; an unknown report gives an empty table.</summary>
        public async Task<System.Data.DataTable> GetExternalReportAsync(SelectRequest request, string refGuid, long externalReportId)
        {
            var query = await Db.ScalarAsync(request.Connection, "SELECT query FROM unibase_externalreports WHERE externalreportid = @externalreportid",
                new List<Parameter> { new Parameter("@externalreportid", externalReportId) });
            if (query == null || query is System.DBNull) return new System.Data.DataTable();
            return await Db.TableAsync(request.Connection, query.ToString(), new List<Parameter> { new Parameter("@refguid", refGuid) });
        }

        /// <summary>Stand-in: writes one row of the error log (table unibase_errorlogs): the message,
        /// where it came from (source), a reference and its id, and the data serialized as JSON.</summary>
        public async Task<ActionResponse> SaveErrorLogAsync(ActionRequest request, object data, string message, string source, string reference, long referenceId)
        {
            try
            {
                var parameters = new List<Parameter>
                {
                    new Parameter("@message", message),
                    new Parameter("@source", source),
                    new Parameter("@reference", reference),
                    new Parameter("@referenceid", referenceId),
                    new Parameter("@data", data == null ? null : System.Text.Json.JsonSerializer.Serialize(data)),
                    new Parameter("@createdby", request.Identity?.UserId ?? 0),
                    new Parameter("@tenantid", request.Identity?.TenantId ?? 0)
                };
                var id = await Db.ScalarAsync(request.Connection,
                    "INSERT INTO unibase_errorlogs (message, source, reference, referenceid, data, createdby, tenantid, createddate) " +
                    "VALUES (@message, @source, @reference, @referenceid, @data, @createdby, @tenantid, now()) RETURNING errorlogid", parameters);
                return ActionResponse.CreateSuccessResponse("Saved", id);
            }
            catch (System.Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
