using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Membership.Infos
{
    /// <summary>Stand-in (Unibase platform): a user of the platform (table unibasecmn_users).</summary>
    public class User : BaseInfo, IInfo
    {
        /// <summary>The count of signed-in users a part gives the platform; a failure's text goes in error.</summary>
        public delegate SelectResponse UserLoginCountHandler(SelectRequest request, ref string error);

        /// <summary>Raised when the platform asks for the count of signed-in users (licence of users).</summary>
        public static event UserLoginCountHandler OnUserLoginCount;


        public long UserId { get; set; }
        public string UserName { get; set; }
        public string UnibaseId { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public bool LoginEnabled { get; set; }
        public bool IsAnonymousUser { get; set; }

        public new enum Property { CreatedBy, CreatedDate, LastUpdatedBy, LastUpdatedDate, TenantId, VersionGuid, StatusId, UserId, UserName, UnibaseId, EmailAddress, PhoneNumber }

        public string __TableName => "unibasecmn_users";

        public SortList GetDefaultSort() => new SortList { new Sort("userid") };
    }
}
