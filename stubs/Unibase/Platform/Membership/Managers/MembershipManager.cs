using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Infos;

namespace Unibase.Platform.Membership.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibasecmn_users.</summary>
    public class MembershipManager : BaseManager, IMembershipManager
    {
        public MembershipManager() { }
        /// <summary>The older form: a manager made with the request it works for.</summary>
        public MembershipManager(BaseRequest request) { MadeWith = request; }

        public Task<SelectResponse<User>> GetUserAsync(SelectRequest request, long userId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("userid", userId));
            return GetSingleAsync<User>(srequest);
        }

        /// <summary>The user signing in under the name (its user name or e-mail address).</summary>
        public Task<SelectResponse<User>> GetUserAsync(SelectRequest request, string userName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive("username", userName) | Exp.EqCaseInSensitive("emailaddress", userName));
            return GetSingleAsync<User>(srequest);
        }

        /// <summary>The user of the request's tenant whose e-mail address or phone number is the given text.</summary>
        public Task<SelectResponse<User>> GetUserByPhoneorMailAsync(SelectRequest request, string phoneOrMail)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter((Exp.EqCaseInSensitive("emailaddress", phoneOrMail) | Exp.Eq("phonenumber", phoneOrMail)) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetSingleAsync<User>(srequest);
        }

        /// <summary>Adds the user (key 0) or updates it; the saved user comes back.</summary>
        public async Task<ActionResponse<User>> SaveUserAsync(ActionRequest request, Requests.User user)
        {
            var values = new System.Collections.Generic.Dictionary<string, object>
            {
                ["username"] = user.UserName, ["phonenumber"] = user.PhoneNumber, ["unibaseid"] = user.UnibaseId,
                ["defaulttenantid"] = user.DefaultTenantId, ["cin"] = user.Cin, ["isrestricteduser"] = user.IsRestrictedUser
            };
            var options = new EntityOptions { TableName = "unibasecmn_users", PkColumn = "userid", Id = user.UserId, IsNewEntity = user.UserId == 0, IsIdentity = true };
            var saved = await _repository.SaveAsync(request, options, values);
            if (saved.Status != ResponseStatus.Success) return ActionResponse<User>.CreateErrorResponse(saved.Code, saved.Message);
            return (await GetUserAsync(SelectRequest.FromRequest(request), System.Convert.ToInt64(saved.PkValue))) is var read && read.Result != null
                ? ActionResponse<User>.CreateSuccessResponse("Saved", read.Result)
                : ActionResponse<User>.CreateErrorResponse("1", "User not saved");
        }
    }
}
