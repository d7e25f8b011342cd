using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Automation.Infos
{
    /// <summary>Stand-in (Unibase platform): what a rule watches: a doc type of an installed app
    /// (table unibase_ruleproviders).</summary>
    public class RuleProvider : BaseInfo, IInfo
    {
        public long RuleProviderId { get; set; }
        public long DoctypeId { get; set; }
        public long InstalledAppId { get; set; }

        public string __TableName => "unibase_ruleproviders";

        public SortList GetDefaultSort() => new SortList { new Sort("ruleproviderid") };
    }
}
