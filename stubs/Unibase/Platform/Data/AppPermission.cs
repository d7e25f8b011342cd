namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a permission of an app.</summary>
    public class AppPermission
    {
        public long PermissionId { get; set; }
        public string PermissionName { get; set; }
    }
}
