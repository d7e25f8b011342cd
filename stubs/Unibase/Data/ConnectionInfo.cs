namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): where a query runs: the connection string and, when the
    /// request has opened one, its transaction scope.</summary>
    public class ConnectionInfo
    {
        public string ConnectionString { get; set; }
        public DbSession Session { get; set; }
    }
}
