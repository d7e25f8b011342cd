using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a tag that records of a form can carry (table unibasecmn_tags,
    /// the table the code's own SQL joins).</summary>
    public class Tag : BaseInfo, IInfo
    {
        public long TagId { get; set; }
        public string TagName { get; set; }
        public string ShortCode { get; set; }
        /// <summary>The older form's name of the tag's name.</summary>
        public string TagTitle { get => TagName; set => TagName = value; }
        public long TagItemId { get; set; }
        /// <summary>The tag group the tag belongs to.</summary>
        public long TagGroupId { get; set; }
        public long TagCategoryId { get; set; }
        public long ParentId { get; set; }
        public long ParentRootId { get; set; }

        public new enum Property { TagId, TagName, ShortCode, ParentId }

        public string __TableName => "unibasecmn_tags";

        public SortList GetDefaultSort() => new SortList { new Sort("tagid") };
    }
}
