using Unibase.Dependency;

namespace Unibase.Platform.Data.Helpers
{
    /// <summary>Stand-in (Unibase platform): the older name of the platform's container.</summary>
    public static class Factory
    {
        public static T Resolve<T>() => DependencyConfig.Resolve<T>();
    }
}
