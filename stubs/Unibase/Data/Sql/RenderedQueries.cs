using System.Collections.Generic;
using System.Threading;

namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): the parameters of the queries a Select rendered as text in the
    /// current call flow, so that text handed on without its parameters (SelectOptions.Query) still runs
    /// with its values as parameters.</summary>
    public static class RenderedQueries
    {
        private static readonly AsyncLocal<Dictionary<string, List<Parameter>>> Rendered = new AsyncLocal<Dictionary<string, List<Parameter>>>();

        public static void Remember(string sql, List<Parameter> parameters)
        {
            if (parameters == null || parameters.Count == 0) return;
            var current = Rendered.Value;
            // A copy for this flow, so that flows never share one dictionary.
            var next = current == null || current.Count >= 64 ? new Dictionary<string, List<Parameter>>() : new Dictionary<string, List<Parameter>>(current);
            next[sql] = parameters;
            Rendered.Value = next;
        }

        /// <summary>The parameters of the text when a Select of this flow rendered it; else null.</summary>
        public static List<Parameter> Find(string sql) =>
            sql != null && Rendered.Value != null && Rendered.Value.TryGetValue(sql, out var parameters) ? parameters : null;
    }
}
