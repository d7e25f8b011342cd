using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibasecmn_tags.</summary>
    public class TagManager : BaseManager, ITagManager
    {
        public Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, long tagId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tagid", tagId));
            return GetSingleAsync<Tag>(srequest);
        }

        public Task<SelectResponse<Tag>> GetTagAsync(SelectRequest request, string tagName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive("tagname", tagName) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetSingleAsync<Tag>(srequest);
        }

        /// <summary>The tag categories of the comma-separated unique ids.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<TagCategory>>> GetTagCategoryByUniqueIdsAsync(SelectRequest request, string uniqueIds)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.In("uniqueid", uniqueIds.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)));
            return GetListAsync<TagCategory>(srequest);
        }

        /// <summary>The active tags of the category.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<Tag>>> GetTagsByTagCategoryIdAsync(SelectRequest request, long tagCategoryId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tagcategoryid", tagCategoryId) & Exp.Eq("statusid", 1));
            return GetListAsync<Tag>(srequest);
        }
    }
}
