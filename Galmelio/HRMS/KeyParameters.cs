/*
 * Static company, module type, module and app values, held in public fields that are not readonly
 * and can be reassigned.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Hrms
{
    internal static class KeyParameters
    {
        public static string Company = "Galmelio";
        public static ModuleType ModuleType = ModuleType.Extensions;
        public static string Module = "Hrms";
        public static string App = "Payroll";
    }
}
