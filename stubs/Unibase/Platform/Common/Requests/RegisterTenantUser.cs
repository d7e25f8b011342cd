using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Requests
{
    /// <summary>Stand-in (Unibase platform): a user to register together with a new tenant (its organisation and
    /// industry); the caller passes its fields on to its own procedures.</summary>
    public class RegisterTenantUser : BaseRequest
    {
        public RegisterTenantUser(string userName, string password, string contactNumber, long tenantId)
        {
            UserName = userName;
            Password = password;
            ContactNumber = contactNumber;
            TenantId = tenantId;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ContactNumber { get; set; }
        public string Email { get; set; }
        public string TenantName { get; set; }
        public long TenantId { get; set; }
        public bool ContactNumberConfirmed { get; set; }
        public bool EmailConfirmed { get; set; }
        public long IndustryId { get; set; }
        public long IndustryTenantId { get; set; }
        public string IndustryName { get; set; }
        public bool IsDefaultData { get; set; }
    }
}
