using Unibase.Platform.Analytics.Enums;

namespace Unibase.Platform.Analytics.Requests
{
    /// <summary>Stand-in (Unibase platform): a column of a report.</summary>
    public class ReportColumn
    {
        public string ReportColumnName { get; set; }
        public DataType DataType { get; set; }
        public int SortIndex { get; set; }
    }
}
