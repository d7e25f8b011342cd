using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Unibase.Dependency
{
    /// <summary>Stand-in (Unibase platform): a plain container; each Resolve builds a new instance,
    /// filling constructor parameters from the container.</summary>
    public class UnibaseContainer : IUnibaseContainer
    {
        private readonly ConcurrentDictionary<Type, Type> _types = new ConcurrentDictionary<Type, Type>();

        public void RegisterType<TFrom, TTo>() where TTo : TFrom => _types[typeof(TFrom)] = typeof(TTo);

        public void RegisterType(Type from, Type to) => _types[from] = to;

        public bool IsRegistered(Type type) => _types.ContainsKey(type);

        public object Resolve(Type type)
        {
            if (!_types.TryGetValue(type, out var impl))
            {
                if (type.IsInterface || type.IsAbstract) throw new InvalidOperationException("No type is registered for " + type.FullName);
                impl = type;
            }
            var ctor = impl.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
