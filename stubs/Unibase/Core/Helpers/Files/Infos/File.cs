using System.IO;

namespace Unibase.Core.Helpers.Files.Infos
{
    /// <summary>Stand-in (Unibase platform): a stored file.</summary>
    public class File
    {
        public string FileName { get; set; }
        public FileInfo FilePath { get; set; }
    }
}
