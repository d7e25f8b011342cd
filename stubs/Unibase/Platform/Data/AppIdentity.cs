using System;
using Unibase.Platform.Common.Infos;
using System.Collections.Generic;
using System.Linq;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the signed-in user of a request. The host creates it and
    /// raises OnIdentityCreated, as the platform does at sign-in.</summary>
    public class AppIdentity
    {
        public static event Action<AppIdentity> OnIdentityCreated;

        public AppIdentity() { }

        /// <summary>An identity of the user (by unibase id) in the tenant, not signed in (no session).</summary>
        public AppIdentity(string unibaseId, long tenantId)
        {
            UnibaseId = unibaseId;
            TenantId = tenantId;
        }

        public long UserId { get; set; }
        public long TenantId { get; set; }
        public string Name { get; set; }
        public string Latd { get; set; }
        public string LgId { get; set; }

        public string SessionId { get; set; }
        public string UnibaseId { get; set; }
        /// <summary>The device the user signed in from (written with the rows the user saves); "0" for the web.</summary>
        public string DeviceId { get; set; } = "0";
        /// <summary>The source (app/channel) the user signed in through; 0 for the web.</summary>
        public long SourceId { get; set; }
        /// <summary>The address the request came from, as the host saw it.</summary>
        public string IpAddress { get; set; }
        public bool IsAdmin { get; set; }
        public bool SecDataEnabled { get; set; }
        public bool IsRestrictedUser { get; set; }

        /// <summary>The session settings (branch, company, ...) that the sign-in handlers add; null until
        /// the first is added.</summary>
        public Dictionary<string, object> Settings { get; set; }

        public void AddSetting(string name, object value)
        {
            Settings ??= new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            Settings[name] = value;
        }

        /// <summary>The setting under the name (its value as text); once the identity has settings, one not added
        /// reads as empty (no value), as GetSetting&lt;T&gt; reads it as T's default; null while it has none.</summary>
        public Setting GetSetting(string name) =>
            Settings == null ? null
                : new Setting { SettingName = name, SettingValue = Settings.TryGetValue(name, out var value) ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null };

        /// <summary>The setting as T; a setting not added reads as T's default.</summary>
        public T GetSetting<T>(string name) =>
            Settings != null && Settings.TryGetValue(name, out var value) && value != null ? (T)Unibase.Data.Db.ConvertTo(value, typeof(T)) : default;

        /// <summary>The partition (fiscal period) the user works in, and its dates, as the identity's settings hold them.</summary>
        public long PartitionId => GetSetting<long>("partitionid");
        public DateTime PartitionFromDate => GetSetting<DateTime>("partitionfromdate");
        public DateTime PartitionToDate => GetSetting<DateTime>("partitiontodate");

        /// <summary>The settings the platform keeps for the user, added at sign-in before the handlers run: the
        /// user's branch (its contact's default branch) and the level each of the user's roles gives on an app
        /// permission, under the permission's id, system name and setting name (the best level of the roles);
        /// the user signs in as an admin when one of the user's roles is an admin role (isadminrole).</summary>
        private static void AddUserSettings(AppIdentity identity)
        {
            var parameters = new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("userid", identity.UserId), new Unibase.Data.Parameter("tenantid", identity.TenantId) };
            var branch = Unibase.Data.Db.ScalarAsync(null, "SELECT defaultbranchid FROM galmeliocrm_contacts WHERE contactid = @userid AND defaultbranchid IS NOT NULL", parameters).GetAwaiter().GetResult();
            if (branch != null && !(branch is DBNull)) identity.AddSetting("branchid", Convert.ToInt64(branch));
            var levels = Unibase.Data.Db.TableAsync(null,
                "SELECT p.permissionid, p.systemname, p.settingname, max(rp.permissionlevelid) AS permissionlevelid FROM unibasepermissions_userroles ur " +
                "INNER JOIN unibasepermissions_rolepermissions rp ON rp.roleid = ur.roleid INNER JOIN unibase_apppermissions p ON p.permissionid = rp.permissionid " +
                "WHERE ur.userid = @userid AND ur.tenantid = @tenantid AND coalesce(ur.statusid, 1) = 1 GROUP BY p.permissionid, p.systemname, p.settingname", parameters).GetAwaiter().GetResult();
            foreach (System.Data.DataRow row in levels.Rows)
            {
                var level = ((Unibase.Platform.Data.Enums.PermissionLevel)Convert.ToInt32(row["permissionlevelid"])).ToString();
                foreach (var key in new[] { row["permissionid"], row["systemname"], row["settingname"] })
                    if (key != null && !(key is DBNull) && key.ToString() != "") identity.AddSetting(key.ToString(), level);
            }
            var admin = Unibase.Data.Db.ScalarAsync(null,
                "SELECT 1 FROM unibasepermissions_userroles ur INNER JOIN unibasepermissions_roles r ON r.roleid = ur.roleid " +
                "WHERE ur.userid = @userid AND ur.tenantid = @tenantid AND coalesce(ur.statusid, 1) = 1 AND r.isadminrole LIMIT 1", parameters).GetAwaiter().GetResult();
            identity.IsAdmin = admin != null && !(admin is DBNull);
            AddPartitionSettings(identity);
        }

        /// <summary>The user's financial year (unibasecmn_users.defaultpartitionid, which 011's changebranch writes) and its
        /// dates (unibase_partitions), as the settings partitionid, partitionfromdate and partitiontodate.</summary>
        internal static void AddPartitionSettings(AppIdentity identity)
        {
            var partition = Unibase.Data.Db.TableAsync(null, "SELECT p.partitionid, p.fromdate, p.todate FROM unibasecmn_users u INNER JOIN unibase_partitions p ON p.partitionid = u.defaultpartitionid WHERE u.userid = @userid",
                new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("userid", identity.UserId) }).GetAwaiter().GetResult();
            if (partition.Rows.Count == 0) return;
            identity.AddSetting("partitionid", Convert.ToInt64(partition.Rows[0]["partitionid"]));
            identity.AddSetting("partitionfromdate", partition.Rows[0]["fromdate"]);
            identity.AddSetting("partitiontodate", partition.Rows[0]["todate"]);
        }

        /// <summary>Runs the OnIdentityCreated handlers for an identity built again (same session).</summary>
        public static void Raise(AppIdentity identity) => OnIdentityCreated?.Invoke(identity);

        private Tenant _tenant;

        /// <summary>The tenant of the user (its asset url, when one is set).</summary>
        public Tenant Tenant
        {
            get => _tenant ??= new Tenant { TenantId = TenantId };
            set => _tenant = value;
        }

        /// <summary>Creates the identity and runs the handlers that the parts hooked at start.</summary>
        private static readonly System.Threading.AsyncLocal<AppIdentity> CurrentIdentity = new System.Threading.AsyncLocal<AppIdentity>();

        /// <summary>The identity the request being served signed in with (the last one created on its flow).</summary>
        public static AppIdentity Current => CurrentIdentity.Value;

        public static AppIdentity Create(long userId, long tenantId, string name)
        {
            var identity = new AppIdentity { UserId = userId, TenantId = tenantId, Name = name, SessionId = Guid.NewGuid().ToString("N") };
            CurrentIdentity.Value = identity;
            if (userId != 0) AddUserSettings(identity);
            OnIdentityCreated?.Invoke(identity);
            Unibase.Security.Principal.IdentityRegistry.Register(identity);
            return identity;
        }
    }
}
