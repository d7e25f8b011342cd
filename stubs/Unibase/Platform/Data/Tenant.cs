namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a tenant.</summary>
    public class Tenant
    {
        public long TenantId { get; set; }
        public string TenantName { get; set; }
        public string AssetUrl { get; set; }
        /// <summary>The distributor id the tenant trades under.</summary>
        public string DIN { get; set; }
    }
}
