namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the paging settings of a read; setting them pages the request.</summary>
    public class SelectSettings
    {
        private readonly SelectRequest _request;

        public SelectSettings(SelectRequest request) { _request = request; }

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
