/*
 * Declares the CRM module's UniqueKey values of kind UniqueType.Metaset, one per public static
 * field, so callers read a field instead of building the key themselves. Each key is made from the
 * same three KeyParameters values (Company, ModuleType, Module), then a name, the type, and a
 * final name. In all but one field those two names are the same literal and match the field name.
 * Apps and Reports build their keys the same way, using UniqueType.Object and UniqueType.Report
 * instead.
 */
using Unibase.Platform;
using Unibase.Platform.Keys;

namespace Galmelio.CRM
{
    /// <summary>
    /// The class is static, so it is never instantiated. Its field initializers run once when the
    /// type is initialized, and each KeyParameters expression is evaluated then rather than on
    /// every read. The fields are not readonly, so an assignment anywhere would replace the key
    /// that every later reader sees.
    /// </summary>
    public static class AppKeys
    {
        /// <summary>
        /// Pattern for every field below: the fourth and sixth arguments are the same literal, and
        /// the field is named after it. Apps.Cities is built from identical arguments except that
        /// it uses UniqueType.Object, so the same name yields a Metaset key here and an Object key
        /// there.
        /// </summary>
        public static UniqueKey Cities = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Cities", UniqueType.Metaset, "Cities");
        public static UniqueKey States = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "States", UniqueType.Metaset, "States");
        /// <summary>
        /// Unlike its neighbours, this key takes KeyParameters.App as its fourth argument instead
        /// of a literal, while the final name stays "ReportsGroup". Reports.Customers is the only
        /// other key in these classes built this way. Apps has no ReportsGroup field.
        /// </summary>
        public static UniqueKey ReportsGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Metaset, "ReportsGroup");
        public static UniqueKey Test_App = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Test_App", UniqueType.Metaset, "Test_App");
        public static UniqueKey MileageUnit = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MileageUnit", UniqueType.Metaset, "MileageUnit");
        public static UniqueKey Categories = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Categories", UniqueType.Metaset, "Categories");
        public static UniqueKey Expenses = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Expenses", UniqueType.Metaset, "Expenses");
        public static UniqueKey Sources = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Sources", UniqueType.Metaset, "Sources");
        /// <summary>
        /// Test_Lead has no counterpart in Apps, which declares Leads instead. The names differ, so
        /// the two are built from different literals and are separate keys.
        /// </summary>
        public static UniqueKey Test_Lead = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Test_Lead", UniqueType.Metaset, "Test_Lead");    
        public static UniqueKey LineofBusiness = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LineofBusiness", UniqueType.Metaset, "LineofBusiness");  
        public static UniqueKey Customers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Customers", UniqueType.Metaset, "Customers");  
        public static UniqueKey Districts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Districts", UniqueType.Metaset, "Districts");  
        public static UniqueKey Designations = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Designations", UniqueType.Metaset, "Designations");  
        public static UniqueKey Contacts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Contacts", UniqueType.Metaset, "Contacts");  
        public static UniqueKey WalletPayoutSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "WalletPayoutSettings", UniqueType.Metaset, "WalletPayoutSettings");
        public static UniqueKey Departments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Departments", UniqueType.Metaset, "Departments");
        public static UniqueKey Vendors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vendors", UniqueType.Metaset, "Vendors");
        public static UniqueKey Vehicle = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vehicle", UniqueType.Metaset, "Vehicle");
        public static UniqueKey Tasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks", UniqueType.Metaset, "Tasks");
        public static UniqueKey Pallettes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Pallettes", UniqueType.Metaset, "Pallettes");
        public static UniqueKey Roles = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Roles", UniqueType.Metaset, "Roles");
        public static UniqueKey Zones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Zones", UniqueType.Metaset, "Zones");
        public static UniqueKey Companies = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Companies", UniqueType.Metaset, "Companies");
        public static UniqueKey MileageSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MileageSettings", UniqueType.Metaset, "MileageSettings");
        public static UniqueKey Colors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Colors", UniqueType.Metaset, "Colors");
        public static UniqueKey ExpenseItem = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem", UniqueType.Metaset, "ExpenseItem");
        public static UniqueKey Warehouses = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Warehouses", UniqueType.Metaset, "Warehouses");
        public static UniqueKey Employees = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Employees", UniqueType.Metaset, "Employees");
        /// <summary>
        /// The underscore is kept in the field name and in both literals, and Apps.Vendors_Roles
        /// matches this exactly apart from its UniqueType.
        /// </summary>
        public static UniqueKey Vendors_Roles = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vendors_Roles", UniqueType.Metaset, "Vendors_Roles");
        public static UniqueKey RoleSetting = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RoleSetting", UniqueType.Metaset, "RoleSetting");
        /// <summary>
        /// Reports has no key with this exact name; its route-related keys are spelled
        /// RouteDefination and RouteNew.
        /// </summary>
        public static UniqueKey RouteDefinitions = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RouteDefinitions", UniqueType.Metaset, "RouteDefinitions");
    }
}
