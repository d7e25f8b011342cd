using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a group of tags (table unibasecmn_taggroups).</summary>
    public class TagGroup : BaseInfo, IInfo
    {
        public long TagGroupId { get; set; }
        public string GroupName { get; set; }
        /// <summary>The older form's name of the group's id, and the root tag the group's tags are under.</summary>
        public long GroupId { get => TagGroupId; set => TagGroupId = value; }
        public long ParentRootId { get; set; }

        public string __TableName => "unibasecmn_taggroups";

        public SortList GetDefaultSort() => new SortList { new Sort("taggroupid") };
    }
}
