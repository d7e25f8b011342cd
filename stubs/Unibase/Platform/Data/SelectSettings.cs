using Unibase.Data.Expressions;
using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a read request's filter, paging and sort.</summary>
    public class SelectSettings
    {
        public Exp Filter { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public SortList Sort { get; set; }
    }
}
