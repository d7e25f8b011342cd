namespace Unibase.Core.Helpers.Files.Requests
{
    /// <summary>Stand-in (Unibase platform): a file to store, given as base64 content.</summary>
    public class File
    {
        public File(string content, string fileName)
        {
            Content = content;
            FileName = fileName;
        }

        public File() { }

        public string Content { get; set; }

        /// <summary>The content (base64), by its other name.</summary>
        public string FileData { get => Content; set => Content = value; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileType { get; set; }
        public long FileId { get; set; }
        /// <summary>The content as bytes; saved in place of Content when set.</summary>
        public byte[] ByteData { get; set; }
        public string Data { get; set; }
    }
}
