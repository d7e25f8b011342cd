namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): where a query runs: the connection string and, when the
    /// request has opened one, its transaction scope.</summary>
    public class ConnectionInfo
    {
        public string ConnectionString { get; set; }
        public DbSession Session { get; set; }

        /// <summary>Where a caller takes a DbConnection: the open connection of the request's transaction,
        /// else a new (closed) one on the connection string.</summary>
        public static implicit operator System.Data.Common.DbConnection(ConnectionInfo info) =>
            (System.Data.Common.DbConnection)info?.Session?.Connection ?? new Npgsql.NpgsqlConnection(info?.ConnectionString ?? Db.ConnectionString);

        /// <summary>Callers of the older, awaited GetConnectionAsync form await it: it is at hand at once.</summary>
        public System.Runtime.CompilerServices.TaskAwaiter<ConnectionInfo> GetAwaiter() =>
            System.Threading.Tasks.Task.FromResult(this).GetAwaiter();
    }
}
