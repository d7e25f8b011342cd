using System;
using System.Reflection;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): reads and sets an entity's __TableName, __PkColumn and
    /// __Id from its most derived declaration, internal entities and members hidden with new
    /// included (the base type's virtual members answer only when the entity gives none).</summary>
    public static class EntityMeta
    {
        private const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        private static PropertyInfo Find(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var p = t.GetProperty(name, Flags);
                if (p != null) return p;
            }
            return null;
        }

        public static object Get(object entity, string name) => Find(entity.GetType(), name)?.GetValue(entity);

        public static string Text(object entity, string name) => Get(entity, name)?.ToString();

        public static void Set(object entity, string name, object value)
        {
            var p = Find(entity.GetType(), name);
            p?.SetValue(entity, Unibase.Data.Db.ConvertTo(value, p.PropertyType));
        }

        public static Type TypeOf(object entity, string name) => Find(entity.GetType(), name)?.PropertyType;
    }
}
