using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Security.Principal;

namespace Unibase.Platform.Common.Managers
{
    /// <summary>Stand-in (Unibase platform): users and sessions.</summary>
    public class UserManager : BaseManager, IUserManager
    {
        /// <summary>Builds the session's identity again (as at sign-in, so OnIdentityCreated runs and
        /// the settings are read anew), under the same session id; null for an unknown session.</summary>
        public Task<AppIdentity> ReGenerateIdentityAsync(string sessionId)
        {
            var old = IdentityRegistry.GetIdentityBySessionId(sessionId);
            if (old == null) return Task.FromResult<AppIdentity>(null);
            var identity = new AppIdentity
            {
                UserId = old.UserId, TenantId = old.TenantId, Name = old.Name, SessionId = old.SessionId,
                IsAdmin = old.IsAdmin, SecDataEnabled = old.SecDataEnabled, Latd = old.Latd, LgId = old.LgId
            };
            AppIdentity.Raise(identity);
            IdentityRegistry.Register(identity);
            return Task.FromResult(identity);
        }
    
        /// <summary>An admin identity of the tenant (as the platform signs in its system user there).</summary>
        public Task<AppIdentity> GenerateAdminAuthenticationAsync(long tenantId)
        {
            var identity = AppIdentity.Create(0, tenantId, "admin");
            identity.IsAdmin = true;
            return Task.FromResult(identity);
        }
    }
}
