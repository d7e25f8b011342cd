using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Infos
{
    /// <summary>Stand-in (Unibase platform): a user's access to a tenant (table unibasecmn_usertenants).</summary>
    public class UserTenant : BaseInfo, IInfo
    {
        public long UserTenantId { get; set; }
        public string UnibaseId { get; set; }
        public bool IsDefault { get; set; }

        public string __TableName => "unibasecmn_usertenants";

        public SortList GetDefaultSort() => new SortList { new Sort("usertenantid") };
    }
}
