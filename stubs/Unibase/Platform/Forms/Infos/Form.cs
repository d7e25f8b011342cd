using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a form of an installed app and the table it saves to
    /// (table unibase_forms).</summary>
    public class Form : BaseInfo, IInfo
    {
        public long FormId { get; set; }
        public string UniqueId { get; set; }
        public long FormInstalledAppId { get; set; }
        public string TableName { get; set; }
        public string PkColumnName { get; set; }

        public string __TableName => "unibase_forms";

        public SortList GetDefaultSort() => new SortList { new Sort("formid") };
    }
}
