/*
 * Lists the CRM module's report keys as public static UniqueKey fields. Each is created once, at
 * type initialization, with UniqueType.Report from KeyParameters.Company, ModuleType and Module
 * plus a report name. Report names do not follow the names in Apps and AppKeys: some are singular
 * (City, State, District), some carry suffixes such as _report or _new, and casing varies. No
 * fixed rule in these fields maps an app name to its report name. The name is passed twice as the
 * same literal, except for Customers, whose fourth argument is KeyParameters.App.
 */
using Unibase.Platform;
using Unibase.Platform.Keys;

namespace Galmelio.CRM
{
    /// <summary>
    /// As with Apps and AppKeys, this holder is never instantiated, its non-readonly fields can be
    /// reassigned, and each initializer is evaluated once rather than on every read.
    /// </summary>
    public static class Reports
    {
        public static UniqueKey SourcesReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SourcesReport", UniqueType.Report, "SourcesReport");
        /// <summary>
        /// City is singular, while the matching Apps and AppKeys fields are named Cities. State and
        /// District below follow the same singular form against States and Districts.
        /// </summary>
        public static UniqueKey City = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "City", UniqueType.Report, "City");
        public static UniqueKey Expense_report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Expense_report", UniqueType.Report, "Expense_report");
        /// <summary>
        /// Customers takes KeyParameters.App as its fourth argument where the other reports pass a
        /// literal. The only other key built this way is AppKeys.ReportsGroup. Apps.Customers, by
        /// contrast, passes the literal "Customers" in that position.
        /// </summary>
        public static UniqueKey Customers= new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "Customers");
        public static UniqueKey State = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "State", UniqueType.Report, "State");
        public static UniqueKey Test_App_Report  = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Test_App_Report", UniqueType.Report, "Test_App_Report");
        /// <summary>
        /// Lower-case names such as mileageunit_new, expensecategoriesreport and colorreport are
        /// passed exactly as written, so both literals keep this spelling and casing.
        /// </summary>
        public static UniqueKey mileageunit_new  = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "mileageunit_new", UniqueType.Report, "mileageunit_new");
        public static UniqueKey expensecategoriesreport  = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "expensecategoriesreport", UniqueType.Report, "expensecategoriesreport");
        public static UniqueKey Pallettes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Pallettes", UniqueType.Report, "Pallettes");
        public static UniqueKey LeadReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LeadReport", UniqueType.Report, "LeadReport");
        public static UniqueKey LineofBusiness = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LineofBusiness", UniqueType.Report, "LineofBusiness");
        public static UniqueKey Tasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks", UniqueType.Report, "Tasks");
        public static UniqueKey District = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "District", UniqueType.Report, "District");
        public static UniqueKey Designations = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Designations", UniqueType.Report, "Designations");
        public static UniqueKey Contact = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Contact", UniqueType.Report, "Contact");
        public static UniqueKey Wallet_Payout_Settings_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Wallet_Payout_Settings_Report", UniqueType.Report, "Wallet_Payout_Settings_Report");
        /// <summary>
        /// Versions_Report has no counterpart of any spelling in Apps or AppKeys.
        /// </summary>
        public static UniqueKey Versions_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Versions_Report", UniqueType.Report, "Versions_Report");
        public static UniqueKey Department = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Department", UniqueType.Report, "Department");
        public static UniqueKey Roles = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Roles", UniqueType.Report, "Roles");
        public static UniqueKey PhoneBook = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PhoneBook", UniqueType.Report, "PhoneBook");
        public static UniqueKey vehicles_report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "vehicles_report", UniqueType.Report, "vehicles_report");
        public static UniqueKey Zones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Zones", UniqueType.Report, "Zones");
        public static UniqueKey Companies = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Companies", UniqueType.Report, "Companies");
        public static UniqueKey mileagesettings_report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "mileagesettings_report", UniqueType.Report, "mileagesettings_report");
        public static UniqueKey colorreport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "colorreport", UniqueType.Report, "colorreport");
        /// <summary>
        /// expenseitem_new_report and ExpenseItem_Report (near the end) are two distinct keys built
        /// from different literals. Both relate by name to Apps.ExpenseItem, and neither replaces
        /// the other here.
        /// </summary>
        public static UniqueKey expenseitem_new_report  = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "expenseitem_new_report", UniqueType.Report, "expenseitem_new_report");
        public static UniqueKey Vendors  = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vendors", UniqueType.Report, "Vendors");
        public static UniqueKey Warehouses  = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Warehouses", UniqueType.Report, "Warehouses");
        public static UniqueKey Employees = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Employees", UniqueType.Report, "Employees");
        public static UniqueKey RoleSetting_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RoleSetting_Report", UniqueType.Report, "RoleSetting_Report");
        /// <summary>
        /// RouteDefination is spelled differently from Apps.RouteDefinitions and
        /// AppKeys.RouteDefinitions. The literal is passed as written, so renaming it changes the
        /// arguments the key is built from.
        /// </summary>
        public static UniqueKey RouteDefination = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RouteDefination", UniqueType.Report, "RouteDefination");
        /// <summary>
        /// RouteNew shares no name with Apps.Routes; the two keys are built from different
        /// literals.
        /// </summary>
        public static UniqueKey RouteNew = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RouteNew", UniqueType.Report, "RouteNew");
        /// <summary>
        /// Last report key. A new one follows the same pattern: the name repeated as the fourth and
        /// sixth arguments, with UniqueType.Report as the fifth.
        /// </summary>
        public static UniqueKey ExpenseItem_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem_Report", UniqueType.Report, "ExpenseItem_Report");
    }
}
