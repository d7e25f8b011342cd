using Unibase.Platform.Forms.Enums;

namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): a tag to save (row of unibasecmn_tags); TagId 0 makes a new one.</summary>
    public class Tag
    {
        public long TagId { get; set; }
        public string TagName { get; set; }
        /// <summary>The older form's name of the tag's name, its short code and whether it is offered first.</summary>
        public string TagTitle { get => TagName; set => TagName = value; }
        public string ShortCode { get; set; }
        public bool IsPopular { get; set; }
        public string DisplayText { get; set; }
        public long TagCategoryId { get; set; }
        public long ParentTagCategoryId { get; set; }
        public TagShowType TagShowTypeId { get; set; }
        public TagType TagTypeId { get; set; }
        public long TagGroupId { get; set; }
        public bool IsRequired { get; set; }
        public bool IsMultiple { get; set; }
        public long ParentId { get; set; }
        public long ParentRootId { get; set; }
        public string RemoteId { get; set; }
    }
}
