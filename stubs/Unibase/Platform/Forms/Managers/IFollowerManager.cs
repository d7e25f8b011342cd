using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): who follows a record.</summary>
    public interface IFollowerManager
    {
        Task<ActionResponse> SaveFollowerAsync(ActionRequest request, Follower follower);
        Task<ActionResponse> SaveFollowerParentAsync(ActionRequest request, FollowerParent parent);
        Task<SelectResponse<System.Collections.Generic.List<Infos.Follower>>> GetFollowersAsync(SelectRequest request, string refGuid);
        Task<ActionResponse> AddFollowerAsync(ActionRequest request, Follower follower);
        Task<SelectResponse<Infos.Follower>> GetFollowerbyfollowidAsync(SelectRequest request, long userId, long followId);
        Task<ActionResponse> UpdateFollowerAsync(ActionRequest request, Follower follower);
        Task<SelectResponse<Infos.Follower>> GetFollowerAsync(SelectRequest request, long userId, long followId);
    }
}
