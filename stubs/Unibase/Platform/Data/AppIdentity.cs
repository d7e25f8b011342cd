using System;
using System.Collections.Generic;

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

        /// <summary>The session settings (branch, company, roundoff...) that the sign-in handlers add;
        /// null until the first is added.</summary>
        public Dictionary<string, object> Settings { get; set; }

        public void AddSetting(string name, object value)
        {
            Settings ??= new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            Settings[name] = value;
        }

        /// <summary>The setting under the name, its value as text; null when it was not given.</summary>
        public Setting GetSetting(string name) =>
            Settings != null && Settings.TryGetValue(name, out var value) && value != null
                ? new Setting { SettingName = name, SettingValue = value.ToString() } : null;

        /// <summary>The setting as T; a setting not given reads as T's default.</summary>
        public T GetSetting<T>(string name)
        {
            var value = Settings != null && Settings.TryGetValue(name, out var v) ? v : null;
            return value == null ? default : (T)Unibase.Data.Db.ConvertTo(value, typeof(T));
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
