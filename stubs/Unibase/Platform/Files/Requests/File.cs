namespace Unibase.Platform.Files.Requests
{
    /// <summary>Stand-in (Unibase platform): a file of a gallery or document as the forms post it.</summary>
    public class File
    {
        public long FileId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileType { get; set; }
        public string FileData { get; set; }
    }
}
