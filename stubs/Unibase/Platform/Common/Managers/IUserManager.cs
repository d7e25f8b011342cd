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
    }
}
