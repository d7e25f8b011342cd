using System.Collections.Generic;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a permission of an app.</summary>
    public class AppPermission
    {
        public long PermissionId { get; set; }
        /// <summary>The permission's id by its other name.</summary>
        public long AppPermissionId { get => PermissionId; set => PermissionId = value; }
        /// <summary>The level of the permission (a PermissionLevel's number).</summary>
        public int PermissionLevelId { get; set; }
        public enum Property { PermissionId, PermissionName, Description, SettingName, PermissionLevelId, InstalledAppId }
        public string PermissionName { get; set; }
        public string Description { get; set; }
        public string SettingName { get; set; }
        public UniqueKey SystemName { get; set; }
        public List<PermissionLevel> ApplicableValues { get; set; }
        public SettingType SettingType { get; set; }
    }
}
