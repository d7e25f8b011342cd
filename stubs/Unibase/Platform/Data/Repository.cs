using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): reads and writes Entities and runs query objects for a
    /// manager. Failures come back as error responses.</summary>
    public class Repository : IRepository
    {
        private static readonly string[] Audit = { "createdby", "createddate", "tenantid", "versionguid" };

        public async Task<T> GetAsync<T>(BaseRequest request, object id) where T : new()
        {
            object probe = new T();
            string table = EntityMeta.Text(probe, "__TableName"), pk = EntityMeta.Text(probe, "__PkColumn");
            var select = new Select(table).AllColumns().Where(pk, id);
            var dt = await Db.TableAsync(request.Connection, select.ToString(), select.GetParameters());
            if (dt.Rows.Count == 0) return default;
            var entity = RowMapper.Map<T>(dt.Rows[0]);
            EntityMeta.Set(entity, "__Id", dt.Rows[0][pk]);
            return entity;
        }

        /// <summary>The older, blocking forms of GetAsync, SaveAsync and DeleteAsync.</summary>
        public T Get<T>(SelectRequest request, object id) where T : new() => GetAsync<T>(request, id).GetAwaiter().GetResult();
        public ActionResponse<T> Save<T>(BaseRequest request, T entity) => SaveAsync(request, entity).GetAwaiter().GetResult();
        /// <summary>Deletes the row of the entity type's table whose key is id.</summary>
        public ActionResponse Delete<T>(BaseRequest request, object id) where T : new()
        {
            object probe = new T();
            return DeleteAsync(request, new EntityOptions { TableName = EntityMeta.Text(probe, "__TableName"), PkColumn = EntityMeta.Text(probe, "__PkColumn"), Id = id }).GetAwaiter().GetResult();
        }

        /// <summary>Inserts a new entity (its key comes back in __Id) or updates the row of __Id.</summary>
        public async Task<ActionResponse<T>> SaveAsync<T>(BaseRequest request, T entity)
        {
            try
            {
                object e = entity;
                string table = EntityMeta.Text(e, "__TableName"), pk = EntityMeta.Text(e, "__PkColumn");
                var values = RowMapper.Properties(entity.GetType()).Values
                    .Where(p => !p.Name.StartsWith("__") && p.CanRead && !string.Equals(p.Name, pk, StringComparison.OrdinalIgnoreCase)
                        && (p.PropertyType.IsValueType || p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[])))
                    .ToDictionary(p => p.Name.ToLowerInvariant(), p => p.GetValue(entity));
                // An entity that has no __Id is keyed by its key column's property (as GetAsync read it).
                var key = EntityMeta.Get(e, "__Id") ?? RowMapper.Properties(entity.GetType()).GetValueOrDefault(pk)?.GetValue(entity);
                bool isNew = entity is BaseEntity be ? be.__IsNewEntity || Convert.ToInt64(key) == 0 : Convert.ToInt64(key) == 0;
                if (isNew && entity is BaseEntity && !Convert.ToBoolean(EntityMeta.Get(e, "__IsIdentity"))) values[pk.ToLowerInvariant()] = key;
                var id = await SaveRowAsync(request, table, pk, isNew ? null : key, values);
                EntityMeta.Set(e, "__Id", id);
                var pkProp = RowMapper.Properties(entity.GetType()).GetValueOrDefault(pk);
                if (pkProp != null && pkProp.CanWrite) pkProp.SetValue(entity, Db.ConvertTo(id, pkProp.PropertyType));
                if (entity is BaseEntity b) { if (values.TryGetValue("versionguid", out var guid)) b.versionguid = (string)guid; }
                return new ActionResponse<T> { Result = entity, PkValue = id, Message = "Saved" };
            }
            catch (Exception ex)
            {
                return ActionResponse<T>.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>Inserts or updates the row named by the options with the given column values; gives back the values and the key.</summary>
        public async Task<ActionResponse> SaveAsync(BaseRequest request, EntityOptions options, IDictionary<string, object> values)
        {
            try
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // An audit column given as a blank placeholder ("") is left to the save to fill in.
                foreach (var v in values ?? new Dictionary<string, object>())
                    if (!v.Key.StartsWith("__") && !(v.Value is string blank && blank.Length == 0 && (Audit.Contains(v.Key) || v.Key == "lastupdatedby" || v.Key == "lastupdateddate"))) row[v.Key] = v.Value;
                // A new row's key is the database's to give, unless the options say the key is not an
                // identity: then the caller's key (in the values, else the options' Id) is written. Options
                // that name no key to update are a new row as well.
                if (options.IsNewEntity || options.Id == null)
                {
                    var given = row.TryGetValue(options.PkColumn, out var g) ? g : options.Id;
                    row.Remove(options.PkColumn);
                    if (!options.IsIdentity && given != null && !(given is string text && (text.Length == 0 || text == "0"))
                        && !(given is IConvertible && !(given is string) && Convert.ToDecimal(given) == 0))
                        row[options.PkColumn] = given;
                }
                var id = await SaveRowAsync(request, options.TableName, options.PkColumn, options.IsNewEntity ? null : options.Id, row);
                // A row saved again gives back its audit values as stored (the update leaves them).
                if (!options.IsNewEntity && options.Id != null)
                {
                    var select = new Select(options.TableName).AllColumns().Where(options.PkColumn, id);
                    foreach (var stored in (await Db.TableAsync(request.Connection, select.ToString(), select.GetParameters())).ToJson())
                        foreach (var a in Audit.Where(stored.ContainsKey)) row[a] = stored[a];
                }
                // The saved values come back with the row's key under "_Id", where the callers read it.
                row["_Id"] = id;
                return new ActionResponse { PkValue = id, Result = row, Message = "Saved" };
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        private static async Task<object> SaveRowAsync(BaseRequest request, string table, string pk, object id, Dictionary<string, object> values)
        {
            var identity = request.Identity;
            // An audit value given empty ("") is the platform's to write.
            foreach (var empty in values.Where(v => v.Value is string text && text.Length == 0 && (Audit.Contains(v.Key.ToLowerInvariant()) || v.Key.StartsWith("lastupdated", StringComparison.OrdinalIgnoreCase))).Select(v => v.Key).ToList())
                values.Remove(empty);
            if (id == null)
            {
                if (!values.ContainsKey("createdby") || Convert.ToInt64(values["createdby"] ?? 0) == 0) values["createdby"] = identity?.UserId ?? 0;
                if (!values.ContainsKey("createddate") || values["createddate"] is DateTime d && d == default) values["createddate"] = DateTime.Now;
                if (!values.ContainsKey("tenantid") || Convert.ToInt64(values["tenantid"] ?? 0) == 0) values["tenantid"] = identity?.TenantId ?? 0;
                if (!values.ContainsKey("statusid") || Convert.ToInt64(values["statusid"] ?? 0) == 0) values["statusid"] = 1;
                values["versionguid"] = Guid.NewGuid().ToString();
                var b = new SqlBuilder();
                var sql = "INSERT INTO " + table + " (" + string.Join(", ", values.Keys) + ") VALUES ("
                    + string.Join(", ", values.Select(v => b.Add(v.Key, v.Value))) + ") RETURNING " + pk;
                return await Db.ScalarAsync(request.Connection, sql, b.Parameters);
            }
            foreach (var a in Audit) values.Remove(a);
            values["lastupdatedby"] = identity?.UserId ?? 0;
            values["lastupdateddate"] = DateTime.Now;
            var update = new Update(table).Values(values).Where(pk, id);
            await Db.ExecuteAsync(request.Connection, update.ToString(), update.GetParameters());
            return id;
        }

        /// <summary>The entities of T's table that the request's filter keeps, each with its key in __Id.</summary>
        public async Task<List<T>> GetListAsync<T>(SelectRequest request) where T : new()
        {
            var probe = (dynamic)new T();
            string table = probe.__TableName, pk = probe.__PkColumn;
            var b = new SqlBuilder();
            var sql = "SELECT * FROM " + table;
            var filter = request.Filter();
            request.Filter(null); // a read takes the request's filter, as BaseManager's reads do
            if (filter != null) sql += " WHERE " + filter.ToSql(b);
            var dt = await Db.TableAsync(request.Connection, sql, b.Parameters);
            var list = new List<T>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                var entity = RowMapper.Map<T>(row);
                ((dynamic)entity).__Id = (dynamic)Db.ConvertTo(row[pk], ((object)probe.__Id).GetType());
                list.Add(entity);
            }
            return list;
        }

        /// <summary>Deletes the row of the entity type's table whose key is the id.</summary>
        public Task<ActionResponse> DeleteAsync<T>(BaseRequest request, object id) where T : new()
        {
            object probe = new T();
            return DeleteAsync(request, new EntityOptions { TableName = EntityMeta.Text(probe, "__TableName"), PkColumn = EntityMeta.Text(probe, "__PkColumn"), Id = id });
        }

        public async Task<ActionResponse> DeleteAsync(BaseRequest request, EntityOptions options)
        {
            try
            {
                var b = new SqlBuilder();
                var sql = "DELETE FROM " + options.TableName + " WHERE " + options.PkColumn + " = " + b.Add(options.PkColumn, options.Id);
                var count = await Db.ExecuteAsync(request.Connection, sql, b.Parameters);
                return ActionResponse.CreateSuccessResponse("Deleted", count);
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        public ActionResponse Execute(BaseRequest request, ISqlInstruction query) =>
            ExecuteAsync(request, query).GetAwaiter().GetResult();

        public ActionResponse Save(BaseRequest request, EntityOptions options, Dictionary<string, object> values) =>
            SaveAsync(request, options, values).GetAwaiter().GetResult();

        public async Task<ActionResponse> ExecuteAsync(BaseRequest request, ISqlInstruction entity)
        {
            try
            {
                var b = new SqlBuilder();
                var count = await Db.ExecuteAsync(request.Connection, entity.ToSql(b), b.Parameters);
                return ActionResponse.CreateSuccessResponse("Executed", count);
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>Runs the instruction and gives the first column of its first row (null when none).</summary>
        public async Task<object> ExecuteScalarAsync(BaseRequest request, ISqlInstruction query)
        {
            var b = new SqlBuilder();
            return await Db.ScalarAsync(request.Connection, query.ToSql(b), b.Parameters);
        }

        /// <summary>Calls a stored procedure with named arguments given one by one.</summary>
        public Task<ActionResponse> ExecuteProcedureAsync(BaseRequest request, string name, params Parameter[] parameters) =>
            ExecuteProcedureAsync(request, name, new List<Parameter>(parameters));

        /// <summary>Calls a stored procedure with named arguments. A failed call answers the message "Error" (as
        /// OrderManager's token maintenance tests it) with the database's error in Errors.</summary>
        public async Task<ActionResponse> ExecuteProcedureAsync(BaseRequest request, string name, List<Parameter> parameters = null)
        {
            try
            {
                var count = await new DbContext().ExecuteAsync(request.Connection, name, Unibase.Data.Enums.InstructionType.Procedure, parameters ?? new List<Parameter>());
                return ActionResponse.CreateSuccessResponse("Executed", count);
            }
            catch (Exception ex)
            {
                var failed = ActionResponse.CreateErrorResponse("1", "Error");
                failed.Errors = new List<string> { ex.Message };
                return failed;
            }
        }
    }
}
