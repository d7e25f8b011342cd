using Unibase.Data.Expressions;
using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the request of a read, with its filter, sort and paging.</summary>
    public class SelectRequest : Request
    {
        private Exp _filter;

        public SelectRequest() { }

        public SelectRequest(AppIdentity identity) { Identity = identity; }
        /// <summary>The read is of the platform's common data (not of one tenant), as the callers set it around such reads.</summary>
        public bool IsCommonRequest { get; set; }
        public bool CountEnabled { get; private set; }
        public SelectRequest EnableCount() { CountEnabled = true; return this; }
        public SelectRequest EnableCount(bool enable) { CountEnabled = enable; return this; }
        private SelectSettings _settings;

        /// <summary>The paging of the read, as settings.</summary>
        public SelectSettings GetSettings() => _settings ??= new SelectSettings(this);

        /// <summary>A request in the context of another request's Transaction (its identity and database
        /// session); any other transaction object (or null) gives a request of its own.</summary>
        public SelectRequest(object transaction)
        {
            if (transaction is BaseRequest request) { Identity = request.Identity; Session = request.Session; }
            else if (transaction is AppIdentity identity) Identity = identity;
        }

        /// <summary>The role setting (permission) the read runs under.</summary>
        public string RoleSetting { get; set; }

        /// <summary>The app permission the read runs under; setting it makes it the role setting (by number).</summary>
        public long AppPermissionId
        {
            get => long.TryParse(RoleSetting, out var id) ? id : 0;
            set => RoleSetting = value.ToString();
        }

        public SortList Sort { get; private set; }
        public int Page { get; private set; }
        public int Rows { get; private set; }

        /// <summary>A new request with the same identity and session, and no filter.</summary>
        public static SelectRequest FromRequest(BaseRequest request) =>
            new SelectRequest { Identity = request.Identity, Session = request.Session };

        /// <summary>Whether the signed-in user reads only the rows of the own tenant (secure data).</summary>
        public bool IsSecDataEnabled => Identity != null && Identity.SecDataEnabled;

        public Exp Filter() => _filter;

        public SelectRequest Filter(Exp exp) { _filter = exp; return this; }

        private int _take, _skip;
        private bool _takeAll;
        /// <summary>The older form's paging: Take rows after Skip of them, unless TakeAll (the paging of the read).</summary>
        public bool TakeAll { get => _takeAll; set { _takeAll = value; ApplyTake(); } }
        public int Take { get => _take; set { _take = value; ApplyTake(); } }
        public int Skip { get => _skip; set { _skip = value; ApplyTake(); } }
        private void ApplyTake()
        {
            if (_takeAll || _take <= 0) { Rows = 0; Page = 0; }
            else { Rows = _take; Page = _skip / _take + 1; }
        }

        /// <summary>The older form: the app (by its key) whose records the read is of.</summary>
        public Unibase.Platform.Keys.UniqueKey AppId { get; set; }

        /// <summary>The entity (Info class) the request reads, by name, for the services that read by model.</summary>
        public string Model { get; set; }

        /// <summary>The older form of a query's table and columns (Select(request) reads them).</summary>
        public string Table { get; set; }
        public System.Collections.Generic.List<string> Select { get; set; }
        /// <summary>Whether the read passes over the user's access rights (the platform's own reads).</summary>
        public bool AccessControlDisabled { get; set; }
        /// <summary>The older form's read options (Filter: a condition in that form's query text).</summary>
        public EntityOptions Options { get; set; }

        public SelectRequest SortBy(SortList sort) { Sort = sort; return this; }


        /// <summary>Pages numbered from 1, as the callers pass the page asked for; 0 (SetPaging(0, 10)) is the first page too.</summary>
        public SelectRequest SetPaging(int page, int rows) { Page = page; Rows = rows; return this; }

        /// <summary>The rows the read passes over before its page.</summary>
        internal int Offset => System.Math.Max(Page - 1, 0) * Rows;

        /// <summary>A request whose filter is given (the sort, when given, too).</summary>
        public SelectRequest(Exp filter, SortList sort = null) { _filter = filter; Sort = sort; }

        /// <summary>A request of the given headers and identity (AccessInfo) that reads rows of the given state.</summary>
        public SelectRequest(System.Collections.Generic.IDictionary<string, string> headers, EntityState state, AppIdentity accessInfo)
        {
            Headers = headers;
            State = state;
            Identity = accessInfo;
        }

        /// <summary>Which rows the read takes by their state (the stand-in keeps no deleted rows apart).</summary>
        public EntityState State { get; set; } = EntityState.Active;

        /// <summary>The sort of the read as a list the caller adds to or clears (never null).</summary>
        public SortList Sortings => Sort ??= new SortList();

        /// <summary>Adds the column to the read's sort (ascending).</summary>
        public SelectRequest OrderBy(string column) { Sortings.Add(new Sort(column)); return this; }
    }
}
