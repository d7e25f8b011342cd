using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Automation.Infos
{
    /// <summary>Stand-in (Unibase platform): an automation rule (table unibase_rules).</summary>
    public class Rule : BaseInfo, IInfo
    {
        public long RuleId { get; set; }
        public string RuleName { get; set; }
        public long RuleProviderId { get; set; }

        public string __TableName => "unibase_rules";

        public SortList GetDefaultSort() => new SortList { new Sort("ruleid") };
    }
}
