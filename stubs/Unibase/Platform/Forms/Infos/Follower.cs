using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a follower of a record (table unibase_followers).</summary>
    public class Follower : BaseInfo, IInfo
    {
        public long FollowerId { get; set; }
        public long FollowId { get; set; }
        public string RefGuid { get; set; }
        public long ContactId { get; set; }
        public bool IsSystemGenerated { get; set; }
        public bool IsManager { get; set; }
        public long UserId { get; set; }
        public string FollowGuid { get; set; }

        /// <summary>The follower row, its contact as the user and its record guid as the follow guid.</summary>
        public override Unibase.Data.Sql.Select GetQuery() =>
            new Unibase.Data.Sql.Select("unibase_followers").Columns("*", "contactid AS userid", "refguid AS followguid");

        public string __TableName => "unibase_followers";

        public SortList GetDefaultSort() => new SortList { new Sort("followerid") };
    }
}
