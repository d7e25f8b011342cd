/*
 * Defines the fixed UniqueKey identifiers that this module's apps, app entries, actions, reports
 * and role settings are known by. Every key is built from the same first three values in
 * KeyParameters (company, module type, module), then a fourth value, a UniqueType and a final
 * name. The fourth value is either the shared App name or the entry's own name. The nested classes
 * only group keys by purpose, and other code reads them as static fields; for example, an action
 * provider returns Actions.UpdateConfirmedCountTarget as its identity.
 */
using System;
using System.Data.Common;
using Unibase.Platform.Keys;

namespace Galmelio.TM
{
    public class Resources
    {
        /// <summary>
        /// The shared leading arguments for every key below. They are read when each key-holding
        /// class runs its static initializers, so all keys in this file start with the same three
        /// values.
        /// </summary>
        private static class KeyParameters
        {
            public static string Company = "Galmelio";
            public static ModuleType ModuleType = ModuleType.App;
            public static string Module = "TM";
            /// <summary>
            /// Used as the fourth argument by keys that are not tied to one entry: the actions, the
            /// report-builder reports, AppKeys.ReportsGroup and the report permissions. Other keys
            /// pass their own entry name in that position instead.
            /// </summary>
            public static string App = "Targets";
        }

        /// <summary>
        /// Group-level keys (UniqueType.Group) whose fourth and last arguments are both the entry
        /// name. AppKeys repeats TargetGroup, TargetProviders and Targets with UniqueType.App, so
        /// the type argument alone distinguishes Apps.TargetGroup from AppKeys.TargetGroup.
        /// </summary>
        public static class Apps
        {
            public static UniqueKey TargetGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TargetGroup", UniqueType.Group, "TargetGroup");

            public static UniqueKey TargetProviders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TargetProviders", UniqueType.Group, "TargetProviders");

            public static UniqueKey Targets = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Targets", UniqueType.Group, "Targets");
        }

        public static class AppKeys
        {
            public static UniqueKey TargetGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TargetGroup", UniqueType.App, "TargetGroup");

            public static UniqueKey TargetProviders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TargetProviders", UniqueType.App, "TargetProviders");

            /// <summary>
            /// Unlike its siblings, this key passes App rather than its own name as the fourth
            /// argument. It shares the final name "ReportsGroup" with Reports.ReportsGroup and
            /// differs from it only in UniqueType (App versus Report).
            /// </summary>
            public static UniqueKey ReportsGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.App, "ReportsGroup");

            public static UniqueKey Targets = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Targets", UniqueType.App, "Targets");
        }

        /// <summary>
        /// The first two keys use UniqueType.Action. The other six use UniqueType.Group and take
        /// their final name from nameof, so renaming one of those fields also changes the key it
        /// produces.
        /// </summary>
        public static class Actions
        {
            public static UniqueKey TargetSaveBreakupTenureDates = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "TargetSaveBreakupTenureDates");
            public static UniqueKey DeleteContactTarget = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "DeleteContactTarget");
            public static UniqueKey Reports = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Group, nameof(Reports));
            /// <summary>
            /// ConfirmedCountStageChangeActionProvider returns this key both as its UniqueId and as
            /// the only entry in its AppliedApps.
            /// </summary>
            public static UniqueKey UpdateConfirmedCountTarget = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Group, nameof(UpdateConfirmedCountTarget));
            public static UniqueKey LeadsCountTargetPostAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Group, nameof(LeadsCountTargetPostAction));
            public static UniqueKey UpdateInvoiceTarget = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Group, nameof(UpdateInvoiceTarget));
            public static UniqueKey PointsAchievementTarget = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Group, nameof(PointsAchievementTarget));
            public static UniqueKey ToUpdateTargetAchievements = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Group, nameof(ToUpdateTargetAchievements));
        }

        /// <summary>
        /// Report keys, all with UniqueType.Report. The three per-entry reports (providers, group,
        /// targets) pass their own name as the fourth argument, while the report-builder keys pass
        /// App.
        /// </summary>
        public class Reports
        {
            public static UniqueKey Target_Providers_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Target_Providers_Report", UniqueType.Report, "Target_Providers_Report");

            public static UniqueKey Target_Group_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Target_Group_Report", UniqueType.Report, "Target_Group_Report");

            /// <summary>
            /// These seven keys differ only in their final name; all share App as the fourth
            /// argument and UniqueType.Report.
            /// </summary>
            public static UniqueKey ReportBuilder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "ReportBuilder");
            public static UniqueKey ReportsGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "ReportsGroup");
            public static UniqueKey ReportDetail = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "ReportDetail");
            public static UniqueKey ReportColumns = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "ReportColumns");
            public static UniqueKey ChartColumns = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "ChartColumns");
            public static UniqueKey DynamicFilters = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "DynamicFilters");
            public static UniqueKey ReportRoleSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Report, "ReportRoleSettings");
            public static UniqueKey Targets_Report = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Targets_Report", UniqueType.Report, "Targets_Report");

        }

        /// <summary>
        /// Permission keys with UniqueType.RoleSetting. The view keys for the three entries use the
        /// entry name as the fourth argument. The report and report-group permissions use App and
        /// take their names from nameof.
        /// </summary>
        public static class RoleSettings
        {
            public static UniqueKey ViewTargetProviders = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TargetProviders", UniqueType.RoleSetting, "ViewTargetProviders");

            public static UniqueKey ViewTargetGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TargetGroup", UniqueType.RoleSetting, "ViewTargetGroup");


            /// <summary>
            /// The report permissions, from CreateReport through ExportReport, each get their final
            /// name from nameof, so the field name and the key name always match.
            /// </summary>
            public static UniqueKey CreateReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(CreateReport));
            public static UniqueKey ViewReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(ViewReport));
            public static UniqueKey UpdateReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(UpdateReport));
            public static UniqueKey DeleteReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(DeleteReport));
            public static UniqueKey ManageReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(ManageReport));
            public static UniqueKey AdministrateReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(AdministrateReport));
            public static UniqueKey DuplicateReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(DuplicateReport));
            public static UniqueKey EditReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(EditReport));
            public static UniqueKey ExportReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(ExportReport));
            /// <summary>
            /// Report-group permissions follow the same pattern as the report permissions above,
            /// with App as the fourth argument and nameof for the final name.
            /// </summary>
            public static UniqueKey CreateReportGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(CreateReportGroup));
            public static UniqueKey ViewReportGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(ViewReportGroup));
            public static UniqueKey UpdateReportGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(UpdateReportGroup));
            public static UniqueKey DeleteReportGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(DeleteReportGroup));
            public static UniqueKey ManageReportGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(ManageReportGroup));
            public static UniqueKey AdministrateReportGroup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.RoleSetting, nameof(AdministrateReportGroup));
            /// <summary>
            /// Passes the literal "Targets" rather than KeyParameters.App, so changing App would
            /// leave this key unchanged even though the two values are currently equal.
            /// </summary>
            public static UniqueKey ViewTargets = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Targets", UniqueType.RoleSetting, "ViewTargets");
        }
    }
}
