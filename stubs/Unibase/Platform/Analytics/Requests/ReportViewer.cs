using System.Collections.Generic;

namespace Unibase.Platform.Analytics.Requests
{
    /// <summary>Stand-in (Unibase platform): a request to run a report with its inputs and period.</summary>
    public class ReportViewer
    {
        public long ReportId { get; set; }
        public List<HiddenParameters> InputParameters { get; set; }
        public bool IsJson { get; set; }
        public bool IsStaticReport { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }
}
