using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Membership.Infos
{
    /// <summary>Stand-in (Unibase platform): a user of the platform (table unibasecmn_users).</summary>
    public class User : BaseInfo, IInfo
    {
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string UnibaseId { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }

        public string __TableName => "unibasecmn_users";

        public SortList GetDefaultSort() => new SortList { new Sort("userid") };
    }
}
