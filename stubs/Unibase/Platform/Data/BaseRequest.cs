using System.Threading.Tasks;
using Unibase.Data;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): what every request carries: the identity and the database
    /// session that copies of the request share.</summary>
    public class BaseRequest
    {
        public AppIdentity Identity { get; set; }

        public DbSession Session { get; set; } = new DbSession();

        /// <summary>The database session (and its open transaction) of the request, to share with a new request.</summary>
        public DbSession Transaction => Session;

        public async Task<RequestTransaction> BeginTransactionAsync(string method = null, string file = null, int line = 0)
        {
            if (Session.InTransaction) return new RequestTransaction(this, false);
            await Session.BeginAsync();
            return new RequestTransaction(this, true);
        }

        public Task CommitTransactionAsync(string method = null, string file = null, int line = 0) => Session.EndAsync(true);

        public Task RollbackTransactionAsync(string method = null, string file = null, int line = 0) => Session.EndAsync(false);

        public ConnectionInfo Connection => new ConnectionInfo { ConnectionString = Db.ConnectionString, Session = Session };
    }
}
