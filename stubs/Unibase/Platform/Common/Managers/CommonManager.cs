using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Common.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_connectedtenants.</summary>
    public class CommonManager : BaseManager, ICommonManager
    {
        /// <summary>The tenant's connection to its parent tenant; Result is null for a tenant of its own.</summary>
        public Task<SelectResponse<ConnectedTenant>> GetConnectedTenantAsync(SelectRequest request, long tenantId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tenantid", tenantId));
            return GetSingleAsync<ConnectedTenant>(srequest);
        }
    }
}
