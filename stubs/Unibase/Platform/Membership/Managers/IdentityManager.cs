using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Membership.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibasecmn_userroles, unibasecmn_roles and unibasecmn_userlogins.</summary>
    public class IdentityManager : BaseManager, IIdentityManager
    {
        /// <summary>The user's roles, within the request's filter and in its sort.</summary>
        public Task<SelectResponse<List<UserRole>>> GetUserRolesAsync(SelectRequest request, long userId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(request.Filter() & Exp.Eq("userid", userId));
            if (request.Sort != null) srequest.SortBy(request.Sort);
            return GetListAsync<UserRole>(srequest);
        }

        /// <summary>The users that hold the role.</summary>
        public Task<SelectResponse<List<UserRole>>> GetUserRolesByRoleIdAsync(SelectRequest request, long roleId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("roleid", roleId));
            return GetListAsync<UserRole>(srequest);
        }

        public Task<SelectResponse<Role>> GetRoleAsync(SelectRequest request, long roleId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("roleid", roleId));
            return GetSingleAsync<Role>(srequest);
        }

        /// <summary>The tenant's role of that name.</summary>
        public Task<SelectResponse<Role>> GetRoleAsync(SelectRequest request, string roleName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("rolename", roleName));
            return GetSingleAsync<Role>(srequest);
        }

        /// <summary>Gives the user the role (a new unibasecmn_userroles row).</summary>
        public Task<ActionResponse> AddRoleToUserAsync(ActionRequest request, UserRole userRole) =>
            _repository.SaveAsync(request, new EntityOptions { IsNewEntity = true, TableName = "unibasecmn_userroles", PkColumn = "userroleid" },
                new Dictionary<string, object> { { "userid", userRole.UserId }, { "roleid", userRole.RoleId }, { "issysgenerated", userRole.IsSysGenerated }, { "__Id", 0 }, { "__IsNewEntity", true } });

        public Task<SelectResponse<Infos.User>> GetUserAsync(SelectRequest request, string unibaseId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("unibaseid", unibaseId));
            return GetSingleAsync<Infos.User>(srequest);
        }

        public Task<SelectResponse<Infos.User>> GetUserAsync(SelectRequest request, long userId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("userid", userId));
            return GetSingleAsync<Infos.User>(srequest);
        }

        /// <summary>The user can no longer sign in (loginenabled false); no unibase id names no user, as UserManager changes one.</summary>
        public Task<ActionResponse> DisableLoginAsync(ActionRequest request, string unibaseId) =>
            new Common.Managers.UserManager().UpdateUserAsync(request, unibaseId, "loginenabled", false);

        /// <summary>The user can sign in again (loginenabled true).</summary>
        public Task<ActionResponse> EnableLoginAsync(ActionRequest request, string unibaseId) =>
            new Common.Managers.UserManager().UpdateUserAsync(request, unibaseId, "loginenabled", true);

        public Task<SelectResponse<List<UserLogin>>> UserLoginsAsync(SelectRequest request, long userId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("userid", userId));
            return GetListAsync<UserLogin>(srequest);
        }
    }
}
