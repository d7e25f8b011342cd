using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Requests
{
    /// <summary>Stand-in (Unibase platform): a platform user to register (row of unibasecmn_users); the password
    /// is the sign-in's, which the stand-in's sign-in does not check, so it is not stored.</summary>
    public class User : BaseRequest
    {
        public User(string phoneNumber, string unibaseId, string password, long defaultTenantId)
        {
            PhoneNumber = phoneNumber;
            UnibaseId = unibaseId;
            Password = password;
            DefaultTenantId = defaultTenantId;
        }

        public string PhoneNumber { get; set; }
        public string UnibaseId { get; set; }
        public string Password { get; set; }
        public long DefaultTenantId { get; set; }
        public string UserName { get; set; }
        public string ContactNumber { get; set; }
        public string Email { get; set; }
    }
}
