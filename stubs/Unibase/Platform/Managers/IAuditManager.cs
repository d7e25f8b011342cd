using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Managers
{
    /// <summary>Stand-in (Unibase platform): keeps audit records of changed entities.</summary>
    public interface IAuditManager
    {
        Task<ActionResponse> SaveAuditObjectAsync(ActionRequest request, AuditProcess audit);
    }
}
