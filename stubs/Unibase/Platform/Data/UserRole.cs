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
        /// <summary>The role's name (unibasecmn_roles).</summary>
        public string RoleName { get; set; }

        public new enum Property { UserRoleId, UserId, RoleId, IsSysGenerated, LastUpdatedDate }

        public string __TableName => "unibasecmn_userroles";

        /// <summary>The user's roles with the role's name.</summary>
        public override Unibase.Data.Sql.Select GetQuery() =>
            new Unibase.Data.Sql.Select("unibasecmn_userroles").Columns("unibasecmn_userroles.*", "unibasecmn_roles.rolename")
                .LeftOuterJoin("unibasecmn_roles", Unibase.Data.Expressions.Exp.EqColumns("unibasecmn_roles.roleid", "unibasecmn_userroles.roleid"));

        public SortList GetDefaultSort() => new SortList { new Sort("userroleid") };
    }
}
