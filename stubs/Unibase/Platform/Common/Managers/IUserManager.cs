using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Managers
{
    /// <summary>Stand-in (Unibase platform): the platform's users and their sessions.</summary>
    public interface IUserManager
    {
        Task<SelectResponse<Infos.UserDetails>> GetUserByPhoneorMailAsync(SelectRequest request, string phoneNumber, string emailAddress);
        Task<SelectResponse<Infos.UserDetails>> GetUserByEmailAsync(SelectRequest request, string emailAddress);
        Task<ActionResponse<Requests.Otp>> SaveUserOtpAsync(ActionRequest request, Requests.Otp otp);
        Task<SelectResponse<Requests.Otp>> GetOtpAsync(SelectRequest request, long otpId);
        Task<AppIdentity> ReGenerateIdentityAsync(string sessionId);
        Task<AppIdentity> GenerateAdminAuthenticationAsync(long tenantId);
        Task<ActionResponse> ChangeUserEmailLoginAsync(ActionRequest request, string unibaseId, string emailAddress);
        Task<ActionResponse> ChangeUserPhoneNumberLoginAsync(ActionRequest request, string unibaseId, string phoneNumber);
        Task<ActionResponse> DeleteUserAsync(ActionRequest request, string unibaseId);
        Task<ActionResponse> EnableUserLockAsync(ActionRequest request, string unibaseId);
        Task<SelectResponse<Membership.Infos.User>> GetUserAsync(SelectRequest request, string unibaseId);
        /// <summary>A session of the user (by unibase id) in the tenant; null for an unknown user.</summary>
        Task<AppIdentity> GenerateSessionAsync(string unibaseId, long tenantId);
        Task<ActionResponse> SaveUserAsync(ActionRequest request, Requests.User user);

        /// <summary>The older form: the user of the login name (unibasecmn_users.username, any case); Data is
        /// null when there is none.</summary>
        async Task<SelectResponse<Membership.Infos.User>> GetUserByLoginNameAsync(string loginName)
        {
            var rows = await Unibase.Data.Db.TableAsync(null, "SELECT userid, username, unibaseid, emailaddress FROM unibasecmn_users WHERE lower(username) = lower(@username) ORDER BY userid LIMIT 1",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("username", loginName) });
            if (rows.Rows.Count == 0) return new SelectResponse<Membership.Infos.User>();
            var r = rows.Rows[0];
            return new SelectResponse<Membership.Infos.User> { Result = new Membership.Infos.User { UserId = System.Convert.ToInt64(r["userid"]), UserName = r["username"] as string, UnibaseId = r["unibaseid"] as string, EmailAddress = r["emailaddress"] as string } };
        }

        /// <summary>The older form: the setting of the type a record (a location) carries (unibase_settings,
        /// refguid the record's id); null when it has none.</summary>
        string GetSettingValue(SettingTypes type, long? refId) =>
            Unibase.Data.Db.ScalarAsync(null, "SELECT settingvalue FROM unibase_settings WHERE lower(settingname) = lower(@settingname) AND refguid = @refguid AND coalesce(statusid, 1) = 1 ORDER BY settingid DESC LIMIT 1",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("settingname", type.ToString()), new Unibase.Data.Parameter("refguid", System.Convert.ToString(refId)) }).GetAwaiter().GetResult() as string;
    }
}
