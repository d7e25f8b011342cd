/*
 * Defines the service keys for the Busy integration's providers. Each UniqueKey combines the
 * shared company, module type, module and app values from KeyParameters with UniqueType.Service
 * and a name of its own.
 */
using Unibase.Platform;
using Unibase.Platform.Keys;

namespace Galmelio.Integrations.Busy.Resources
{
    /// <summary>
    /// Supplies the four shared parts of every key in Services.
    /// </summary>
    internal static class KeyParameters
    {
        public static string Company = "Galmelio";
        public static ModuleType ModuleType = ModuleType.Integration;
        public static string Module = "Integration";
        public static string App = "Busy";
    }
    public class Services
    {
        public Services()
        {

        }
        /// <summary>
        /// The keys differ only in their final name, which matches the field name.
        /// </summary>
        public static UniqueKey ItemBusyProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Service, "ItemBusyProvider");
        public static UniqueKey LedgerBusyProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Service, "LedgerBusyProvider");
        public static UniqueKey PaymentsBusyProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Service, "PaymentsBusyProvider");
        public static UniqueKey UnitBusyProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Service, "UnitBusyProvider");
        public static UniqueKey VoucherBusyProvider = new(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Service, "VoucherBusyProvider");
    }
}
