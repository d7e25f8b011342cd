using Unibase.Data.Sorting;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a tag put on a record (table unibasecmn_tagitems; RefId is
    /// the record's key).</summary>
    public class TagItem : BaseInfo, IInfo
    {
        public long TagItemId { get; set; }
        public long TagId { get; set; }
        public long RefId { get; set; }

        public string __TableName => "unibasecmn_tagitems";

        public SortList GetDefaultSort() => new SortList { new Sort("tagitemid") };
    }
}
