using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Requests
{
    /// <summary>Stand-in (Unibase platform): a tenant's connection to its parent tenant, to save (row of unibase_connectedtenants).</summary>
    public class ConnectedTenant : BaseRequest
    {
        public long ConnectedTenantId { get; set; }
        public long ParentTenantId { get; set; }
        public long ChildTenantId { get; set; }
        public string Lobs { get; set; }
        public string Portals { get; set; }
        public int StatusId { get; set; }
        public bool SupportEnabled { get; set; }
        public string SupportName { get; set; }
    }
}
