/*
 * Carries a company's id, name, short code and GstInNo together with one file's name, type, path
 * and id. The file content travels both as a string and as a byte array, next to a free Data
 * string.
 */
using Unibase.Platform.Data;


namespace Galmelio.CRM.Companies.Requests
{
    public class Company : BaseRequest
    {
        public long CompanyId { get; set; }

        public string CompanyName { get; set; }

        public string ShortCode { get; set; }

        public string GstInNo { get; set; }        

        public string FileName { get; set; }        

        public string FileType { get; set; }

        public string FileData { get; set; }

        public string FilePath { get; set; }

        public long FileId { get; set; }

        public byte[] ByteData { get; set; }

        public string Data { get; set; }
    }
}
