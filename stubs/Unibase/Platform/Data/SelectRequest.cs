using Unibase.Data.Expressions;
using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the request of a read, with its filter, sort and paging.</summary>
    public class SelectRequest : BaseRequest
    {
        private Exp _filter;

        public SelectRequest() { }

        public SelectRequest(AppIdentity identity) { Identity = identity; }
        /// <summary>A request that runs in the given database session (the caller's transaction).</summary>
        public SelectRequest(Unibase.Data.DbSession session, AppIdentity identity = null) { Session = session; Identity = identity; }
        /// <summary>A request outside the caller's transaction (the platform's older form; a null
        /// transaction reads on a connection of its own).</summary>
        public SelectRequest(System.Data.IDbTransaction transaction, AppIdentity identity = null) { Identity = identity; }
        public bool CountEnabled { get; private set; }
        public SelectRequest EnableCount() { CountEnabled = true; return this; }

        public SortList Sort { get; private set; }
        public int Page { get; private set; }
        public int Rows { get; private set; }

        /// <summary>A new request with the same identity and session, and no filter.</summary>
        public static SelectRequest FromRequest(BaseRequest request) =>
            new SelectRequest { Identity = request.Identity, Session = request.Session };

        public Exp Filter() => _filter;

        public SelectRequest Filter(Exp exp) { _filter = exp; return this; }

        public SelectRequest SortBy(SortList sort) { Sort = sort; return this; }

        public SelectRequest SetPaging(int page, int rows) { Page = page; Rows = rows; return this; }
    }
}
