using System.Collections.Generic;
using Unibase.Platform.Apps.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Navigation.Enums;

namespace Unibase.Platform.Navigation.Providers
{
    /// <summary>Stand-in (Unibase platform): a detail widget: a report row shown as labelled properties.</summary>
    public interface IDetailWidgetProvider
    {
        string Assembly { get; }
        string Title { get; }
        UniqueKey ReportUniqueId { get; }
        string Parameter { get; }
        UniqueKey UniqueKey { get; }
        WidgetFormat WidgetFormat { get; }
        WidgetType WidgetType { get; }
        ColumnWidth Width { get; }
        string WidgetLayoutUniqueName { get; }
        string WidgetDesignName { get; }
        UniqueKey AppUniqueId { get; }
        List<UniqueKey> AppProviders { get; }
        List<DetailWidgetProperty> DetailWidgetProperties();
        List<AppConfiguration> GetAppConfigurations();
    }
}
