using System;
using System.Linq;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the schema of a read's result type (SelectResponse.Schema):
    /// the entity (table and key column) its rows come from.</summary>
    public class ResponseSchema
    {
        public EntitySchema Entity { get; set; }

        public static ResponseSchema Of(Type type)
        {
            if (type.IsGenericType) type = type.GetGenericArguments()[0];
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || !typeof(IInfo).IsAssignableFrom(type)) return new ResponseSchema();
            var info = Activator.CreateInstance(type);
            // The key column is the Info's own __PkColumn, else its first own ...Id property (LoyaltyPointId).
            var pk = EntityMeta.Text(info, "__PkColumn")
                ?? type.GetProperties().FirstOrDefault(p => p.DeclaringType == type && p.Name.EndsWith("Id"))?.Name.ToLowerInvariant();
            return new ResponseSchema { Entity = new EntitySchema { TableName = EntityMeta.Text(info, "__TableName"), PkColumn = pk } };
        }
    }
}
