using System.Collections.Generic;
using System.Linq;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the user columns of an EntityOptions; callers give them as
    /// UserColumns or as plain column names (users' ids).</summary>
    public class UserColumnList : List<UserColumn>
    {
        public UserColumnList() { }
        public UserColumnList(IEnumerable<UserColumn> columns) : base(columns) { }
        public static implicit operator UserColumnList(List<string> names) =>
            names == null ? null : new UserColumnList(names.Select(n => new UserColumn { ColumnName = n }));
    }
}
