namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the paging of a read request, page index and page size.</summary>
    public class SelectSettings
    {
        private readonly SelectRequest _request;

        public SelectSettings(SelectRequest request) { _request = request; }

        public Unibase.Data.Expressions.Exp Filter
        {
            get => _request.Filter();
            set => _request.Filter(value);
        }

        public Unibase.Data.Sorting.SortList Sort => _request.Sort;

        public int PageIndex
        {
            get => _request.Page;
            set => _request.SetPaging(value, _request.Rows);
        }

        public int PageSize
        {
            get => _request.Rows;
            set => _request.SetPaging(_request.Page, value);
        }
    }
}
