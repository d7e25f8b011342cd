using Unibase.Platform.Data;

namespace Unibase.Platform.Core.Security
{
    /// <summary>Stand-in (Unibase platform): the older form's app and user (identity) a record action runs for.</summary>
    public class ActorApplication
    {
        public AppIdentity Identity { get; set; }
    }
}
