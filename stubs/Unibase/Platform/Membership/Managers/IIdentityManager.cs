using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Membership.Managers
{
    /// <summary>Stand-in (Unibase platform): users' roles and sign-ins.</summary>
    public interface IIdentityManager
    {
        Task<SelectResponse<List<UserRole>>> GetUserRolesAsync(SelectRequest request, long userId);
        Task<SelectResponse<List<UserRole>>> GetUserRolesByRoleIdAsync(SelectRequest request, long roleId);
        Task<SelectResponse<Role>> GetRoleAsync(SelectRequest request, long roleId);
        Task<SelectResponse<Role>> GetRoleAsync(SelectRequest request, string roleName);
        Task<ActionResponse> AddRoleToUserAsync(ActionRequest request, UserRole userRole);
        Task<SelectResponse<List<UserLogin>>> UserLoginsAsync(SelectRequest request, long userId);
        Task<SelectResponse<Infos.User>> GetUserAsync(SelectRequest request, string unibaseId);
        Task<SelectResponse<Infos.User>> GetUserAsync(SelectRequest request, long userId);
        Task<ActionResponse> DisableLoginAsync(ActionRequest request, string unibaseId);
        Task<ActionResponse> EnableLoginAsync(ActionRequest request, string unibaseId);
    }
}
