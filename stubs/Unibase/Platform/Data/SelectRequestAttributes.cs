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
    }
}
