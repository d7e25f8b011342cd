/*
 * Holds the default SMS widget key, which the SMS detail widget uses as both its UniqueKey and its
 * AppUniqueId.
 */
using Unibase.Platform.Keys;
using Unibase.Platform.Themes.Enums;

namespace Galmelio.Communications.Resources
{
    public class Widgets
    {
        public Widgets()
        {
        }
        public static UniqueKey SmsDefaultWidget = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Widget, "sms_default_widget");
    }
}
