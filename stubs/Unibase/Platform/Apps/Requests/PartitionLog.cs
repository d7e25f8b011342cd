namespace Unibase.Platform.Apps.Requests
{
    /// <summary>Stand-in (Unibase platform): the record that a doc type's table got its partition
    /// table for a partition (fiscal year).</summary>
    public class PartitionLog
    {
        public long PartitionLogId { get; set; }
        public long PartitionId { get; set; }
        public long DocTypeId { get; set; }
        public string PartitionTableName { get; set; }
    }
}
