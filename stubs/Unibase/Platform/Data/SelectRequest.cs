using Unibase.Data.Expressions;
using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the request of a read, with its filter, sort and paging.</summary>
    public class SelectRequest : Request
    {
        private Exp _filter;

        public SelectRequest() { }

        /// <summary>A request of the identity given, or on the session (and transaction) of another
        /// request (its Transaction).</summary>
        public SelectRequest(object context)
        {
            if (context is AppIdentity identity) Identity = identity;
            else if (context is Unibase.Data.DbSession session) Session = session;
        }

        private SelectSettings _settings;

        /// <summary>The paging of the read, as settings.</summary>
        public SelectSettings GetSettings() => _settings ??= new SelectSettings(this);

        public SortList Sort { get; private set; }
        public int Page { get; private set; }
        public int Rows { get; private set; }

        /// <summary>A new request with the same identity and session, and no filter.</summary>
        public static SelectRequest FromRequest(BaseRequest request) =>
            new SelectRequest { Identity = request.Identity, Session = request.Session };

        public Exp Filter() => _filter;

        public void Filter(Exp exp) { _filter = exp; }

        public SelectRequest SortBy(SortList sort) { Sort = sort; return this; }

        public SelectRequest SetPaging(int page, int rows) { Page = page; Rows = rows; return this; }
    }
}
