/*
 * Holds identities in a static concurrent map by session id; null ids are skipped.
 */
using System.Collections.Concurrent;
using Unibase.Platform.Data;

namespace Unibase.Security.Principal
{
    /// <summary>Stand-in (Unibase platform): the signed-in identities by session id.</summary>
    public static class IdentityRegistry
    {
        private static readonly ConcurrentDictionary<string, AppIdentity> Identities = new ConcurrentDictionary<string, AppIdentity>();

        public static void Register(AppIdentity identity)
        {
            if (identity?.SessionId != null) Identities[identity.SessionId] = identity;
        }

        /// <summary>Ends every session of the user (by unibase id).</summary>
        public static void RemoveUser(string unibaseId)
        {
            foreach (var pair in Identities)
                if (unibaseId != null && pair.Value.UnibaseId == unibaseId) Identities.TryRemove(pair.Key, out _);
        }

        public static AppIdentity GetIdentityBySessionId(string sessionId) =>
            sessionId != null && Identities.TryGetValue(sessionId, out var identity) ? identity : null;
    }
}
