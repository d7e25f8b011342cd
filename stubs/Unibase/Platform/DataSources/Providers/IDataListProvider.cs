using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Enums;
using Unibase.Platform.Keys;

namespace Unibase.Platform.DataSources.Providers
{
    /// <summary>Stand-in (Unibase platform): a data list (the query rows a report reads).</summary>
    public interface IDataListProvider
    {
        Package ClassPackage { get; }
        string DataListName { get; }
        string QueryString { get; }
        QueryType QueryType { get; }
        UniqueKey UniqueKey { get; }
        DataListType DataListType { get; }
        string SearchColumns { get; }
        string ContactColumns { get; }
        string SortBy { get; }
        string Parameters { get; }
        bool IsStoredProcedure { get; }
        DataProvider DataSource { get; }
    }
}
