using System;
using System.Linq;
using System.Reflection;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): an entity's table, key column, key and identity flag, read
    /// from the entity class's own (most derived) members, also when the class is internal or hides
    /// the base's members instead of overriding them.</summary>
    internal class EntityView
    {
        private readonly object _entity;

        public EntityView(object entity) { _entity = entity; }

        private PropertyInfo Find(string name)
        {
            for (var t = _entity.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        public string __TableName => (string)Find("__TableName")?.GetValue(_entity);
        public string __PkColumn => (string)Find("__PkColumn")?.GetValue(_entity);
        public bool __IsIdentity => Find("__IsIdentity")?.GetValue(_entity) is bool b ? b : true;

        public object __Id
        {
            get => Find("__Id")?.GetValue(_entity);
            set { var p = Find("__Id"); p?.SetValue(_entity, Unibase.Data.Db.ConvertTo(value, p.PropertyType)); }
        }
    }
}
