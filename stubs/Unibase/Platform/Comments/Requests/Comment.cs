namespace Unibase.Platform.Comments.Requests
{
    /// <summary>Stand-in (Unibase platform): a comment to save on a record (RefId, RefGuId).</summary>
    public class Comment
    {
        public long CommentId { get; set; }
        public string CommentSubject { get; set; }
        public long ParentId { get; set; }
        public long FromUserId { get; set; }
        public long RefId { get; set; }
        public string RefGuId { get; set; }
        public bool IsSystemGenerated { get; set; }
        public int CommentTypeId { get; set; }
    }
}
