/*
 * Holds the SMS widget layout key, built from the shared KeyParameters with
 * UniqueType.WidgetLayout.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Communications.Resources
{
    public class WidgetLayout
    {
        public WidgetLayout()
        {
        }
        public static UniqueKey WidgetLayoutSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.WidgetLayout, "widget_layout_sms");
    }
}
