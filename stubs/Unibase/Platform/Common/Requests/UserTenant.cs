using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Requests
{
    /// <summary>Stand-in (Unibase platform): a user's access to a tenant, to save (row of unibasecmn_usertenants).</summary>
    public class UserTenant : BaseRequest
    {
        public long UserTenantId { get; set; }
        public long TenantId { get; set; }
        public string UnibaseId { get; set; }
        public int StatusId { get; set; }
        public bool IsDefault { get; set; }
        public int TotalTickets { get; set; }
        public int TotalAnswered { get; set; }
        public int PendingTickets { get; set; }
        public bool AutoLogin { get; set; }
    }
}
