using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.AppKeys.Infos
{
    /// <summary>Stand-in (Unibase platform): an app key (table unibase_appkeys), named by its unique name.</summary>
    public class AppKey : BaseInfo, IInfo
    {
        public long AppKeyId { get; set; }
        public string UniqueName { get; set; }

        public new enum Property { AppKeyId, UniqueName }

        public string __TableName => "unibase_appkeys";

        public SortList GetDefaultSort() => new SortList { new Sort("appkeyid") };
    }
}
