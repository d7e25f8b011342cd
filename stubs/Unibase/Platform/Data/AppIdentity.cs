using System;
using System.Collections.Generic;
using System.Data;
using Unibase.Data;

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

        private Dictionary<string, string> _settings;

        /// <summary>The value of a setting of the user (or, when the user has none, of the tenant), from
        /// unibase_settings; null when neither has it.</summary>
        public string GetSetting(string name)
        {
            if (_settings == null)
            {
                var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var dt = Db.TableAsync(null, "SELECT settingname, settingvalue FROM unibase_settings WHERE tenantid = @tenantid AND (userid = @userid OR COALESCE(userid, 0) = 0) ORDER BY COALESCE(userid, 0)",
                    new[] { new Parameter("tenantid", TenantId), new Parameter("userid", UserId) }).GetAwaiter().GetResult();
                foreach (DataRow row in dt.Rows) settings[Convert.ToString(row["settingname"])] = row["settingvalue"] == DBNull.Value ? null : Convert.ToString(row["settingvalue"]);
                _settings = settings;
            }
            return _settings.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>The setting converted to T; T's default when it is not set.</summary>
        public T GetSetting<T>(string name)
        {
            var value = GetSetting(name);
            return string.IsNullOrEmpty(value) ? default : (T)Db.ConvertTo(value, typeof(T));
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
