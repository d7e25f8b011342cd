using System;
using System.Threading.Tasks;
using Unibase.Data;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): what every request carries: the identity and the database
    /// session that copies of the request share.</summary>
    public class BaseRequest
    {
        public AppIdentity Identity { get; set; }

        /// <summary>The HTTP headers the request came with (empty when made in code).</summary>
        public System.Collections.Generic.IDictionary<string, string> Headers { get; set; } = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>Who the request runs for, as the callers hand it to a new request (the identity).</summary>
        public AppIdentity AccessInfo => Identity;

        /// <summary>The database session; a request serializes without it (nor its context and connection, which hold it).</summary>
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public DbSession Session { get; set; } = new DbSession();

        /// <summary>The id the caller gives the request's transaction, handed on to the requests it makes.</summary>
        public string TransactionId { get; set; }

        /// <summary>The installed app the request is made in (the identity's "contextappid" setting; 0 when none).</summary>
        public long ContextAppId => Identity?.GetSetting<long>("contextappid") ?? 0;

        /// <summary>Begins the session's transaction (or joins the open one); it becomes the current session of the
        /// request being served (set here, outside the awaited part, so that it holds for the caller's flow).</summary>
        public Task<RequestTransaction> BeginTransactionAsync(string method = null, string file = null, int line = 0)
        {
            DbSession.Current = Session;
            return BeginAsync();
        }

        private async Task<RequestTransaction> BeginAsync()
        {
            if (Session.InTransaction) return new RequestTransaction(this, false);
            await Session.BeginAsync();
            return new RequestTransaction(this, true);
        }

        public Task CommitTransactionAsync(string method = null, string file = null, int line = 0) => Session.EndAsync(true);

        public Task RollbackTransactionAsync(string method = null, string file = null, int line = 0) => Session.EndAsync(false);

        /// <summary>Runs the work after the request's transaction commits, or at once when none is open.</summary>
        public void OnCommit(Func<Task> work)
        {
            if (Session.InTransaction) Session.AfterCommit(work);
            else work().GetAwaiter().GetResult();
        }

        /// <summary>The older, blocking forms of the transaction calls.</summary>
        public RequestTransaction BeginTransaction() => BeginTransactionAsync().GetAwaiter().GetResult();
        public void CommitTransaction() => CommitTransactionAsync().GetAwaiter().GetResult();
        public void RollbackTransaction() => RollbackTransactionAsync().GetAwaiter().GetResult();

        /// <summary>The request's context (identity and database session) to hand to a new request;
        /// setting it takes over the given request's identity and session. Not part of a request written as JSON
        /// (SendRFQStageChangeActionProvider writes its estimate lines so).</summary>
        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public BaseRequest Transaction
        {
            get => this;
            set { if (value != null) { Identity = value.Identity; Session = value.Session; } }
        }

        [System.Text.Json.Serialization.JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public ConnectionInfo Connection => new ConnectionInfo { ConnectionString = Db.ConnectionString, Session = Session };
    }
}
