using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Communications.Managers
{
    /// <summary>Stand-in (Unibase platform): reads the tenant's rows of unibasecommunications_tasks.</summary>
    public class TaskManager : BaseManager, ITaskManager
    {
        public Task<SelectResponse<List<Infos.Task>>> GetTasksByRefGuidAsync(SelectRequest request, string refGuid)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("t.refguid", refGuid) & Exp.Eq("t.tenantid", request.Identity.TenantId));
            return GetListAsync<Infos.Task>(srequest);
        }

        public async Task<ActionResponse<Infos.Task>> SaveTaskAsync(ActionRequest request, Requests.Task task)
        {
            var values = new List<Unibase.Data.Parameter>
            {
                new Unibase.Data.Parameter("subject", task.Subject), new Unibase.Data.Parameter("body", task.Body),
                new Unibase.Data.Parameter("assignedto", task.AssignedTo), new Unibase.Data.Parameter("fromuserid", task.FromUserId),
                new Unibase.Data.Parameter("taskstatusid", task.TaskStatusId), new Unibase.Data.Parameter("ruleactionid", task.RuleActionId),
                new Unibase.Data.Parameter("executedactionid", task.ExecutedActionId), new Unibase.Data.Parameter("refid", task.RefId),
                new Unibase.Data.Parameter("refguid", task.RefGuid), new Unibase.Data.Parameter("parentrefguid", task.ParentRefGuid),
                new Unibase.Data.Parameter("startdate", (object)task.StartDate ?? System.DBNull.Value),
                new Unibase.Data.Parameter("actualstartdate", (object)task.ActualStartDate ?? System.DBNull.Value),
                new Unibase.Data.Parameter("actualenddate", (object)task.ActualEndDate ?? System.DBNull.Value),
                new Unibase.Data.Parameter("accesstypeid", task.AccessTypeId), new Unibase.Data.Parameter("stageid", task.StageId),
                new Unibase.Data.Parameter("installedappid", task.InstalledAppId), new Unibase.Data.Parameter("alerttime", task.AlertTime),
                new Unibase.Data.Parameter("priorityid", task.PriorityId), new Unibase.Data.Parameter("duration", task.Duration.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new Unibase.Data.Parameter("userid", request.Identity.UserId), new Unibase.Data.Parameter("tenantid", request.Identity.TenantId),
                new Unibase.Data.Parameter("taskid", task.TaskId)
            };
            const string columns = "subject = @subject, body = @body, assignedto = @assignedto, fromuserid = @fromuserid, taskstatusid = @taskstatusid, " +
                "ruleactionid = @ruleactionid, executedactionid = @executedactionid, refid = @refid, refguid = @refguid, parentrefguid = @parentrefguid, " +
                "startdate = @startdate, actualstartdate = @actualstartdate, actualenddate = @actualenddate, accesstypeid = @accesstypeid, stageid = @stageid, " +
                "installedappid = @installedappid, alerttime = @alerttime, priorityid = @priorityid, duration = @duration";
            string sql = task.TaskId > 0
                ? "UPDATE unibasecommunications_tasks SET " + columns + ", lastupdatedby = @userid, lastupdateddate = now() WHERE taskid = @taskid AND tenantid = @tenantid RETURNING taskid"
                : "INSERT INTO unibasecommunications_tasks (subject, body, assignedto, fromuserid, taskstatusid, ruleactionid, executedactionid, refid, refguid, parentrefguid, " +
                  "startdate, actualstartdate, actualenddate, accesstypeid, stageid, installedappid, alerttime, priorityid, duration, createdby, createddate, lastupdatedby, lastupdateddate, tenantid, versionguid) " +
                  "VALUES (@subject, @body, @assignedto, @fromuserid, @taskstatusid, @ruleactionid, @executedactionid, @refid, @refguid, @parentrefguid, " +
                  "@startdate, @actualstartdate, @actualenddate, @accesstypeid, @stageid, @installedappid, @alerttime, @priorityid, @duration, @userid, now(), @userid, now(), @tenantid, gen_random_uuid()::text) RETURNING taskid";
            var id = await Unibase.Data.Db.ScalarAsync(request.Connection, sql, values);
            if (id == null) return ActionResponse<Infos.Task>.CreateErrorResponse("1", "Task not found");
            var saved = new Infos.Task { TaskId = System.Convert.ToInt64(id), Subject = task.Subject, InstalledAppId = task.InstalledAppId, RefId = task.RefId,
                RefGuid = task.RefGuid, StageId = task.StageId, StartDate = task.StartDate, AssignedTo = task.AssignedTo };
            return ActionResponse<Infos.Task>.CreateSuccessResponse("Task Saved", saved);
        }
    }
}
