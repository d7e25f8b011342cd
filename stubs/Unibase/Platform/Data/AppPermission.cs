using System.Collections.Generic;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a permission of an app.</summary>
    public class AppPermission
    {
        public long PermissionId { get; set; }
        /// <summary>The permission's id as the request's AppPermissionId takes it.</summary>
        public long AppPermissionId => PermissionId;
        public string PermissionName { get; set; }
        public string Description { get; set; }
        public string SettingName { get; set; }
        public UniqueKey SystemName { get; set; }
        public List<PermissionLevel> ApplicableValues { get; set; }
        public SettingType SettingType { get; set; }
    }
}
