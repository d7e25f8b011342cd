using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Infos;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Files.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_documents and their unibase_documentfiles.</summary>
    public class FileManager : BaseManager, IFileManager
    {
        /// <summary>The tenant's active documents of the record, each with its active files.</summary>
        public async Task<SelectResponse<List<Document>>> GetDocumentsByRefIdAsync(SelectRequest request, long refId)
        {
            var dt = await Db.TableAsync(request.Connection,
                "SELECT d.documentid, d.documentname, d.refid, f.documentfileid, f.documentfilename, f.documentfilepath, f.filetype " +
                "FROM unibase_documents d LEFT JOIN unibase_documentfiles f ON f.documentid = d.documentid AND coalesce(f.statusid, 1) = 1 " +
                "WHERE d.refid = @refid AND d.tenantid = @tenantid AND coalesce(d.statusid, 1) = 1 ORDER BY d.documentid, f.documentfileid",
                new List<Parameter> { new Parameter("@refid", refId), new Parameter("@tenantid", request.Identity?.TenantId ?? 0) });
            var documents = new List<Document>();
            Document current = null;
            foreach (DataRow row in dt.Rows)
            {
                long documentId = (long)row["documentid"];
                if (current == null || current.DocumentId != documentId)
                {
                    current = new Document { DocumentId = documentId, DocumentName = row["documentname"] as string, RefId = refId };
                    documents.Add(current);
                }
                if (row["documentfileid"] is long fileId)
                    current.DocumentFiles.Add(new DocumentFile
                    {
                        DocumentFileId = fileId, DocumentId = documentId, DocumentFileName = row["documentfilename"] as string,
                        DocumentFilePath = row["documentfilepath"] as string, FileType = row["filetype"] as string
                    });
            }
            return new SelectResponse<List<Document>> { Result = documents };
        }
    }
}
