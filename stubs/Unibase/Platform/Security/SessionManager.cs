using Unibase.Security.Principal;

namespace Unibase.Platform.Security
{
    /// <summary>Stand-in (Unibase platform): the signed-in sessions.</summary>
    public static class SessionManager
    {
        /// <summary>Ends every session of the user (by unibase id).</summary>
        public static void DestroySessions(string unibaseId) => IdentityRegistry.RemoveUser(unibaseId);
    }
}
