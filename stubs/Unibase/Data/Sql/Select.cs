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
            var sql = "SELECT " + (_distinct ? "DISTINCT " : "") + (_columns.Count == 0 ? "*" : string.Join(", ", _columns));
            if (_fromQuery != null)
                sql += " FROM (" + (_fromQuery is Select s ? s.ToSql(b) : _fromQuery.ToString()) + ") AS subquery";
            else if (_from != null)
                sql += " FROM " + _from;
            foreach (var j in _joins)
                sql += " " + j.Kind + " " + (j.Table is System.ValueTuple<Select, string> q ? "(" + q.Item1.ToSql(b) + ") AS " + q.Item2 : j.Table) + " ON " + j.On.ToSql(b);
            if (_where != null) sql += " WHERE " + _where.ToSql(b);
            if (_groupBy.Count > 0) sql += " GROUP BY " + string.Join(", ", _groupBy);
            if (_having != null) sql += " HAVING " + _having.ToSql(b);
            foreach (var u in _unions) sql += " UNION " + u.ToSql(b);
            if (_orderBy.Count > 0) sql += " ORDER BY " + string.Join(", ", _orderBy);
            if (_limit.HasValue) sql += " LIMIT " + _limit.Value;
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
