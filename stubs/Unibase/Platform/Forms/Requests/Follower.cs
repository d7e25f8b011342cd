namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): makes contacts (a comma-separated list) followers of a record.</summary>
    public class Follower
    {
        public long FollowerId { get; set; }
        public bool IsSystemGenerated { get; set; }
        public long UserId { get; set; }
        public long FollowId { get; set; }
        public string RefGuid { get; set; }
        public string ContactIds { get; set; }
        public string FollowGuid { get; set; }
        public long InstalledAppId { get; set; }
        public bool IsManager { get; set; }
    }
}
