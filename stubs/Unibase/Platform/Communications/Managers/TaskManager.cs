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
    }
}
