using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Common.Infos
{
    /// <summary>Stand-in (Unibase platform): a tenant connected to a parent tenant, whose shared masters
    /// it reads (table unibase_connectedtenants).</summary>
    public class ConnectedTenant : BaseInfo, IInfo
    {
        public long ConnectedTenantId { get; set; }
        public long ParentTenantId { get; set; }
        public long ChildTenantId { get; set; }
        public string Lobs { get; set; }
        public string Portals { get; set; }
        public bool SupportEnabled { get; set; }
        public string SupportName { get; set; }

        public string __TableName => "unibase_connectedtenants";

        public SortList GetDefaultSort() => new SortList { new Sort("connectedtenantid") };
    }
}
