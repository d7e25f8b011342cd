using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a sign-in of a user (table unibasecmn_userlogins).</summary>
    public class UserLogin : BaseInfo, IInfo
    {
        public long UserLoginId { get; set; }
        public long UserId { get; set; }

        public string __TableName => "unibasecmn_userlogins";

        public SortList GetDefaultSort() => new SortList { new Sort("userloginid") };
    }
}
