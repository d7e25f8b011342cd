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

        /// <summary>The user's settings (branchid, companyid, roundoff...) that the sign-in handlers add;
        /// null until the first is added.</summary>
        public List<Setting> Settings { get; set; }

        private Tenant _tenant;

        /// <summary>The tenant of the user (its asset url, when one is set).</summary>
        public Tenant Tenant
        {
            get => _tenant ??= new Tenant { TenantId = TenantId };
            set => _tenant = value;
        }

        public void AddSetting(string key, object value)
        {
            Settings ??= new List<Setting>();
            Settings.RemoveAll(s => string.Equals(s.SettingKey, key, StringComparison.OrdinalIgnoreCase));
            Settings.Add(new Setting { SettingKey = key, SettingValue = value?.ToString() });
        }

        /// <summary>The setting under the key (case-insensitive), or null.</summary>
        public Setting GetSetting(string key) =>
            Settings?.FirstOrDefault(s => string.Equals(s.SettingKey, key, StringComparison.OrdinalIgnoreCase));

        /// <summary>The setting's value as T; a setting not given reads as T's default.</summary>
        public T GetSetting<T>(string key)
        {
            var value = GetSetting(key)?.SettingValue;
            return string.IsNullOrEmpty(value) ? default : (T)Unibase.Data.Db.ConvertTo(value, typeof(T));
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
