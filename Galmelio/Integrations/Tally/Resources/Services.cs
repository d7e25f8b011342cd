using Galmelio.Integrations.Tally.Resources;
using Unibase.Platform.Keys;

namespace Galmelio.Integrations.Tally.Resources
{
    /// <summary>
    /// Shared key parts for this integration. These values match the first four arguments passed to
    /// every UniqueKey in Services.
    /// </summary>
    static class KeyParameters
    {
        public static string Company = "Galmelio";
        public static ModuleType ModuleType = ModuleType.Integration;
        public static string Module = "Integration";
        public static string App = "Tally";
    }

    /// <summary>
    /// Service keys that identify each data-sync provider of the integration. Every key shares the
    /// same company, module type, module and app, and the type is always Service, so only the final
    /// name tells them apart.
    /// </summary>
    public class Services
    {
        /// <summary>
        /// TALLY Provider Service
        /// </summary>
        public static UniqueKey TallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "TallyProvider");
        /// <summary>
        /// ItemGroup TALLY Provider Service
        /// </summary>
        public static UniqueKey ItemGroupTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "ItemGroupTallyProvider");
        /// <summary>
        /// Item TALLY Provider Service
        /// </summary>
        public static UniqueKey ItemTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "ItemTallyProvider");
        /// <summary>
        /// LedgerGroup TALLY Provider Service
        /// </summary>
        public static UniqueKey LedgerGroupTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "LedgerGroupTallyProvider");
        /// <summary>
        /// Ledger TALLY Provider Service
        /// </summary>
        public static UniqueKey LedgerTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "LedgerTallyProvider");
        /// <summary>
        /// Organization TALLY Provider Service
        /// </summary>
        public static UniqueKey OrganizationTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "OrganizationTallyProvider");
        /// <summary>
        /// VoucherType TALLY Provider Service
        /// </summary>
        public static UniqueKey VoucherTypeTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "VoucherTypeTallyProvider");
        /// <summary>
        /// Unit TALLY Provider Service
        /// </summary>
        public static UniqueKey UnitTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "UnitTallyProvider");
        /// <summary>
        /// LoB TALLY Provider Service
        /// </summary>
        public static UniqueKey LoBTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "LoBTallyProvider");
        /// <summary>
        /// Branch TALLY Provider Service
        /// </summary>
        public static UniqueKey BranchTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "BranchTallyProvider");
        /// <summary>
        /// Voucher TALLY Provider Service
        /// </summary>
        public static UniqueKey VoucherTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "VoucherTallyProvider");
        /// <summary>
        /// Invoice TALLY Provider Service
        /// </summary>
        public static UniqueKey InvoiceTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "InvoiceTallyProvider");
        /// <summary>
        /// Payments TALLY Provider Service
        /// </summary>
        public static UniqueKey PaymentsTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "PaymentsTallyProvider");
        /// <summary>
        /// Journal TALLY Provider Service
        /// </summary>
        public static UniqueKey JournalTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "JournalTallyProvider");
        /// <summary>
        /// DC TALLY Provider Service
        /// </summary>
        public static UniqueKey DcTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "DcTallyProvider");
        /// <summary>
        /// PaymentVoucher TALLY Provider Service
        /// </summary>
        public static UniqueKey PaymentVoucherTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "PaymentVoucherTallyProvider");
        /// <summary>
        /// InventoryVoucher TALLY Provider Service
        /// </summary>
        public static UniqueKey InventoryVoucherTallyProvider = new UniqueKey("Galmelio", ModuleType.Integration, "Integration", "Tally", UniqueType.Service, "InventoryVoucherTallyProvider");
    }

}
