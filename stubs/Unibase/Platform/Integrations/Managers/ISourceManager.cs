using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Infos;

namespace Unibase.Platform.Integrations.Managers
{
    /// <summary>Stand-in (Unibase platform): the outside systems data comes from and the mappings of
    /// their codes to local records.</summary>
    public interface ISourceManager
    {
        Task<SelectResponse<Source>> GetSourceAsync(SelectRequest request, string sourceName);
        Task<SelectResponse<SyncSetting>> GetSyncSettingAsync(SelectRequest request, long sourceId, string sourceCode);
    }
}
