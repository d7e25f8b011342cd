using Unibase.Platform.Keys;

namespace Galmelio.Support
{
    /// <summary>
    /// Uses the same area names as AppKeys, and every key takes its name from its field through
    /// nameof; only UniqueType.App sets these keys apart from the AppKeys entries of the same name.
    /// </summary>
    public static class Apps
    {
        public static UniqueKey SupportSettings = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(SupportSettings), UniqueType.App, nameof(SupportSettings));
        public static UniqueKey Support = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(Support), UniqueType.App, nameof(Support));
        public static UniqueKey LevelGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(LevelGroups), UniqueType.App, nameof(LevelGroups));
        public static UniqueKey TicketGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(TicketGroups), UniqueType.App, nameof(TicketGroups));
        public static UniqueKey ServiceCall = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(ServiceCall), UniqueType.App, nameof(ServiceCall));
        public static UniqueKey SLAPolicy = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(SLAPolicy), UniqueType.App, nameof(SLAPolicy));
        public static UniqueKey IssueGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, nameof(IssueGroups), UniqueType.App, nameof(IssueGroups));
    }
}
