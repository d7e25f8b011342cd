using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;

namespace Unibase.Platform.Managers
{
    /// <summary>Stand-in (Unibase platform): reads a tenant from unibase_tenants.</summary>
    public class TenancyManager : BaseManager, ITenancyManager
    {
        public async Task<SelectResponse<Tenant>> GetTenantAsync(SelectRequest request, long tenantId)
        {
            var table = await Db.TableAsync(request.Connection, "SELECT * FROM unibase_tenants WHERE tenantid = @tenantid",
                new List<Parameter> { new Parameter("tenantid", tenantId) });
            return new SelectResponse<Tenant> { Result = table.Rows.Count == 0 ? null : RowMapper.Map<Tenant>(table.Rows[0]), TotalRecords = table.Rows.Count };
        }
    }
}
