using Unibase.Platform.Keys;

namespace Unibase.Platform.Automation.Resources
{
    /// <summary>Stand-in (Unibase platform): the keys of the automation apps.</summary>
    public static class Apps
    {
        public static UniqueKey NotificationRule = new UniqueKey("Unibase", ModuleType.App, "Automation", "NotificationRule", UniqueType.App, "NotificationRule");
    }
}
