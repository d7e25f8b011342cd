/*
 * Holds one key per Support area, each of type UniqueType.AppKey and built from the shared
 * company, module type and module values in KeyParameters.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Support
{
    public static class AppKeys
    {
        /// <summary>
        /// The fourth and sixth arguments are both nameof of the field, so renaming a field changes
        /// the key it produces.
        /// </summary>
        public static UniqueKey SupportSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(SupportSettings), UniqueType.AppKey, nameof(SupportSettings));
        public static UniqueKey LevelGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(LevelGroups), UniqueType.AppKey, nameof(LevelGroups));
        public static UniqueKey TicketGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(TicketGroups), UniqueType.AppKey, nameof(TicketGroups));
        public static UniqueKey ServiceCall = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(ServiceCall), UniqueType.AppKey, nameof(ServiceCall));
        public static UniqueKey SLAPolicy = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(SLAPolicy), UniqueType.AppKey, nameof(SLAPolicy));
        public static UniqueKey IssueGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(IssueGroups), UniqueType.AppKey, nameof(IssueGroups));
        public static UniqueKey Support = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(Support), UniqueType.AppKey, nameof(Support));
    }
}
