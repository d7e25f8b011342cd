/*
 * Holds the company, module type, module and default app values that the key classes here build
 * from.
 */
using Unibase.Platform.Keys;
namespace Galmelio.Paybacks;

internal static class KeyParameters
{
    public static string Company = "Galmelio";
    public static ModuleType ModuleType = ModuleType.Application;
    public static string Module = "Paybacks";
    public static string App = "Coupons";
}
