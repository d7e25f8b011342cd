using System.IO;

namespace Unibase.Core.Helpers.Files.Infos
{
    /// <summary>Stand-in (Unibase platform): a stored file.</summary>
    public class File
    {
        public string FileName { get; set; }
        public FileInfo FilePath { get; set; }
        /// <summary>The file's full path.</summary>
        public string FullName => FilePath?.FullName;
        /// <summary>The file's extension, with its dot (".csv").</summary>
        public string FileType => FilePath?.Extension;
        /// <summary>Whether the file is there.</summary>
        public bool Exists => FilePath != null && FilePath.Exists;
        /// <summary>The file's content as base64 (null when the file is not there).</summary>
        public string FileData => FilePath != null && FilePath.Exists ? System.Convert.ToBase64String(System.IO.File.ReadAllBytes(FilePath.FullName)) : null;
    }
}
