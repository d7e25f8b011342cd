using System.Collections.Generic;

namespace Unibase.Platform.Files.Infos
{
    /// <summary>Stand-in (Unibase platform): a document stored against a record (table unibase_documents), with its files.</summary>
    public class Document
    {
        public long DocumentId { get; set; }
        public string DocumentName { get; set; }
        public long RefId { get; set; }
        public List<DocumentFile> DocumentFiles { get; set; } = new List<DocumentFile>();
    }
}
