using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a tenant (row of unibase_tenants; column id repeats tenantid).
    /// A prepared tenant not yet handed to a user has IsAllocated false.</summary>
    public class Tenant : IInfo
    {
        public long TenantId { get; set; }
        public string TenantName { get; set; }
        public string AssetUrl { get; set; }
        /// <summary>The distributor id the tenant trades under.</summary>
        public string DIN { get; set; }
        /// <summary>The platform user the tenant was allocated to.</summary>
        public string UnibaseId { get; set; }
        public bool IsAllocated { get; set; }

        public enum Property { ID, TenantId, TenantName, UnibaseId, IsAllocated }

        public string __TableName => "unibase_tenants";

        public SortList GetDefaultSort() => new SortList { new Sort("tenantid") };
    }
}
