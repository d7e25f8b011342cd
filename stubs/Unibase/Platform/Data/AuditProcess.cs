namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): one audit record: the entity before and after a change, as JSON,
    /// with the table, the changed row and the transaction it was made in.</summary>
    public class AuditProcess
    {
        public long AuditProcessId { get; set; }
        public string OldEntity { get; set; }
        public string NewEntity { get; set; }
        public string TableName { get; set; }
        public string TransactionId { get; set; }
        public string AuthToken { get; set; }
        public string RefGuId { get; set; }
        public long RefId { get; set; }
        public int SyncStatusId { get; set; }
    }
}
