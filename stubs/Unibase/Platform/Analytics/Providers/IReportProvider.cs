using System.Collections.Generic;
using Unibase.Platform.Analytics.Enums;
using Unibase.Platform.Analytics.Requests;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Analytics.Providers
{
    /// <summary>Stand-in (Unibase platform): a report over a data list: its columns, templates and click action.</summary>
    public interface IReportProvider
    {
        string Assembly { get; }
        string ReportName { get; }
        UniqueKey UniqueKey { get; }
        ReportType ReportType { get; }
        string StaticFilter { get; }
        UniqueKey DataListUniqueKey { get; }
        string DateColumn { get; }
        string OnClick { get; }
        List<ReportColumn> ReportColumns { get; }
        List<TemplateView> Templates { get; }
        string ReportGroupName { get; }
        string SearchColumns { get; }
    }
}
