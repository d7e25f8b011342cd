using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): the tags of the tenant.</summary>
    public interface ITagManager
    {
        Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, long tagId);
        Task<SelectResponse<TagCategory>> GetTagCategoryAsync(SelectRequest request, string uniqueId);
        Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, string tagName);
        Task<SelectResponse<System.Collections.Generic.List<GroupWiseTag>>> GetGroupWiseTagByRefidandTaggroupidAsync(SelectRequest request, long refId, long tagGroupId);
        Task<ActionResponse> SaveGroupWiseTagAsync(ActionRequest request, long tagGroupId, long refId);
        Task<SelectResponse<System.Collections.Generic.List<GroupWiseTag>>> GetGroupWiseTagAsync(SelectRequest request, long refId);
        Task<SelectResponse<System.Collections.Generic.List<Tag>>> GetTagsAsync(SelectRequest request);
        /// <summary>Saves a tag (a new one when its TagId is 0); the result holds its TagId.</summary>
        Task<ActionResponse<Tag>> SaveTagAsync(ActionRequest request, Requests.Tag tag);
        Task<SelectResponse<System.Collections.Generic.List<Requests.TagItem>>> GetTagItemsByRefIdAsync(SelectRequest request, long refId);
        Task<SelectResponse<System.Collections.Generic.List<Requests.TagItem>>> GetTagItemsByTagIdAsync(SelectRequest request, long tagId);
        Task<ActionResponse> SaveTagItemAsync(ActionRequest request, Requests.TagItem tagItem);
        Task<SelectResponse<Requests.TagItem>> GetTagItemTagIdAsync(SelectRequest request, long tagId);
        Task<SelectResponse<System.Collections.Generic.List<TagGroup>>> GetTagGroupsByCurrentUserAsync(SelectRequest request, string term);
        Task<SelectResponse<System.Collections.Generic.List<TagCategory>>> GetTagCategoryByUniqueIdsAsync(SelectRequest request, string uniqueIds);
        Task<SelectResponse<System.Collections.Generic.List<Tag>>> GetTagsByTagCategoryIdAsync(SelectRequest request, long tagCategoryId);
    }
}
