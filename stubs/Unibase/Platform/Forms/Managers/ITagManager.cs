using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): the tags of the tenant.</summary>
    public interface ITagManager
    {
        Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, long tagId);
        Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, string tagName);
        Task<SelectResponse<System.Collections.Generic.List<TagCategory>>> GetTagCategoryByUniqueIdsAsync(SelectRequest request, string uniqueIds);
        Task<SelectResponse<System.Collections.Generic.List<Tag>>> GetTagsByTagCategoryIdAsync(SelectRequest request, long tagCategoryId);
    }
}
