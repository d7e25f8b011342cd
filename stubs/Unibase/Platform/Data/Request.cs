namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a request as the Infos see it (the base of the reads).</summary>
    public class Request : BaseRequest
    {
        /// <summary>Set by a caller that has already checked the user's rights for what follows.</summary>
        public bool DisablePermissionCheck { get; set; }
    }
}
