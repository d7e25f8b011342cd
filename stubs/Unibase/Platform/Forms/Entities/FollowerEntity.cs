using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Entities
{
    /// <summary>Stand-in (Unibase platform): a row of unibase_followers.</summary>
    public class FollowerEntity : BaseEntity, IEntity<long>
    {
        public long followerid { get; set; }

        public string __TableName => "unibase_followers";
        public string __PkColumn => "followerid";
        public long __Id { get; set; }
    }
}
