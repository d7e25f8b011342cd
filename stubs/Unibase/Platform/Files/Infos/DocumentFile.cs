using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Files.Infos
{
    /// <summary>Stand-in (Unibase platform): a file attached to a document (table unibase_documentfiles).</summary>
    public class DocumentFile : BaseInfo, IInfo
    {
        public long DocumentFileId { get; set; }
        public string DocumentFileName { get; set; }
        public string DocumentFilePath { get; set; }
        public long DocumentId { get; set; }
        public string FileType { get; set; }

        public string __TableName => "unibase_documentfiles";

        public SortList GetDefaultSort() => new SortList { new Sort("documentfileid") };
    }
}
