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
        /// <summary>The names of the group's tags a form posts with it ("Name-ShortCode|" each).</summary>
        public string TagNames { get; set; }

        public string __TableName => "unibasecmn_groupwisetags";

        public SortList GetDefaultSort() => new SortList { new Sort("groupwisetagid") };
    }
}
