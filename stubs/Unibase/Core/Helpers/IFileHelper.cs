using System.Threading.Tasks;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): stores files and gives back their path.</summary>
    public interface IFileHelper
    {
        Task<string> SaveFileAsync(Files.Requests.File file, long tenantId);
    }
}
