using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;

namespace Unibase.Platform.Managers
{
    /// <summary>Stand-in (Unibase platform): writes audit records to unibase_auditprocess.</summary>
    public class AuditManager : BaseManager, IAuditManager
    {
        public async Task<ActionResponse> SaveAuditObjectAsync(ActionRequest request, AuditProcess audit)
        {
            var id = await Db.ScalarAsync(request.Connection,
                "INSERT INTO unibase_auditprocess (oldentity, newentity, tablename, transactionid, authtoken, refguid, refid, syncstatusid, createdby, createddate, tenantid) " +
                "VALUES (@oldentity, @newentity, @tablename, @transactionid, @authtoken, @refguid, @refid, @syncstatusid, @createdby, now(), @tenantid) RETURNING auditprocessid",
                new List<Parameter>
                {
                    new Parameter("oldentity", audit.OldEntity), new Parameter("newentity", audit.NewEntity),
                    new Parameter("tablename", audit.TableName), new Parameter("transactionid", audit.TransactionId),
                    new Parameter("authtoken", audit.AuthToken), new Parameter("refguid", audit.RefGuId),
                    new Parameter("refid", audit.RefId), new Parameter("syncstatusid", audit.SyncStatusId),
                    new Parameter("createdby", request.Identity?.UserId ?? 0), new Parameter("tenantid", request.Identity?.TenantId ?? 0)
                });
            audit.AuditProcessId = System.Convert.ToInt64(id);
            return ActionResponse.CreateSuccessResponse("Audit Saved", audit.AuditProcessId);
        }
    }
}
