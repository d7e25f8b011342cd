/*
 * Keeps the company, module type and module values that the Support key classes pass to UniqueKey.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Support
{
    internal static class KeyParameters
    {
        public static string Company = "Galmelio";
        public static ModuleType ModuleType = ModuleType.CRM;
        public static string Module = "Support";
        public static string App = "Support";
    }
}
