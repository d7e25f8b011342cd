using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unibase.Data.Sql;

namespace Unibase.Data.Expressions
{
    /// <summary>Stand-in (Unibase platform): a WHERE condition. Values become parameters; column names
    /// are written as given.</summary>
    public class Exp
    {
        private readonly Func<SqlBuilder, string> _render;

        private Exp(Func<SqlBuilder, string> render) { _render = render; }

        /// <summary>The same condition as another (for the older expression classes, e.g. Eq).</summary>
        protected Exp(Exp other) { _render = other._render; }

        public string ToSql(SqlBuilder builder) => _render(builder);

        public override string ToString() => ToSql(new SqlBuilder());

        /// <summary>A column as the builder writes it (a read of an Info writes a name its query selects
        /// under another name as what it selects).</summary>
        private static string Col(SqlBuilder b, object column) => b.Column(column?.ToString());

        private static Exp Compare(object column, string op, object value, string paramName = null) =>
            new Exp(b => value == null || value is DBNull
                ? Col(b, column) + (op == "<>" ? " IS NOT NULL" : " IS NULL")
                : Col(b, column) + " " + op + " " + b.Add(paramName ?? column?.ToString(), value));

        public static Exp Empty => null;
        public static Exp True => new Exp(b => "1 = 1");

        public static Exp Eq(object column, object value, string paramName = null) => Compare(column, "=", value, paramName);
        public static Exp NotEq(object column, object value, string paramName = null) => Compare(column, "<>", value, paramName);
        public static Exp EqString(object column, string value) => Compare(column, "=", value);
        public static Exp EqCaseInSensitive(object column, string value) =>
            new Exp(b => "lower(" + Col(b, column) + "::text) = lower(" + b.Add(column?.ToString(), value) + ")");
        public static Exp Gt(object column, object value, string paramName = null) => Compare(column, ">", value, paramName);
        public static Exp Ge(object column, object value, string paramName = null) => Compare(column, ">=", value, paramName);
        public static Exp Lt(object column, object value, string paramName = null) => Compare(column, "<", value, paramName);
        public static Exp Le(object column, object value, string paramName = null) => Compare(column, "<=", value, paramName);
        public static Exp Null(object column) => new Exp(b => Col(b, column) + " IS NULL");
        public static Exp Between(object column, object from, object to) =>
            new Exp(b => Col(b, column) + " BETWEEN " + b.Add(column?.ToString(), from) + " AND " + b.Add(column?.ToString(), to));

        /// <summary>Contains match, case-insensitive; a value that carries its own % is used as it is.</summary>
        public static Exp Like(object column, object value) =>
            new Exp(b => Col(b, column) + "::text ILIKE " + b.Add(column?.ToString(), LikeValue(value)));
        public static Exp NotLike(object column, object value) =>
            new Exp(b => Col(b, column) + "::text NOT ILIKE " + b.Add(column?.ToString(), LikeValue(value)));
        private static string LikeValue(object value) { var s = value?.ToString() ?? ""; return s.Contains('%') ? s : "%" + s + "%"; }

        public static Exp EqColumns(string left, string right) => new Exp(b => b.Column(left) + " = " + b.Column(right));
        public static Exp GtColumns(string left, string right) => new Exp(b => b.Column(left) + " > " + b.Column(right));
        public static Exp LeC(string left, string right) => new Exp(b => b.Column(left) + " <= " + b.Column(right));

        public static Exp In(object column, object values) => new Exp(b => InSql(b, column?.ToString(), values, false));
        public static Exp In(object column, params object[] values) => new Exp(b => InSql(b, column?.ToString(), values, false));
        public static Exp NotIn(object column, object values) => new Exp(b => InSql(b, column?.ToString(), values, true));
        public static Exp InQuery(object column, Select query) => new Exp(b => Col(b, column) + " IN (" + query.ToSql(b) + ")");

        private static string InSql(SqlBuilder b, string column, object values, bool not)
        {
            if (values is Select sub) return b.Column(column) + (not ? " NOT IN (" : " IN (") + sub.ToSql(b) + ")";
            var list = values is IEnumerable e && !(values is string) ? e.Cast<object>().Select(v => Member(column, v)).ToList() : new List<object> { values };
            if (list.Count == 0) return not ? "1 = 1" : "1 = 0";
            return b.Column(column) + (not ? " NOT IN (" : " IN (") + string.Join(", ", list.Select(v => b.Add(column, v))) + ")";
        }

        /// <summary>A value of an In list: an object (a request's row) gives its member of the column's name.</summary>
        private static object Member(string column, object value)
        {
            if (value == null || value is string || value is System.ValueType || value is System.Guid) return value;
            var name = column?.Substring(column.LastIndexOf('.') + 1);
            var member = value.GetType().GetProperty(name ?? "", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            return member != null ? member.GetValue(value) : value;
        }

        public static Exp And(params Exp[] exps) => exps.Aggregate((Exp)null, (a, e) => a & e);
        public static Exp Or(params Exp[] exps) => exps.Aggregate((Exp)null, (a, e) => a | e);
        public static Exp Not(Exp exp) => !exp;

        public static Exp operator &(Exp a, Exp b) => a == null ? b : b == null ? a : new Exp(s => "(" + a.ToSql(s) + " AND " + b.ToSql(s) + ")");
        public static Exp operator |(Exp a, Exp b) => a == null ? b : b == null ? a : new Exp(s => "(" + a.ToSql(s) + " OR " + b.ToSql(s) + ")");
        /// <summary>The condition does not hold: a row where it is unknown (its column NULL) is kept, as the code means
        /// a negation (leave out the deleted or cancelled rows).</summary>
        public static Exp operator !(Exp a) => a == null ? null : new Exp(s => "(" + a.ToSql(s) + ") IS NOT TRUE");
    }
}
