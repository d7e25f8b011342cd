namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): links a user to the parent (company or self) whose
    /// records the user follows.</summary>
    public class FollowerParent
    {
        public long UserId { get; set; }
        public long ParentId { get; set; }
        public int statusid { get; set; }
    }
}
