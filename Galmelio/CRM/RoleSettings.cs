/*
 * Holds the module's view permission keys as static fields, built once when the class is first
 * used. Every key starts with the same three parts, KeyParameters.Company, ModuleType and Module.
 * Next comes an area name, then UniqueType.View, and last a name that in each case equals the
 * field's own name.
 */
using Unibase.Platform.Keys;

namespace Galmelio.CRM
{
    public static class RoleSettings
    {       
        /// <summary>
        /// Pattern for the keys below: the fourth argument is the area name and the last is "View"
        /// plus that area, so ViewCities carries "Cities" and "ViewCities".
        /// </summary>
        public static UniqueKey ViewCities = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Cities", UniqueType.View, "ViewCities");
        /// <summary>
        /// Unlike the rest, this key takes KeyParameters.App as its fourth part rather than a
        /// literal. It is separate from ViewCustomers, which uses "Customers".
        /// </summary>
        public static UniqueKey ViewCustomer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.View, "ViewCustomer");
        public static UniqueKey ViewStates = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "States", UniqueType.View, "ViewStates");
        /// <summary>
        /// Area names keep underscores as written, here and in Test_Lead and Vendors_Roles, and the
        /// final name copies them after "View".
        /// </summary>
        public static UniqueKey ViewTest_App = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Test_App", UniqueType.View, "ViewTest_App");
        public static UniqueKey ViewMileageUnit = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MileageUnit", UniqueType.View, "ViewMileageUnit");
        public static UniqueKey ViewCategories = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Categories", UniqueType.View, "ViewCategories");
        public static UniqueKey ViewExpenses = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Expenses", UniqueType.View, "ViewExpenses");
        public static UniqueKey ViewPallettes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Pallettes", UniqueType.View, "ViewPallettes");
        public static UniqueKey ViewTest_Lead = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Test_Lead", UniqueType.View, "ViewTest_Lead");
        public static UniqueKey ViewLineofBusiness = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LineofBusiness", UniqueType.View, "ViewLineofBusiness");
        public static UniqueKey ViewCustomers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Customers", UniqueType.View, "ViewCustomers");
        public static UniqueKey ViewDistricts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Districts", UniqueType.View, "ViewDistricts");
        public static UniqueKey ViewDesignations = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Designations", UniqueType.View, "ViewDesignations");
        public static UniqueKey ViewContacts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Contacts", UniqueType.View, "ViewContacts");
        public static UniqueKey ViewWalletPayoutSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "WalletPayoutSettings", UniqueType.View, "ViewWalletPayoutSettings");
        public static UniqueKey ViewVendors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vendors", UniqueType.View, "ViewVendors");
        public static UniqueKey ViewVehicle = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vehicle", UniqueType.View, "ViewVehicle");
        public static UniqueKey ViewVersions = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Versions", UniqueType.View, "ViewVersions");
        public static UniqueKey ViewDepartments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Departments", UniqueType.View, "ViewDepartments");
        public static UniqueKey ViewRoles = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Roles", UniqueType.View, "ViewRoles");
        public static UniqueKey ViewPhoneBook = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PhoneBook", UniqueType.View, "ViewPhoneBook");
        public static UniqueKey ViewZones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Zones", UniqueType.View, "ViewZones");
        public static UniqueKey ViewCompanies = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Companies", UniqueType.View, "ViewCompanies");
        public static UniqueKey ViewMileageSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MileageSettings", UniqueType.View, "ViewMileageSettings");
        public static UniqueKey ViewColors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Colors", UniqueType.View, "ViewColors");
        public static UniqueKey ViewExpenseItem = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem", UniqueType.View, "ViewExpenseItem");
        /// <summary>
        /// Here the fourth part is "ViewWarehouses", the same text as the final name, where the
        /// other literal keys pass the bare area name such as "Vehicle".
        /// </summary>
        public static UniqueKey ViewWarehouses = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ViewWarehouses", UniqueType.View, "ViewWarehouses");
        public static UniqueKey ViewEmployees = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Employees", UniqueType.View, "ViewEmployees");
        public static UniqueKey ViewVendors_Roles = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vendors_Roles", UniqueType.View, "ViewVendors_Roles");
        /// <summary>
        /// RoleSetting and Roles are distinct areas with their own keys.
        /// </summary>
        public static UniqueKey ViewRoleSetting = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RoleSetting", UniqueType.View, "ViewRoleSetting");
        /// <summary>
        /// RouteDefinitions and Routes are separate keys, though the Route info class reads the
        /// galmeliocrm_routedefinition table.
        /// </summary>
        public static UniqueKey ViewRouteDefinitions = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RouteDefinitions", UniqueType.View, "ViewRouteDefinitions");
        public static UniqueKey ViewRoutes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Routes", UniqueType.View, "ViewRoutes");
        public static UniqueKey ViewTestBase = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TestBase", UniqueType.View, "ViewTestBase");
    }
}
