using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Membership.Infos;

namespace Unibase.Platform.Membership.Managers
{
    /// <summary>Stand-in (Unibase platform): the platform's users.</summary>
    public interface IMembershipManager
    {
        Task<SelectResponse<User>> GetUserAsync(SelectRequest request, long userId);
        Task<SelectResponse<User>> GetUserAsync(SelectRequest request, string userName);
        Task<SelectResponse<User>> GetUserByPhoneorMailAsync(SelectRequest request, string phoneOrMail);
        Task<ActionResponse<User>> SaveUserAsync(ActionRequest request, Requests.User user);
    }
}
