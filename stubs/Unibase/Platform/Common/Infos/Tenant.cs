namespace Unibase.Platform.Common.Infos
{
    /// <summary>Stand-in (Unibase platform): a tenant of the platform.</summary>
    public class Tenant
    {
        public long TenantId { get; set; }
    }
}
