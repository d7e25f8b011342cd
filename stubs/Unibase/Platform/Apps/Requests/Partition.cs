using System;

namespace Unibase.Platform.Apps.Requests
{
    /// <summary>Stand-in (Unibase platform): a partition of the partitioned tables (a fiscal year's
    /// date range), table unibase_partitions.</summary>
    public class Partition
    {
        public long PartitionId { get; set; }
        public string PartitionName { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long RefId { get; set; }
    }
}
