/*
 * Defines permission keys of type UniqueType.Permission for each Support area from the shared
 * KeyParameters values. Unlike the other key classes, the fourth argument is a fixed string, while
 * the sixth comes from nameof of the field.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Support
{
    public static class RoleSettings
    {
        /// <summary>
        /// The fourth argument here is "Units", whereas the other entries use their area name.
        /// </summary>
        public static UniqueKey ViewSupportSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Units", UniqueType.Permission, nameof(ViewSupportSettings));
        public static UniqueKey ViewLevelGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "LevelGroups", UniqueType.Permission, nameof(ViewLevelGroups));
        public static UniqueKey ViewTicketGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TicketGroups", UniqueType.Permission, nameof(ViewTicketGroups));
        public static UniqueKey ViewServiceCall = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ServiceCall", UniqueType.Permission, nameof(ViewServiceCall));
        public static UniqueKey ViewSLAPolicy = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "SLAPolicy", UniqueType.Permission, nameof(ViewSLAPolicy));
        public static UniqueKey ViewIssueGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "IssueGroups", UniqueType.Permission, nameof(ViewIssueGroups));
        public static UniqueKey ViewSupport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Support", UniqueType.Permission, nameof(ViewSupport));
    }
}
