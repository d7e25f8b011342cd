using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): reads and writes Entities whose key is text (__Id a
    /// string). A new entity (__IsNewEntity, or no key) is inserted with its key, a new GUID when it
    /// has none; any other is updated by its key.</summary>
    public class NsRepository
    {
        public async Task<T> GetAsync<T>(SelectRequest request, object id) where T : new()
        {
            object probe = new T();
            string table = EntityMeta.Text(probe, "__TableName"), pk = EntityMeta.Text(probe, "__PkColumn");
            var select = new Select(table).AllColumns().Where(pk, id);
            var dt = await Db.TableAsync(request.Connection, select.ToString(), select.GetParameters());
            if (dt.Rows.Count == 0) return default;
            var entity = RowMapper.Map<T>(dt.Rows[0]);
            EntityMeta.Set(entity, "__Id", Convert.ToString(dt.Rows[0][pk]));
            return entity;
        }

        /// <summary>The entity type's rows that match the request's filter.</summary>
        public async Task<List<T>> GetListAsync<T>(SelectRequest request) where T : new()
        {
            object probe = new T();
            string table = EntityMeta.Text(probe, "__TableName"), pk = EntityMeta.Text(probe, "__PkColumn");
            var b = new SqlBuilder();
            var sql = "SELECT * FROM " + table;
            if (request.Filter() != null) sql += " WHERE " + request.Filter().ToSql(b);
            var dt = await Db.TableAsync(request.Connection, sql, b.Parameters);
            var list = new List<T>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                var entity = RowMapper.Map<T>(row);
                EntityMeta.Set(entity, "__Id", Convert.ToString(row[pk]));
                list.Add(entity);
            }
            return list;
        }

        public async Task<ActionResponse<T>> SaveAsync<T>(BaseRequest request, T entity)
        {
            try
            {
                object e = entity;
                string table = EntityMeta.Text(e, "__TableName"), pk = EntityMeta.Text(e, "__PkColumn"), id = EntityMeta.Text(e, "__Id");
                var values = RowMapper.Properties(entity.GetType()).Values
                    .Where(p => !p.Name.StartsWith("__") && p.CanRead && !string.Equals(p.Name, pk, StringComparison.OrdinalIgnoreCase)
                        && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
                    .ToDictionary(p => p.Name.ToLowerInvariant(), p => p.GetValue(entity));
                bool isNew = (entity is BaseEntity be && be.__IsNewEntity) || string.IsNullOrEmpty(id);
                var identity = request.Identity;
                if (isNew)
                {
                    if (string.IsNullOrEmpty(id)) id = Guid.NewGuid().ToString();
                    values[pk.ToLowerInvariant()] = id;
                    values["createdby"] = identity?.UserId ?? 0;
                    values["createddate"] = DateTime.Now;
                    values["tenantid"] = identity?.TenantId ?? 0;
                    if (!values.ContainsKey("statusid") || Convert.ToInt64(values["statusid"] ?? 0) == 0) values["statusid"] = 1;
                    values["versionguid"] = Guid.NewGuid().ToString();
                    var b = new SqlBuilder();
                    var sql = "INSERT INTO " + table + " (" + string.Join(", ", values.Keys) + ") VALUES (" + string.Join(", ", values.Select(v => b.Add(v.Key, v.Value))) + ")";
                    await Db.ExecuteAsync(request.Connection, sql, b.Parameters);
                }
                else
                {
                    foreach (var a in new[] { "createdby", "createddate", "tenantid", "versionguid" }) values.Remove(a);
                    values["lastupdatedby"] = identity?.UserId ?? 0;
                    values["lastupdateddate"] = DateTime.Now;
                    var update = new Update(table).Values(values).Where(pk, id);
                    await Db.ExecuteAsync(request.Connection, update.ToString(), update.GetParameters());
                }
                EntityMeta.Set(e, "__Id", id);
                if (entity is BaseEntity saved) saved.__IsNewEntity = false;
                return new ActionResponse<T> { Result = entity, PkValue = id, Message = "Saved" };
            }
            catch (Exception ex)
            {
                return ActionResponse<T>.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
