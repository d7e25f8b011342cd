using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Unibase.Platform.Managers
{
    /// <summary>Stand-in (Unibase platform): base of the managers. Reads an Info through its query, with the
    /// request's filter, sort and paging applied inside it (Select.ToSql with a filter).</summary>
    public class BaseManager
    {
        public static IDbContext _dbContext = new DbContext();
        public static Repository _repository = new Repository();
        public static NsRepository _nsRepository = new NsRepository();
        public static NsDbContext _nsdbContext = new NsDbContext();

        private Unibase.Platform.Objects.Managers.IObjectManager _objectManager;

        /// <summary>The object manager the managers save Info values through.</summary>
        protected Unibase.Platform.Objects.Managers.IObjectManager ObjectManager =>
            _objectManager ??= new Unibase.Platform.Objects.Managers.ObjectManager();

        /// <summary>The error code of a failure in a manager's method: its class and method.</summary>
        public string GetErrorCodeAsync(string className, string methodName, string message) => className + "." + methodName;
        /// <summary>A finished task, for methods that must stay asynchronous with nothing to wait for.</summary>
        public System.Threading.Tasks.Task DoNothingAsync() => System.Threading.Tasks.Task.CompletedTask;

        protected T Resolve<T>() => Unibase.Dependency.DependencyConfig.Resolve<T>();
        /// <summary>The older form: the request a manager was made with (new XManager(request)); its reads
        /// of requests made without an identity run in that request's context (identity and session).</summary>
        protected BaseRequest MadeWith { get; set; }

        /// <summary>The read's request, given the made-with request's identity and session when it has none.</summary>
        protected SelectRequest InContext(SelectRequest request)
        {
            if (request.Identity == null && MadeWith != null) request.Transaction = MadeWith;
            return request;
        }


        /// <summary>Begins the request's transaction (or joins the one it is in); commit or roll back what it hands back.</summary>
        public Task<RequestTransaction> BeginTransactionAsync(BaseRequest request) => request.BeginTransactionAsync();

        /// <summary>Commits the transaction when this call began it (a joined one is the beginner's to end).</summary>
        public async Task CommitTransactionAsync(RequestTransaction transaction)
        {
            if (transaction.StartedLocal) await transaction.Request.CommitTransactionAsync();
        }

        /// <summary>Rolls the request's transaction back.</summary>
        public Task RollbackTransactionAsync(RequestTransaction transaction) => transaction.Request.RollbackTransactionAsync();

        /// <summary>Who the request runs for (its identity), as the managers read their context.</summary>
        protected AppIdentity Context(BaseRequest request) => request.Identity;

        /// <summary>The user's level on the request's role setting: an administrator has Global; any other
        /// user the level the identity's settings give under the role setting's name (a name or a number), else None.</summary>
        public Task<Unibase.Platform.Data.Enums.PermissionLevel> CheckPermissionAsync(SelectRequest request)
        {
            var level = Unibase.Platform.Data.Enums.PermissionLevel.None;
            if (request.Identity != null && request.Identity.IsAdmin) level = Unibase.Platform.Data.Enums.PermissionLevel.Global;
            else if (request.Identity != null && !string.IsNullOrEmpty(request.RoleSetting))
            {
                var value = request.Identity.GetSetting(request.RoleSetting)?.SettingValue;
                if (value != null && System.Enum.TryParse(value, true, out Unibase.Platform.Data.Enums.PermissionLevel parsed)) level = parsed;
            }
            return Task.FromResult(level);
        }

        /// <summary>Runs the workflow of the stage a document was saved at. The stand-in holds no workflow
        /// designer, so no stage carries workflow steps and there is nothing to run.</summary>
        public Task WorkflowStatusOnDocumentSave(ActionRequest request, long stageId, long id) => Task.CompletedTask;

        /// <summary>The calling member's name, which a manager hands to the request's transaction calls.</summary>
        protected string GetCodeInfo([System.Runtime.CompilerServices.CallerMemberName] string method = null) => method;

        public ConnectionInfo GetConnectionAsync(BaseRequest request) => request.Connection;

        public ConnectionInfo GetConnection(BaseRequest request) => request.Connection;

        /// <summary>The read's SQL and parameters; for a paged read also the count of the rows its filter keeps (else null).</summary>
        private static async Task<(string Sql, List<Parameter> Parameters, string CountSql, List<Parameter> CountParameters)> InfoQuery<T>(SelectRequest request, bool single) where T : new()
        {
            var columns = await Db.ColumnsAsync(request.Connection);
            var info = new T();
            var b = new SqlBuilder();
            var query = info is BaseInfo bi ? bi.GetQuery(request) : new Select(((IInfo)info).__TableName).AllColumns();
            var sort = request.Sort != null && request.Sort.Count > 0 ? request.Sort : (info as IInfo)?.GetDefaultSort();
            var sql = single ? query.ToSql(b, request.Filter(), sort, 1, 0, columns) : query.ToSql(b, request.Filter(), sort, request.Rows, request.Offset, columns);
            if (single || request.Rows <= 0) return (sql, b.Parameters, null, null);
            // The same read with every row in one page (the query's own limit left out, as on a page).
            var cb = new SqlBuilder();
            var count = "SELECT count(*) FROM (" + query.ToSql(cb, request.Filter(), sort, int.MaxValue, 0, columns) + ") AS paged";
            return (sql, b.Parameters, count, cb.Parameters);
        }

        /// <summary>Inserts the Info attached to the request (ActionRequest.AddEntity) as a new row of its
        /// __TableName; a table without a key column gives back the row's versionguid.</summary>
        public async Task<ActionResponse> SaveAsync<T>(ActionRequest request)
        {
            object info = request.Entity;
            var values = RowMapper.Properties(typeof(T)).Values
                .Where(p => !p.Name.StartsWith("__") && p.CanRead && p.GetIndexParameters().Length == 0
                    && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)) && p.DeclaringType != typeof(BaseInfo))
                .ToDictionary(p => p.Name.ToLowerInvariant(), p => p.GetValue(info));
            var options = new EntityOptions
            {
                TableName = EntityMeta.Text(info, "__TableName"),
                PkColumn = EntityMeta.Text(info, "__PkColumn") ?? "versionguid",
                IsNewEntity = true,
                IsIdentity = true
            };
            return await _repository.SaveAsync(request, options, values);
        }

        /// <summary>Updates the row request.Parameter of a table with the Data values that are its columns. The table
        /// and its key are the ones Data names ("__tablename", key "__pkcolumn"), else the table (with a primary key)
        /// that holds the most of Data's names as columns: 031's ReSaveCouponGeneration gives a coupon's values by
        /// their column names. A request that names no record, or whose names are no table's, is answered with an error.</summary>
        public async Task<ActionResponse> UpdateAsync(ActionRequest request)
        {
            var table = request.Data.TryGetValue("__tablename", out var t) ? t?.ToString() : null;
            var pk = request.Data.TryGetValue("__pkcolumn", out var k) ? k?.ToString() : null;
            if (string.IsNullOrEmpty(table))
            {
                var found = await Db.TableAsync(request.Connection, "SELECT c.table_name, u.column_name FROM information_schema.columns c "
                    + "JOIN information_schema.table_constraints p ON p.table_schema = c.table_schema AND p.table_name = c.table_name AND p.constraint_type = 'PRIMARY KEY' "
                    + "JOIN information_schema.key_column_usage u ON u.constraint_schema = p.constraint_schema AND u.constraint_name = p.constraint_name "
                    + "WHERE c.table_schema = current_schema() AND c.column_name = ANY(@names) GROUP BY c.table_name, u.column_name ORDER BY count(*) DESC, c.table_name LIMIT 1",
                    new List<Parameter> { new Parameter("@names", request.Data.Keys.Select(n => n.ToLowerInvariant()).ToArray()) });
                if (found.Rows.Count > 0) { table = (string)found.Rows[0][0]; pk = (string)found.Rows[0][1]; }
            }
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(pk) || string.IsNullOrEmpty(request.Parameter))
                return ActionResponse.CreateErrorResponse("417", "The update names no table, key column or record");
            var columns = (await Db.ColumnsAsync(request.Connection)).GetValueOrDefault(table) ?? new Dictionary<string, string>();
            var values = request.Data.Where(v => !v.Key.StartsWith("__") && columns.ContainsKey(v.Key)).ToDictionary(v => v.Key, v => v.Value);
            var options = new EntityOptions { TableName = table, PkColumn = pk, Id = long.Parse(request.Parameter), IsNewEntity = false };
            return await _repository.SaveAsync(request, options, values);
        }

        public async Task<SelectResponse<T>> GetSingleAsync<T>(SelectRequest request) where T : new()
        {
            var (sql, parameters, _, _) = await InfoQuery<T>(request, true);
            // A read takes the request's filter and sort: callers set them before each read and go on with the
            // same request (TargetManager's grids read cell after cell through one request; 017 savebillinginfo
            // reads an organization sorted by city, then an employee).
            request.Filter(null);
            request.SortBy(null);
            var dt = await Db.TableAsync(request.Connection, sql, parameters);
            return new SelectResponse<T> { Result = dt.Rows.Count == 0 ? default : RowMapper.Map<T>(dt.Rows[0]), TotalRecords = dt.Rows.Count };
        }

        /// <summary>The first row that both the request's filter and the given one keep.</summary>
        public Task<SelectResponse<T>> GetSingleAsync<T>(SelectRequest request, Unibase.Data.Expressions.Exp filter) where T : new()
        {
            request.Filter(request.Filter() == null ? filter : request.Filter() & filter);
            return GetSingleAsync<T>(request);
        }

        /// <summary>The rows that both the request's filter and the given one keep.</summary>
        public Task<SelectResponse<List<T>>> GetListAsync<T>(SelectRequest request, Unibase.Data.Expressions.Exp filter) where T : new()
        {
            request.Filter(request.Filter() == null ? filter : request.Filter() & filter);
            return GetListAsync<T>(request);
        }

        public SelectResponse<T> GetSingle<T>(SelectRequest request) where T : new() =>
            GetSingleAsync<T>(request).GetAwaiter().GetResult();

        public async Task<SelectResponse<List<T>>> GetListAsync<T>(SelectRequest request) where T : new()
        {
            var (sql, parameters, countSql, countParameters) = await InfoQuery<T>(request, false);
            request.Filter(null); // as in GetSingleAsync
            request.SortBy(null);
            var list = RowMapper.MapAll<T>(await Db.TableAsync(request.Connection, sql, parameters));
            // A paged read's total is of every row its filter keeps.
            var total = countSql == null ? list.Count : System.Convert.ToInt64(await Db.ScalarAsync(request.Connection, countSql, countParameters));
            return new SelectResponse<List<T>> { Result = list, TotalRecords = total };
        }

        public SelectResponse<List<T>> GetList<T>(SelectRequest request) where T : new() =>
            GetListAsync<T>(request).GetAwaiter().GetResult();

        public DataTable GetDataTable(BaseRequest request, Select select, List<Parameter> parameters = null) =>
            GetDataTableAsync(request, select, parameters).GetAwaiter().GetResult();

        public Task<DataTable> GetDataTableAsync(Select select, BaseRequest request, List<Parameter> parameters = null) =>
            GetDataTableAsync(request, select, parameters);

        /// <summary>The older, blocking forms of the reads.</summary>
        public DataTable GetDataTable(BaseRequest request, string sql, List<Parameter> parameters = null) => GetDataTableAsync(request, sql, parameters).GetAwaiter().GetResult();
        public Task<DataTable> GetDataTableAsync(BaseRequest request, string sql, List<Parameter> parameters = null) =>
            Db.TableAsync(request.Connection, sql, parameters);

        public Task<DataTable> GetDataTableAsync(BaseRequest request, Select select, List<Parameter> parameters = null) =>
            Db.TableAsync(request.Connection, select.ToString(), select.GetParameters().Concat(parameters ?? new List<Parameter>()));

        /// <summary>Runs the given SQL with its parameters; the number of rows it touched.</summary>
        public Task<int> ExecuteAsync(BaseRequest request, string sql, List<Parameter> parameters = null) =>
            Db.ExecuteAsync(request.Connection, sql, parameters ?? new List<Parameter>());

        /// <summary>The older, blocking form: runs the given SQL and gives the rows it returns as a JSON
        /// array ("" when there is none, as for a delete or an update).</summary>
        public SelectResponse<Json> ExecuteJson(SelectRequest request, string sql)
        {
            var dt = Db.TableAsync(request.Connection, sql, new List<Parameter>()).GetAwaiter().GetResult();
            return new SelectResponse<Json> { Result = new Json { Data = dt.Rows.Count == 0 ? "" : JsonConvert.SerializeObject(dt) }, TotalRecords = dt.Rows.Count };
        }

        /// <summary>Runs the options' query and gives its rows as a JSON array ("" when there is none, RowsJson); the
        /// request's filter, sort and paging apply to it as to an Info's query.</summary>
        public async Task<SelectResponse<Json>> GetJsonAsync(SelectRequest request, string name = null, SelectOptions options = null)
        {
            var sql = options.Query;
            var parameters = new List<Parameter>(options.Parameters ?? RenderedQueries.Find(options.Query) ?? new List<Parameter>());
            var filter = request.Filter();
            request.Filter(null); // as in GetSingleAsync
            var sort = request.Sort;
            string countSql = null;
            if (filter != null || (sort != null && sort.Count > 0) || request.Rows > 0)
            {
                var b = new SqlBuilder();
                foreach (var given in parameters) b.Add(given.PlainName, given.Value);
                var seeded = b.Parameters.Count;
                sql = "SELECT * FROM (" + sql + ") AS json";
                if (filter != null) sql += " WHERE " + filter.ToSql(b);
                parameters.AddRange(b.Parameters.Skip(seeded));
                // A paged read's total is of every row its filter keeps.
                if (request.Rows > 0) countSql = "SELECT count(*) FROM (" + sql + ") AS paged";
                if (sort != null && sort.Count > 0) sql += " ORDER BY " + sort;
                if (request.Rows > 0) sql += " LIMIT " + request.Rows + " OFFSET " + request.Offset;
            }
            // The sort is the query's own (it names the query's columns): the request's next read sorts by its own.
            request.SortBy(null);
            var dt = await Db.TableAsync(request.Connection, sql, parameters);
            var total = countSql == null ? dt.Rows.Count : System.Convert.ToInt64(await Db.ScalarAsync(request.Connection, countSql, parameters));
            return new SelectResponse<Json> { Result = new Json { Data = dt.Rows.Count == 0 ? "" : RowsJson(dt) }, TotalRecords = total };
        }

        /// <summary>The rows as a JSON array of objects, a column a member; a date left empty is left out of its row,
        /// so that a reader into a date keeps its default.</summary>
        private static string RowsJson(DataTable dt) =>
            JsonConvert.SerializeObject(dt.Rows.Cast<DataRow>().Select(r => dt.Columns.Cast<DataColumn>()
                .Where(c => !(r[c] is System.DBNull && (c.DataType == typeof(System.DateTime) || c.DataType == typeof(System.DateTimeOffset) || c.DataType == typeof(System.DateOnly))))
                .ToDictionary(c => c.ColumnName, c => r[c] is System.DBNull ? null : r[c])));
    }
}
