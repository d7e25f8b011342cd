using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Integrations.Infos
{
    /// <summary>Stand-in (Unibase platform): an outside system data comes from (table unibase_sources).</summary>
    public class Source : BaseInfo, IInfo
    {
        public long SourceId { get; set; }
        public string SourceName { get; set; }

        public string __TableName => "unibase_sources";

        public SortList GetDefaultSort() => new SortList { new Sort("sourceid") };
    }
}
