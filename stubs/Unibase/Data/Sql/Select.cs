using System.Collections.Generic;
using System.Linq;
using Unibase.Data.Expressions;

namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): a SELECT built in steps; values go in as parameters.</summary>
    public class Select : ISqlInstruction
    {
        private readonly List<string> _columns = new List<string>();
        private readonly List<(string Kind, object Table, Exp On)> _joins = new List<(string, object, Exp)>();
        private readonly List<string> _groupBy = new List<string>();
        private readonly List<string> _orderBy = new List<string>();
        private readonly List<Select> _unions = new List<Select>();
        private string _from;
        private object _fromQuery;
        private Exp _where;
        private Exp _having;
        private bool _distinct;
        private int? _limit;

        public Select() { }
        public Select(string tableName) { _from = tableName; }
        public Select(params string[] columns) { _columns.AddRange(columns); }
        /// <summary>The older form: the table and columns a select request names.</summary>
        public Select(Unibase.Platform.Data.SelectRequest request)
        {
            _from = request.Table;
            if (request.Select != null) _columns.AddRange(request.Select);
        }

        /// <summary>The older form of a query ready to run: its text and the values the text names.</summary>
        public ParsedQuery Parse() => new ParsedQuery(ToString(), GetParameters());

        public Select From(string table) { _from = table; return this; }
        public Select From(string[] tables) { _from = string.Join(", ", tables); return this; }
        public Select FromQuery(Select query) { _fromQuery = query; return this; }
        public Select FromQuery(string query) { _fromQuery = query; return this; }
        public Select Columns(params string[] columns) { _columns.AddRange(columns); return this; }
        /// <summary>Columns named by an Info's Property members.</summary>
        public Select Columns(params System.Enum[] columns) { foreach (var c in columns) _columns.Add(c.ToString()); return this; }
        public Select AllColumns() { _columns.Add("*"); return this; }
        public Select SelectCount() { _columns.Add("count(*)"); return this; }
        public Select SelectCount(string expression) { _columns.Add("count(" + expression + ")"); return this; }
        public Select SelectCount(string expression, string alias) { _columns.Add("count(" + expression + ") AS " + alias); return this; }
        public Select SelectSum(string expression, string alias = null) { _columns.Add("sum(" + expression + ")" + (alias == null ? "" : " AS " + alias)); return this; }
        public Select SelectMin(string expression, string alias = null) { _columns.Add("min(" + expression + ")" + (alias == null ? "" : " AS " + alias)); return this; }
        public Select SelectMax(string expression, string alias = null) { _columns.Add("max(" + expression + ")" + (alias == null ? "" : " AS " + alias)); return this; }
        public Select InnerJoin(string table, Exp on) { _joins.Add(("INNER JOIN", table, on)); return this; }
        public Select LeftOuterJoin(string table, Exp on) { _joins.Add(("LEFT OUTER JOIN", table, on)); return this; }
        public Select RightOuterJoin(string table, Exp on) { _joins.Add(("RIGHT OUTER JOIN", table, on)); return this; }
        public Select InnerJoin(Select query, string alias, Exp on) { _joins.Add(("INNER JOIN", (query, alias), on)); return this; }
        public Select LeftOuterJoin(Select query, string alias, Exp on) { _joins.Add(("LEFT OUTER JOIN", (query, alias), on)); return this; }
        public Select RightOuterJoin(Select query, string alias, Exp on) { _joins.Add(("RIGHT OUTER JOIN", (query, alias), on)); return this; }
        public Select Where(Exp exp) { _where &= exp; return this; }
        /// <summary>The select's condition so far.</summary>
        public Exp Where() => _where;
        public Select Where(string column, object value) { _where &= Exp.Eq(column, value); return this; }
        public Select Where(System.Enum column, object value) { _where &= Exp.Eq(column.ToString(), value); return this; }
        public Select GroupBy(params string[] columns) { _groupBy.AddRange(columns); return this; }
        public Select Having(Exp exp) { _having &= exp; return this; }
        public Select OrderBy(string column, bool ascending = true) { _orderBy.Add(column + (ascending ? " ASC" : " DESC")); return this; }
        public Select OrderBy(Unibase.Data.Sorting.SortList sorts) { foreach (var s in sorts) _orderBy.Add(s.ToString()); return this; }
        public Select Distinct() { _distinct = true; return this; }
        public Select Top(int count) { _limit = count; return this; }
        public Select SetMaxResults(int count) { _limit = count; return this; }
        public Select Union(Select other) { _unions.Add(other); return this; }

        public string ToSql(SqlBuilder b)
        {
            // A query inside a read's filter (Exp.InQuery) names its own columns.
            var names = b.ColumnNames;
            b.ColumnNames = null;
            // Its own condition names a column of two of its tables as the one it selects.
            var own = _where != null && _joins.Count > 0 ? Names(Db.ColumnsAsync(null).GetAwaiter().GetResult(), true) : null;
            try { return Render(b, null, null, _orderBy, _limit, own); }
            finally { b.ColumnNames = names; }
        }

        /// <summary>A read of the query as the platform reads an Info: the request's filter joins the query's
        /// own condition, so it may name the query's table aliases and columns of its tables it does not
        /// select; a name the query selects is read as what it selects (its alias stands for its expression).
        /// A name of more than one of its tables is read as the one whose columns it selects (x.*), else the first;
        /// in the query's own condition as the one it selects (Names). The request's sort and paging replace the
        /// query's own. A union is read as a whole.</summary>
        public string ToSql(SqlBuilder b, Exp filter, Unibase.Data.Sorting.SortList sort, int rows, int offset, Dictionary<string, Dictionary<string, string>> tableColumns)
        {
            string paging = rows > 0 ? " LIMIT " + rows + " OFFSET " + offset : "";
            string order = sort != null && sort.Count > 0 ? " ORDER BY " + sort : "";
            if (_unions.Count > 0 || FiltersSetReturning(filter))
                return "SELECT * FROM (" + ToSql(b) + ") AS info" + (filter == null ? "" : " WHERE " + filter.ToSql(b)) + order + paging;
            return Render(b, filter, Names(tableColumns, false), order.Length > 0 ? new List<string> { sort.ToString() } : _orderBy, rows > 0 ? null : _limit, Names(tableColumns, true)) + paging;
        }

        /// <summary>Whether the filter names a column this query selects from a set-returning call (unnest(...) AS branchid):
        /// such a column cannot stand in the query's WHERE, so the filter goes on the query's rows.</summary>
        private bool FiltersSetReturning(Exp filter)
        {
            if (filter == null) return false;
            var setReturning = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var (_, alias) in SelectedColumns())
                if (alias.Success && System.Text.RegularExpressions.Regex.IsMatch(alias.Groups[1].Value, @"\b(unnest|generate_series)\s*\(", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    setReturning.Add(alias.Groups[2].Value);
            if (setReturning.Count == 0) return false;
            bool named = false;
            filter.ToSql(new SqlBuilder { ColumnNames = n => { named |= setReturning.Contains(n.Trim()); return n; } });
            return named;
        }

        /// <summary>The columns the query selects one by one (a column entry may hold several, comma-separated outside
        /// brackets), each with its match of "expression AS alias" (Groups 1 and 2; not Success when it has no alias).</summary>
        private IEnumerable<(string Column, System.Text.RegularExpressions.Match Alias)> SelectedColumns() =>
            _columns.SelectMany(c => System.Text.RegularExpressions.Regex.Split(c, @",(?![^()]*\))")).Select(c => c.Trim())
                .Select(c => (c, System.Text.RegularExpressions.Regex.Match(c, @"^(.*\S)\s+as\s+""?(\w+)""?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline)));

        /// <summary>How a condition's names are read in this query: a name it selects as what it selects, a name of
        /// more than one of its tables as the one whose columns it selects (x.*), else the first; for the query's own
        /// condition (ambiguousOnly) only a name of more than one of its tables, as the one it selects where it does.</summary>
        private System.Func<string, string> Names(Dictionary<string, Dictionary<string, string>> tableColumns, bool ambiguousOnly)
        {
            var selected = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var (c, alias) in SelectedColumns())
            {
                if (alias.Success)
                {
                    var expression = alias.Groups[1].Value.Trim();
                    selected.TryAdd(alias.Groups[2].Value, System.Text.RegularExpressions.Regex.IsMatch(expression, @"^[\w.]+$") ? expression : "(" + expression + ")");
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(c, @"^[\w.]+\.\w+$")) selected.TryAdd(c.Substring(c.LastIndexOf('.') + 1), c);
            }
            var tables = new[] { _from }.Concat(_joins.Select(j => j.Table as string)).Where(t => t != null)
                .SelectMany(t => t.Split(',')).Select(t => t.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
                .Where(t => t.Length > 0).Select(t => (Table: t[0], Alias: t[^1])).ToList();
            string Named(string n)
            {
                n = n.Trim();
                if (!ambiguousOnly && selected.TryGetValue(n, out var e)) return e;
                if (!System.Text.RegularExpressions.Regex.IsMatch(n, @"^\w+$")) return n;
                var having = tables.Where(t => tableColumns.TryGetValue(t.Table, out var cs) && cs.ContainsKey(n)).ToList();
                if (having.Count < 2) return n;
                if (selected.TryGetValue(n, out e)) return e;
                var star = having.FirstOrDefault(t => _columns.Any(c => c.Trim().Equals(t.Alias + ".*", System.StringComparison.OrdinalIgnoreCase)));
                return star.Alias != null ? star.Alias + "." + n : ambiguousOnly ? n : having[0].Alias + "." + n;
            }
            return Named;
        }

        private string Render(SqlBuilder b, Exp filter, System.Func<string, string> names, List<string> orderBy, int? limit, System.Func<string, string> ownNames)
        {
            var sql = "SELECT " + (_distinct ? "DISTINCT " : "") + (_columns.Count == 0 ? "*" : string.Join(", ", _columns));
            if (_fromQuery != null)
                sql += " FROM (" + (_fromQuery is Select s ? s.ToSql(b) : _fromQuery.ToString()) + ") AS subquery";
            else if (_from != null)
                sql += " FROM " + _from;
            foreach (var j in _joins)
                sql += " " + j.Kind + " " + (j.Table is System.ValueTuple<Select, string> q ? "(" + q.Item1.ToSql(b) + ") AS " + q.Item2 : j.Table) + " ON " + j.On.ToSql(b);
            b.ColumnNames = ownNames;
            var where = _where?.ToSql(b);
            b.ColumnNames = null;
            if (filter != null)
            {
                b.ColumnNames = names;
                var condition = filter.ToSql(b);
                b.ColumnNames = null;
                where = where == null ? condition : "(" + where + ") AND (" + condition + ")";
            }
            if (where != null) sql += " WHERE " + where;
            if (_groupBy.Count > 0) sql += " GROUP BY " + string.Join(", ", _groupBy);
            if (_having != null) sql += " HAVING " + _having.ToSql(b);
            foreach (var u in _unions) sql += " UNION " + u.ToSql(b);
            if (orderBy.Count > 0) sql += " ORDER BY " + string.Join(", ", orderBy);
            if (limit.HasValue) sql += " LIMIT " + limit.Value;
            return sql;
        }

        public List<Parameter> GetParameters(SqlDialect dialect = null)
        {
            var b = new SqlBuilder();
            ToSql(b);
            return b.Parameters;
        }

        public override string ToString()
        {
            var b = new SqlBuilder();
            var sql = ToSql(b);
            RenderedQueries.Remember(sql, b.Parameters);
            return sql;
        }
    }
}
