using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Analytics.Infos
{
    /// <summary>Stand-in (Unibase platform): a report of the analytics module (table unibase_reports):
    /// its unique name and the SQL it runs.</summary>
    public class Report : BaseInfo, IInfo
    {
        public long ReportId { get; set; }
        public string ReportName { get; set; }
        public string UniqueName { get; set; }
        public string Query { get; set; }

        public new enum Property { ReportId, ReportName, UniqueName, Query }

        public string __TableName => "unibase_reports";

        public SortList GetDefaultSort() => new SortList { new Sort("reportid") };
    }
}
