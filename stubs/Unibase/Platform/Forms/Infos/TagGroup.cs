using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a group of tags (table unibasecmn_taggroups).</summary>
    public class TagGroup : BaseInfo, IInfo
    {
        public long TagGroupId { get; set; }
        public string GroupName { get; set; }

        public string __TableName => "unibasecmn_taggroups";

        public SortList GetDefaultSort() => new SortList { new Sort("taggroupid") };
    }
}
