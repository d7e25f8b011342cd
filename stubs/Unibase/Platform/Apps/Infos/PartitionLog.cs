using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Infos
{
    /// <summary>Stand-in (Unibase platform): a partition table made for a doc type (table unibase_partitionlogs).</summary>
    public class PartitionLog : BaseInfo, IInfo
    {
        public long PartitionLogId { get; set; }
        public long PartitionId { get; set; }
        public long DocTypeId { get; set; }
        public string PartitionTableName { get; set; }

        public string __TableName => "unibase_partitionlogs";

        public SortList GetDefaultSort() => new SortList { new Sort("partitionlogid") };
    }
}
