using System;
using System.Threading.Tasks;
using Npgsql;

namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): the open connection and transaction that the copies of
    /// one request share between BeginTransaction and Commit or Rollback.
    /// A session handed on as a value (a request's members copied one by one, 014 UpdateInvoice) serializes without its connection.</summary>
    public class DbSession
    {
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public NpgsqlConnection Connection { get; private set; }
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public NpgsqlTransaction Transaction { get; private set; }
        public bool InTransaction => Transaction != null;

        /// <summary>One command at a time on the session's connection: work a request started and did not
        /// await (a task still running when the request commits) takes its turn with the commit.</summary>
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public System.Threading.SemaphoreSlim Gate { get; } = new System.Threading.SemaphoreSlim(1, 1);

        private static readonly System.Threading.AsyncLocal<DbSession> CurrentSession = new System.Threading.AsyncLocal<DbSession>();

        /// <summary>The session whose transaction the request being served began last: a request made in code
        /// without a transaction of its own runs in it (Db.RunAsync), as the platform's one session a request.</summary>
        public static DbSession Current { get => CurrentSession.Value; set => CurrentSession.Value = value; }

        public async Task BeginAsync()
        {
            Connection = new NpgsqlConnection(Db.ConnectionString);
            await Connection.OpenAsync();
            Transaction = await Connection.BeginTransactionAsync();
        }

        private readonly System.Collections.Generic.List<Func<Task>> _afterCommit = new System.Collections.Generic.List<Func<Task>>();

        /// <summary>Work to run once the open transaction is committed (dropped on a rollback).</summary>
        public void AfterCommit(Func<Task> work) => _afterCommit.Add(work);

        public async Task EndAsync(bool commit)
        {
            if (Transaction == null) return;
            await Gate.WaitAsync();
            try
            {
                if (commit) await Transaction.CommitAsync(); else await Transaction.RollbackAsync();
            }
            finally
            {
                await Transaction.DisposeAsync();
                await Connection.DisposeAsync();
                Transaction = null;
                Connection = null;
                Gate.Release();
            }
            var work = _afterCommit.ToArray();
            _afterCommit.Clear();
            if (commit) foreach (var w in work) await w();
        }
    }
}
