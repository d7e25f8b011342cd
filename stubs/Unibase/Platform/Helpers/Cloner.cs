using System.Reflection;

namespace Unibase.Platform.Helpers
{
    /// <summary>Stand-in (Unibase platform): makes the member-wise copies of CloneExtensions.</summary>
    public class Cloner<T>
    {
        private static readonly MethodInfo Memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly T _source;

        public Cloner(T source) { _source = source; }

        public T ShallowClone() => ShallowClone(_source);

        public U ShallowClone<U>(U other) => other == null ? other : (U)Memberwise.Invoke(other, null);
    }
}
