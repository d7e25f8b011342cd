using Unibase.Platform.Keys;

namespace Unibase.Platform.Apps.Providers
{
    /// <summary>Stand-in (Unibase platform): a widget placed in a portlet of an app's page.</summary>
    public class PortletWidget
    {
        public string PortletName { get; set; }
        public int PortletIndex { get; set; }
        public int WidgetIndex { get; set; }
        public UniqueKey WidgetUniqueId { get; set; }
    }
}
