using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a read model over a table or a query.</summary>
    public interface IInfo
    {
        string __TableName { get; }
        SortList GetDefaultSort();
    }
}
