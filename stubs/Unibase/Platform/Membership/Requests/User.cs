using Unibase.Platform.Data;

namespace Unibase.Platform.Membership.Requests
{
    /// <summary>Stand-in (Unibase platform): a user to save (row of unibasecmn_users).</summary>
    public class User : BaseRequest
    {
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string PhoneNumber { get; set; }
        public string UnibaseId { get; set; }
        public long DefaultTenantId { get; set; }
        public string Cin { get; set; }
        public bool IsRestrictedUser { get; set; }
    }
}
