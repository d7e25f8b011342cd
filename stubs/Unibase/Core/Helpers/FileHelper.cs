using System;
using System.IO;
using System.Threading.Tasks;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): writes files under the folder of the GALMELIO_FILES setting
    /// (default: galmelio-files in the temp folder); the path is the one the file asks for.</summary>
    public class FileHelper : IFileHelper
    {
        public static string Root => Environment.GetEnvironmentVariable("GALMELIO_FILES") ?? Path.Combine(Path.GetTempPath(), "galmelio-files");

        public async Task<string> SaveFileAsync(Files.Requests.File file, long tenantId)
        {
            var relative = file.FilePath ?? Path.Combine(tenantId.ToString(), file.FileName);
            var full = Full(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            await System.IO.File.WriteAllBytesAsync(full, file.ByteData ?? Convert.FromBase64String(file.Content ?? ""));
            return relative;
        }

        public Task<Files.Infos.File> GetFileInfoAsync(string path)
        {
            return Task.FromResult(new Files.Infos.File { FileName = Path.GetFileName(path), FilePath = Full(path) });
        }

        public Files.Infos.File GetFileInfo(string path) => GetFileInfoAsync(path).GetAwaiter().GetResult();

        /// <summary>A new folder for the tenant's temporary files, with its trailing separator: the callers add
        /// a file's name to it (014 getbulkinvoiceprint) or combine it with one (020, 022 CSV exports).</summary>
        public string CreateTempPath(long tenantId)
        {
            var folder = Path.Combine(Root, tenantId.ToString(), "temp", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>The platform's web root ("/wwwroot/..." or "~/...", as the stored paths write it) is the files folder; any other
        /// rooted path is taken as it is (the callers move files by the same path); any other under the files folder. "~" followed by the web
        /// root's folder is the folder above it (016 GuestsPost makes "~//wwwroot/_files/..." of a stored "~/_files/...").</summary>
        internal static string Full(string path)
        {
            if (path.StartsWith("~/"))
            {
                path = "/" + path.Substring(1).TrimStart('/');
                if (!path.StartsWith("/wwwroot/", StringComparison.OrdinalIgnoreCase)) path = "/wwwroot" + path;
            }
            if (path.StartsWith("/wwwroot/", StringComparison.OrdinalIgnoreCase)) return Path.Combine(Root, path.Substring("/wwwroot/".Length).TrimStart('/'));
            return Path.IsPathRooted(path) ? path : Path.Combine(Root, path);
        }

        public Task<bool> IsFileExistsAsync(string path) => Task.FromResult(System.IO.File.Exists(Full(path)));

        public Task<bool> IsDirectoryExistAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        /// <summary>Creates the folder the path is in (up to its last separator): the callers name a folder with its
        /// trailing separator ("/wwwroot/_files/People/"), or the file they will write in it (014 getbulkinvoiceprint).</summary>
        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.CompletedTask;
        }

        public Task CopyFileAsync(string sourcePath, string targetPath)
        {
            var target = Full(targetPath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            System.IO.File.Copy(Full(sourcePath), target, true);
            return Task.CompletedTask;
        }

        public async Task<Files.Requests.File> GetBase64Async(string path)
        {
            var full = Full(path);
            return new Files.Requests.File
            {
                FileName = Path.GetFileName(full),
                FilePath = full,
                Content = Convert.ToBase64String(await System.IO.File.ReadAllBytesAsync(full))
            };
        }

        public Task DeleteFileAsync(string path)
        {
            System.IO.File.Delete(Full(path));
            return Task.CompletedTask;
        }
    }
}
