using System.Collections.Generic;
using System.Linq;

namespace Unibase.Data.Sorting
{
    /// <summary>Stand-in (Unibase platform): an ORDER BY list.</summary>
    public class SortList : List<Sort>
    {
        public override string ToString() => string.Join(", ", this.Select(s => s.ToString()));
    }
}
