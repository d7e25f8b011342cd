using System.Threading.Tasks;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): stores files and gives back their path.</summary>
    public interface IFileHelper
    {
        Task<string> SaveFileAsync(Files.Requests.File file, long tenantId);
        /// <summary>The stored file at the path.</summary>
        Task<Files.Infos.File> GetFileInfoAsync(string path);
        /// <summary>A new empty folder for the tenant's temporary files.</summary>
        string CreateTempPath(long tenantId);
        Files.Infos.File GetFileInfo(string path);
        Task<bool> IsFileExistsAsync(string path);
        Task<bool> IsDirectoryExistAsync(string path);
        Task CreateDirectoryAsync(string path);
        Task CopyFileAsync(string sourcePath, string targetPath);
        Task DeleteFileAsync(string path);
        /// <summary>The stored file at the path: its full path and its content as base64.</summary>
        Task<Files.Requests.File> GetBase64Async(string path);
    }
}
