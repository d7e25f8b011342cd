using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Integrations.Infos
{
    /// <summary>Stand-in (Unibase platform): a sync setting of an integration source (table unibase_syncsettings).</summary>
    public class SyncSetting : BaseInfo, IInfo
    {
        public long SyncSettingId { get; set; }
        public string SourceName { get; set; }
        /// <summary>The source this mapping belongs to, the source's code and the local record it maps to (0: none).</summary>
        public long SourceId { get; set; }
        public string SourceCode { get; set; }
        public long RefId { get; set; }

        public string __TableName => "unibase_syncsettings";

        public SortList GetDefaultSort() => new SortList { new Sort("syncsettingid") };
    }
}
