using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): a copy of a template to print (original, duplicate...),
    /// table unibase_templatecopyitems.</summary>
    public class CopyItem : BaseInfo, IInfo
    {
        public long CopyItemId { get; set; }
        public long TemplateId { get; set; }
        public string CopyItemName { get; set; }
        public int DisplayIndex { get; set; }

        public string __TableName => "unibase_templatecopyitems";

        public SortList GetDefaultSort() => new SortList { new Sort("displayindex") };
    }
}
