using Unibase.Data.Enums;

namespace Unibase.Data.Sorting
{
    /// <summary>Stand-in (Unibase platform): one ORDER BY column.</summary>
    public class Sort
    {
        public Sort() { }

        public Sort(string column, SortOrder order = SortOrder.Ascending)
        {
            Column = column;
            Order = order;
        }

        public string Column { get; set; }
        public SortOrder Order { get; set; }

        public override string ToString() => Column + (Order == SortOrder.Descending ? " DESC" : " ASC");
    }
}
