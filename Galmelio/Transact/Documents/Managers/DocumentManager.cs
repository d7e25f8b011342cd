using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Documents.Infos;
using Galmelio.Transact.Documents.Requests;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Documents.Requests
{
    /// <summary>
    /// A request about the documents' refresh history; Prefix, when given, names the runs' prefix.
    /// </summary>
    public class DocsRequest : BaseRequest
    {
        public string Prefix { get; set; }
    }
}

namespace Galmelio.Transact.Documents.Infos
{
    /// <summary>
    /// One run of a refresh (e.g. the service items' refresh): its prefix and running number.
    /// </summary>
    public class RefreshHistory : BaseInfo, IInfo
    {
        public long RefreshHistoryId { get; set; }
        public string Prefix { get; set; }
        public long SNo { get; set; }

        public string __TableName => "galmeliotransact_refreshhistories";

        public SortList GetDefaultSort() => new SortList { new Sort("sno", Unibase.Data.Enums.SortOrder.Descending) };
    }
}

namespace Galmelio.Transact.Documents.Managers
{
    /// <summary>
    /// The refresh history of the documents: the number the next run takes, and the record of a run.
    /// </summary>
    public interface IDocumentManager
    {
        Task<SelectResponse<RefreshHistory>> GetRefreshHistoryAsync(BaseRequest request, DocsRequest obj);

        Task<ActionResponse> SaveRefreshHistoryAsync(ActionRequest request, DocsRequest obj);
    }

    /// <summary>
    /// Reads and writes galmeliotransact_refreshhistories: a run takes the number after the last one.
    /// </summary>
    public class DocumentManager : BaseManager, IDocumentManager
    {
        private const string DefaultPrefix = "RF";

        /// <summary>The next run: the prefix and the number after the last run's (1 for the first).</summary>
        public async Task<SelectResponse<RefreshHistory>> GetRefreshHistoryAsync(BaseRequest request, DocsRequest obj)
        {
            var last = await GetSingleAsync<RefreshHistory>(SelectRequest.FromRequest(request));
            var next = new RefreshHistory
            {
                Prefix = string.IsNullOrEmpty(obj?.Prefix) ? (last.Result?.Prefix ?? DefaultPrefix) : obj.Prefix,
                SNo = (last.Result?.SNo ?? 0) + 1
            };
            return new SelectResponse<RefreshHistory> { Result = next, TotalRecords = 1 };
        }

        /// <summary>Records the next run (as GetRefreshHistoryAsync gives it).</summary>
        public async Task<ActionResponse> SaveRefreshHistoryAsync(ActionRequest request, DocsRequest obj)
        {
            var next = await GetRefreshHistoryAsync(request, obj);
            var options = new EntityOptions { TableName = new RefreshHistory().__TableName, PkColumn = "refreshhistoryid", IsNewEntity = true, IsIdentity = true };
            return await _repository.SaveAsync(request, options, new Dictionary<string, object> { { "prefix", next.Result.Prefix }, { "sno", next.Result.SNo } });
        }
    }
}
