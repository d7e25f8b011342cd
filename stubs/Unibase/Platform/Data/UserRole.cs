using System;
using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a role given to a user (table unibasecmn_userroles).</summary>
    public class UserRole : BaseInfo, IInfo
    {
        public long UserRoleId { get; set; }
        public long UserId { get; set; }
        public long RoleId { get; set; }
        public bool IsSysGenerated { get; set; }

        public new enum Property { UserRoleId, UserId, RoleId, IsSysGenerated, LastUpdatedDate }

        public string __TableName => "unibasecmn_userroles";

        public SortList GetDefaultSort() => new SortList { new Sort("userroleid") };
    }
}
