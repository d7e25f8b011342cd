/*
 * Holds the Transact module's company, module type, module and app identifiers as assignable
 * static fields.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Transact
{
    internal static class KeyParameters
    {
        public static string Company = "Galmelio";
        public static ModuleType ModuleType = ModuleType.Sales;  
        
        public static string Module = "Transact";
        public static string App = "Transact";
    }
}
