using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>The user's settings (branchid, companyid, ...); null when the user has none.</summary>
        public List<Setting> Settings { get; set; }

        /// <summary>The setting under the key (case-insensitive), or null.</summary>
        public Setting GetSetting(string key) =>
            Settings?.FirstOrDefault(s => string.Equals(s.SettingKey, key, StringComparison.OrdinalIgnoreCase));

        /// <summary>The value of the setting under the key as T; T's default when the user has no such setting.</summary>
        public T GetSetting<T>(string key)
        {
            var value = GetSetting(key)?.SettingValue;
            if (string.IsNullOrEmpty(value)) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Creates the identity and runs the handlers that the parts hooked at start.</summary>
        public static AppIdentity Create(long userId, long tenantId, string name)
        {
            var identity = new AppIdentity { UserId = userId, TenantId = tenantId, Name = name };
            OnIdentityCreated?.Invoke(identity);
            return identity;
        }
    }
}
