using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the signed-in user of a request. The host creates it and
    /// raises OnIdentityCreated, as the platform does at sign-in.</summary>
    public class AppIdentity
    {
        public static event Action<AppIdentity> OnIdentityCreated;

        public long UserId { get; set; }
        public long TenantId { get; set; }
        public string Name { get; set; }
        public string Latd { get; set; }
        public string LgId { get; set; }
        /// <summary>Values the parts keep for the signed-in user (by name).</summary>
        public System.Collections.Generic.Dictionary<string, object> Settings { get; } = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public void AddSetting(string name, object value) { Settings[name] = value; }

        /// <summary>Creates the identity and runs the handlers that the parts hooked at start.</summary>
        public static AppIdentity Create(long userId, long tenantId, string name)
        {
            var identity = new AppIdentity { UserId = userId, TenantId = tenantId, Name = name };
            OnIdentityCreated?.Invoke(identity);
            return identity;
        }
    }
}
