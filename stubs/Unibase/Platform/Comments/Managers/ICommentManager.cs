using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Comments.Managers
{
    /// <summary>Stand-in (Unibase platform): the comments of records.</summary>
    public interface ICommentManager
    {
        Task<SelectResponse<List<Infos.Comment>>> GetCommentsAsync(SelectRequest request, string refGuid);
        Task<ActionResponse<Infos.Comment>> SaveCommentAsync(ActionRequest request, Requests.Comment comment);
    }
}
