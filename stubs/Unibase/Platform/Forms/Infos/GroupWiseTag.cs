using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a tag group given to a record (table unibasecmn_groupwisetags).</summary>
    public class GroupWiseTag : BaseInfo, IInfo
    {
        public long GroupWiseTagId { get; set; }
        public long RefId { get; set; }
        public long TagGroupId { get; set; }

        public string __TableName => "unibasecmn_groupwisetags";

        public SortList GetDefaultSort() => new SortList { new Sort("groupwisetagid") };
    }
}
