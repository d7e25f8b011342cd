using System;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Infos
{
    /// <summary>Stand-in (Unibase platform): a partition of the partitioned tables (a fiscal year's date
    /// range, RefId its fiscal year), read from unibase_partitions.</summary>
    public class Partition : BaseInfo, IInfo
    {
        public long PartitionId { get; set; }
        public string PartitionName { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long RefId { get; set; }

        public new enum Property { PartitionId, PartitionName, FromDate, ToDate, RefId }

        public string __TableName => "unibase_partitions";

        public SortList GetDefaultSort() => new SortList { new Sort("fromdate") };
    }
}
