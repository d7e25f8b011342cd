namespace Unibase.Dependency
{
    /// <summary>Stand-in (Unibase platform): the program-wide container.</summary>
    public static class DependencyConfig
    {
        public static UnibaseContainer Container { get; set; } = new UnibaseContainer();

        public static T Resolve<T>() => (T)Container.Resolve(typeof(T));
    }
}
