using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Comments.Infos
{
    /// <summary>Stand-in (Unibase platform): a comment on a record (table unibase_comments), newest first.</summary>
    public class Comment : BaseInfo, IInfo
    {
        public long CommentId { get; set; }
        public string CommentSubject { get; set; }
        public long ParentId { get; set; }
        public long FromUserId { get; set; }
        public long RefId { get; set; }
        public string RefGuId { get; set; }
        public bool IsSystemGenerated { get; set; }
        public int CommentTypeId { get; set; }

        public new enum Property { CommentId, CommentSubject, ParentId, FromUserId, RefId, RefGuId, IsSystemGenerated, CommentTypeId }

        public string __TableName => "unibase_comments";

        public SortList GetDefaultSort() => new SortList { new Sort("commentid", Unibase.Data.Enums.SortOrder.Descending) };
    }
}
