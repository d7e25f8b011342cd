using System.Collections.Generic;

namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): a tag given to a record (row of unibasecmn_tagitems), as a
    /// tag control posts it (with the items under it).</summary>
    public class TagItem
    {
        public long TagItemId { get; set; }
        public long TagId { get; set; }
        public string TagNames { get; set; }
        /// <summary>The tag's name, as the callers that read one item's tag name it.</summary>
        public string TagName => TagNames;
        public long RefId { get; set; }
        /// <summary>The name of the tag's top-level (root) tag, the dimension the tag belongs to.</summary>
        public string ParentRootName { get; set; }
        public string RefGuid { get; set; }
        /// <summary>The older form's names: the item's id (TagTiemId, so written there) and the record's
        /// (TagItemURN); the record's entity and the root (group) the tag is given under, 0 when a tag item row
        /// read as JSON leaves them empty.</summary>
        public long TagTiemId { get => TagItemId; set => TagItemId = value; }
        public long TagItemURN { get => RefId; set => RefId = value; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long EntityURN { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long ParentRootId { get; set; }
        public List<TagItem> TagItems { get; set; }
    }
}
