using Unibase.Dependency;

namespace Unibase.Platform.Context
{
    /// <summary>Stand-in (Unibase platform): the older name of the platform's container.</summary>
    public static class IoCContainer
    {
        public static T Resolve<T>() => DependencyConfig.Resolve<T>();
    }
}
