using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Comments.Managers
{
    /// <summary>Stand-in (Unibase platform): reads and adds rows of unibase_comments.</summary>
    public class CommentManager : BaseManager, ICommentManager
    {
        /// <summary>The record's comments, newest first.</summary>
        public Task<SelectResponse<List<Infos.Comment>>> GetCommentsAsync(SelectRequest request, string refGuid)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("refguid", refGuid));
            return GetListAsync<Infos.Comment>(srequest);
        }

        /// <summary>Adds the comment (key 0) or updates it; the answer holds the saved row.</summary>
        public async Task<ActionResponse<Infos.Comment>> SaveCommentAsync(ActionRequest request, Requests.Comment comment)
        {
            var values = new Dictionary<string, object>
            {
                ["commentsubject"] = comment.CommentSubject, ["parentid"] = comment.ParentId, ["fromuserid"] = comment.FromUserId,
                ["refid"] = comment.RefId, ["refguid"] = comment.RefGuId, ["issystemgenerated"] = comment.IsSystemGenerated, ["commenttypeid"] = comment.CommentTypeId,
            };
            var saved = await _repository.SaveAsync(request, new EntityOptions { TableName = "unibase_comments", PkColumn = "commentid", Id = comment.CommentId, IsNewEntity = comment.CommentId == 0, IsIdentity = true }, values);
            if (saved.Status != ResponseStatus.Success) return ActionResponse<Infos.Comment>.CreateErrorResponse("1", saved.Message);
            return ActionResponse<Infos.Comment>.CreateSuccessResponse("Comment saved", new Infos.Comment
            {
                CommentId = System.Convert.ToInt64(saved.PkValue), CommentSubject = comment.CommentSubject, ParentId = comment.ParentId, FromUserId = comment.FromUserId,
                RefId = comment.RefId, RefGuId = comment.RefGuId, IsSystemGenerated = comment.IsSystemGenerated, CommentTypeId = comment.CommentTypeId,
            });
        }
    }
}
