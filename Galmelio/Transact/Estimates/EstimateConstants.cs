/*
 * Names the estimate module's actions and apps: the app, package and module names, each action's
 * method name and description, the unique names and one role setting. Each action's unique name is
 * the package, app and module joined by underscores and followed by the method name, as in
 * galmelio_transact_estimates_voidestimate.
 */
namespace Galmelio.Transact.Estimates
{
    /// <summary>App name of the estimate methods.</summary>
    public static class AppName
    {
        public const string transact = "transact";
    }

    /// <summary>Package name of the estimate methods.</summary>
    public static class PackageName
    {
        public const string galmelio = "galmelio";
    }

    /// <summary>Module name of the estimate methods.</summary>
    public static class ModuleName
    {
        public const string estimates = "estimates";
    }

    /// <summary>Method names of the estimate actions.</summary>
    public static class ActionMethodName
    {
        /// <summary>
        /// Each method name matches the last segment of the corresponding
        /// galmelio_transact_estimates_ unique name.
        /// </summary>
        public const string adjustestimateitem = "adjustestimateitem";
        public const string voidestimate = "voidestimate";
        public const string confirmestimate = "confirmestimate";
        public const string confirmorrejectestimate = "confirmorrejectestimate";
    }

    /// <summary>Descriptions of the estimate actions.</summary>
    public static class ActionMethodDescription
    {
        /// <summary>
        /// Descriptions are the method names written out with spaces, e.g. "voidestimate" becomes
        /// "void estimate".
        /// </summary>
        public const string voidestimate = "void estimate";
        public const string confirmestimate = "confirm estimate";
        public const string confirmorrejectestimate = "confirm or reject estimate";
    }

    /// <summary>Unique names of the estimate actions and of the estimate apps.</summary>
    public static class UniqueName
    {
        public const string galmelio_transact_estimates_adjustestimateitem = "galmelio_transact_estimates_adjustestimateitem";
        public const string galmelio_transact_estimates_voidestimate = "galmelio_transact_estimates_voidestimate";
        public const string galmelio_transact_estimates_confirmestimate = "galmelio_transact_estimates_confirmestimate";
        public const string galmelio_transact_estimates_confirmorrejectestimate = "galmelio_transact_estimates_confirmorrejectestimate";
        /// <summary>
        /// The last four unique names are app keys of the sales and purchase estimate and contract
        /// apps, not action names.
        /// </summary>
        public const string Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate";
        public const string Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate = "Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate";
        public const string Galmelio_Extension_Transact_SalesContract_App_SalesContract = "Galmelio_Extension_Transact_SalesContract_App_SalesContract";
        public const string Galmelio_Extension_Transact_PurchaseContract_App_PurchaseContract = "Galmelio_Extension_Transact_PurchaseContract_App_PurchaseContract";
    }

    /// <summary>Role settings (permissions) the estimate screens check.</summary>
    public static class RoleSetting
    {
        /// <summary>
        /// Key of the role setting that governs showing prices on sales estimates.
        /// </summary>
        public const string Galmelio_Extension_Transact_SalesEstimate_RoleSetting_ShowPriceSalesEstimate = "Galmelio_Extension_Transact_SalesEstimate_RoleSetting_ShowPriceSalesEstimate";
    }
}
