namespace Unibase.Platform.Common.Infos
{
    /// <summary>Stand-in (Unibase platform): a platform user as the common database holds it (unibasecmn_users),
    /// with the tenant it signs in to first.</summary>
    public class UserDetails
    {
        public long UserId { get; set; }
        public string UnibaseId { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public long PrimaryTenantId { get; set; }
    }
}
