using System.Threading.Tasks;
using SPRL.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace SPRL.Managers
{
    /// <summary>The organizations as the SPRL loyalty points scan reads them.</summary>
    public interface IContactManager : IManager
    {
        Task<SelectResponse<Organization>> GetSprlOrgByIdAsync(SelectRequest request, long organizationId);
        SelectResponse<Organization> GetSprlOrgById(SelectRequest request, long organizationId);
    }
}
