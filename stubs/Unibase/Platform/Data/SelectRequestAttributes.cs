using System.Collections.Generic;
using Unibase.Data.Expressions;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the older form of a request's filter, by attributes.</summary>
    public static class SelectRequestAttributes
    {
        /// <summary>Each attribute equal to its value (the attribute names the column; an enum value is its number).</summary>
        public static SelectRequest Filter(this SelectRequest request, IDictionary<string, object> attributes)
        {
            Exp exp = null;
            foreach (var a in attributes) exp &= Exp.Eq(a.Key.ToLowerInvariant(), a.Value is System.Enum e ? System.Convert.ToInt32(e) : a.Value);
            return request.Filter(exp);
        }

        /// <summary>The older form's filter as an object: each property equal to its value (the property names
        /// the column; a string value compared as text; a key by its number, UniqueKey.Id); a property Columns
        /// names the columns read, which the stand-in reads all of.</summary>
        public static SelectRequest Filter(this SelectRequest request, object filter)
        {
            Exp exp = null;
            foreach (var p in filter.GetType().GetProperties())
            {
                if (p.Name == "Columns") continue;
                var column = p.Name.ToLowerInvariant();
                var value = p.GetValue(filter);
                if (value is Unibase.Platform.Keys.UniqueKey key) value = key.Id;
                exp &= value is string ? Exp.Eq("CAST(" + column + " AS text)", value, column) : Exp.Eq(column, value);
            }
            return request.Filter(exp);
        }
    }
}
