namespace Unibase.Dependency
{
    /// <summary>Stand-in (Unibase platform): the program-wide container.</summary>
    public static class DependencyConfig
    {
        public static UnibaseContainer Container { get; set; } = new UnibaseContainer();

        public static T Resolve<T>() => (T)Container.Resolve(typeof(T));

        /// <summary>Resolves by the registration's name; the stand-in registers one type an interface, so the name picks the same.</summary>
        public static T Resolve<T>(string name) => Resolve<T>();
    }
}
