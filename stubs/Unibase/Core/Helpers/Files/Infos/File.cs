namespace Unibase.Core.Helpers.Files.Infos
{
    /// <summary>Stand-in (Unibase platform): a stored file, by its path (as a request carries it: under the
    /// files folder, the web root or rooted, as FileHelper reads paths).</summary>
    public class File
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>The file's full path.</summary>
        public string FullName => FilePath == null ? null : FileHelper.Full(FilePath);
        /// <summary>The file's extension, with its dot (".csv").</summary>
        public string FileType => FilePath == null ? null : System.IO.Path.GetExtension(FilePath);
        /// <summary>Whether the file is there.</summary>
        public bool Exists => FilePath != null && System.IO.File.Exists(FullName);
        /// <summary>The file's content as base64 (null when the file is not there).</summary>
        public string FileData => Exists ? System.Convert.ToBase64String(System.IO.File.ReadAllBytes(FullName)) : null;
    }
}
