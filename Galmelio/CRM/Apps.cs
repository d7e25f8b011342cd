/*
 * Holds the CRM module's UniqueKey values of kind UniqueType.Object, one per public static field.
 * Each is built once, at type initialization, from KeyParameters.Company, ModuleType and Module
 * plus a name passed twice as the same literal, matching the field. Most names repeat those in
 * AppKeys, whose keys differ only by using UniqueType.Metaset, so one name gives an Object key
 * here and a Metaset key there. Ten names exist only here: Customer, Integrator, Leads, PhoneBook,
 * Routes, Groups, TestApp, TestBase, Base and Visitors. No field in this class uses
 * KeyParameters.App.
 */
using System;
using Unibase.Platform;
using Unibase.Platform.Keys;

namespace Galmelio.CRM
{
    /// <summary>
    /// The class is static and never instantiated. Its fields are not readonly, so an assignment
    /// anywhere changes the key for all later readers. Declaration order only sets the order in
    /// which the initializers run.
    /// </summary>
    public static class Apps
    {
        /// <summary>
        /// Customer (singular) and Customers further down are separate fields built from different
        /// literals. They are two keys, not aliases of one another.
        /// </summary>
        public static UniqueKey Customer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Customer", UniqueType.Object, "Customer");
        public static UniqueKey States = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "States", UniqueType.Object, "States");
        public static UniqueKey Cities = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Cities", UniqueType.Object, "Cities");
        /// <summary>
        /// Test_App and TestApp (declared near the end) differ only by the underscore, so they are
        /// two distinct keys. AppKeys declares only the underscored form.
        /// </summary>
        public static UniqueKey Test_App = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Test_App", UniqueType.Object, "Test_App");
        public static UniqueKey MileageUnit = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MileageUnit", UniqueType.Object, "MileageUnit");
        public static UniqueKey Expenses = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Expenses", UniqueType.Object, "Expenses");
        public static UniqueKey Categories = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Categories", UniqueType.Object, "Categories");
        public static UniqueKey Pallettes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Pallettes", UniqueType.Object, "Pallettes");
        public static UniqueKey Colors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Colors", UniqueType.Object, "Colors");
        public static UniqueKey Sources = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Sources", UniqueType.Object, "Sources");
        public static UniqueKey Integrator = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Integrator", UniqueType.Object, "Integrator");
        /// <summary>
        /// Leads has no Metaset key in AppKeys, which declares Test_Lead instead, and Reports
        /// declares LeadReport. None of these three names match, so none of the keys share a name.
        /// </summary>
        public static UniqueKey Leads = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Leads", UniqueType.Object, "Leads");
        public static UniqueKey LineofBusiness = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LineofBusiness", UniqueType.Object, "LineofBusiness");
        public static UniqueKey Customers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Customers", UniqueType.Object, "Customers");
        public static UniqueKey Districts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Districts", UniqueType.Object, "Districts");
        public static UniqueKey Designations = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Designations", UniqueType.Object, "Designations");
        public static UniqueKey Contacts = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Contacts", UniqueType.Object, "Contacts");
        public static UniqueKey WalletPayoutSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "WalletPayoutSettings", UniqueType.Object, "WalletPayoutSettings");
        public static UniqueKey Departments = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Departments", UniqueType.Object, "Departments");
        public static UniqueKey Vendors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vendors", UniqueType.Object, "Vendors");
        public static UniqueKey Vehicle = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vehicle", UniqueType.Object, "Vehicle");
        public static UniqueKey Tasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Tasks", UniqueType.Object, "Tasks");
        public static UniqueKey Roles = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Roles", UniqueType.Object, "Roles");
        /// <summary>
        /// PhoneBook appears here and in Reports, but AppKeys has no field of that name.
        /// </summary>
        public static UniqueKey PhoneBook = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PhoneBook", UniqueType.Object, "PhoneBook");
        public static UniqueKey Zones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Zones", UniqueType.Object, "Zones");
        public static UniqueKey Companies = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Companies", UniqueType.Object, "Companies");
        public static UniqueKey Warehouses = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Warehouses", UniqueType.Object, "Warehouses");
        public static UniqueKey MileageSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "MileageSettings", UniqueType.Object, "MileageSettings");
        public static UniqueKey ExpenseItem = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ExpenseItem", UniqueType.Object, "ExpenseItem");
        public static UniqueKey Employees = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Employees", UniqueType.Object, "Employees");
        public static UniqueKey Vendors_Roles = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Vendors_Roles", UniqueType.Object, "Vendors_Roles");
        public static UniqueKey RoleSetting = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RoleSetting", UniqueType.Object, "RoleSetting");
        public static UniqueKey RouteDefinitions = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "RouteDefinitions", UniqueType.Object, "RouteDefinitions");
        /// <summary>
        /// Routes has no matching name in AppKeys or Reports; the route-related report keys there
        /// are RouteNew and RouteDefination.
        /// </summary>
        public static UniqueKey Routes = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Routes", UniqueType.Object, "Routes");
        public static UniqueKey Groups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Groups", UniqueType.Object, "Groups");
        public static UniqueKey TestApp = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TestApp", UniqueType.Object, "TestApp");
        public static UniqueKey TestBase = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TestBase", UniqueType.Object, "TestBase");
        /// <summary>
        /// Base and TestBase are each their own key. Nothing in these classes links them to one
        /// another beyond the shared KeyParameters prefix.
        /// </summary>
        public static UniqueKey Base = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Base", UniqueType.Object, "Base");
        /// <summary>
        /// Visitors is the last key. A new key follows the same argument pattern, and because the
        /// name is passed as a literal twice, both copies are edited together to keep that pattern.
        /// </summary>
        public static UniqueKey Visitors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Visitors", UniqueType.Object, "Visitors");



    }
}
