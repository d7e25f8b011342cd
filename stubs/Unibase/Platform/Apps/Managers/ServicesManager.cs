using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): an entity read by its model's name. The model is the Info class
    /// of that name (its table, __TableName); the record is the first row of the table matching the
    /// request's filter, its columns as the entity's attributes. A model no Info names has no records.</summary>
    public class ServicesManager : IServicesManager
    {
        public async Task<ActionResponse<ExpandoObject>> GetEntity(SelectRequest request)
        {
            var rows = await Rows(request, null, 1);
            return new ActionResponse<ExpandoObject> { Status = ResponseStatus.Success, Result = rows.FirstOrDefault() };
        }

        /// <summary>The rows of the request's model matching its filter, in the given order, at most limit.</summary>
        public static async Task<List<ExpandoObject>> Rows(SelectRequest request, string orderBy, int limit)
        {
            var table = TableOf(request.Model);
            if (table == null) return new List<ExpandoObject>();
            var select = new Select(table).AllColumns();
            if (request.Filter() != null) select.Where(request.Filter());
            var sql = select.ToString() + (orderBy != null ? " ORDER BY " + orderBy : "") + " LIMIT " + limit;
            var dt = await Db.TableAsync(request.Connection, sql, select.GetParameters());
            return dt.Rows.Cast<DataRow>().Select(r =>
            {
                IDictionary<string, object> e = new ExpandoObject();
                foreach (DataColumn c in dt.Columns) e[c.ColumnName] = r[c] is DBNull ? null : r[c];
                return (ExpandoObject)e;
            }).ToList();
        }

        private static string TableOf(string model)
        {
            if (string.IsNullOrEmpty(model)) return null;
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.Name == model && typeof(IInfo).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            return type?.GetProperty("__TableName")?.GetValue(Activator.CreateInstance(type)) as string;
        }
    }
}
