using System;
using System.Collections;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): conditions written on an Info's Property member (the column of
    /// the same name).</summary>
    public static class PropertyExpressions
    {
        public static Exp Eq(this Enum property, object value) => Exp.Eq(property.ToString(), value);
        public static Exp Neq(this Enum property, object value) => Exp.NotEq(property.ToString(), value);
        public static Exp In(this Enum property, Select query) => Exp.InQuery(property.ToString(), query);
        public static Exp In(this Enum property, IEnumerable values) => Exp.In(property.ToString(), (object)values);
    }
}
