using Unibase.Platform.Keys;

namespace Unibase.Platform.Core.Constants
{
    /// <summary>Stand-in (Unibase platform): the keys the platform gives what is not known yet
    /// (Unknown) or given to no one (Unassigned), as an actor or a line of business.</summary>
    public static class UniqueKeys
    {
        public static readonly UniqueKey Unknown = new UniqueKey("Unibase", ModuleType.Objects, "Core", "Keys", UniqueType.Object, "Unknown");
        public static readonly UniqueKey Unassigned = new UniqueKey("Unibase", ModuleType.Objects, "Core", "Keys", UniqueType.Object, "Unassigned");
    }
}
