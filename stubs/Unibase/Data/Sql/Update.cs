using System.Collections.Generic;
using System.Linq;
using Unibase.Data.Expressions;

namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): an UPDATE built in steps; values go in as parameters. A column given again
    /// takes its new value and Where states the whole condition, so an update reused in a loop updates each row
    /// by its own values and condition (017 LeadConversion; 028 RuleManager restates its condition).</summary>
    public class Update : ISqlInstruction, IDmlQuery
    {
        private string _table;
        private readonly List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();
        private Exp _where;

        public Update(string table) { _table = table; }

        public Update() { }

        public Update From(string table) { _table = table; return this; }

        public Update Value(string column, object value)
        {
            _values.RemoveAll(v => v.Key.Equals(column, System.StringComparison.OrdinalIgnoreCase));
            _values.Add(new KeyValuePair<string, object>(column, value));
            return this;
        }
        public Update Values(IDictionary<string, object> values) { foreach (var v in values) Value(v.Key, v.Value); return this; }
        public Update Where(Exp exp) { _where = exp; return this; }
        public Update Where(string column, object value) { _where = Exp.Eq(column, value); return this; }

        public string ToSql(SqlBuilder b)
        {
            var sql = "UPDATE " + _table + " SET " + string.Join(", ", _values.Select(v => v.Key + " = " + b.Add("v_" + v.Key, v.Value)));
            if (_where != null) sql += " WHERE " + _where.ToSql(b);
            return sql;
        }

        public List<Parameter> GetParameters(SqlDialect dialect = null)
        {
            var b = new SqlBuilder();
            ToSql(b);
            return b.Parameters;
        }

        public override string ToString() => ToSql(new SqlBuilder());
    }
}
