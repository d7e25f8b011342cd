using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Themes.Infos;

namespace Unibase.Platform.Themes.Managers
{
    /// <summary>Stand-in (Unibase platform): layouts, display modes and navigation of the themes.</summary>
    public interface IThemeManager
    {
        Task<long> GetNavigationAsync(SelectRequest request, long companyId);
        Task<SelectResponse<LayoutSetting>> GetLayoutSettingByLayoutIdAsync(SelectRequest request, long layoutId);
        Task<SelectResponse<Layout>> GetLayoutByLayoutIdAsync(SelectRequest request, long layoutId);
        Task<SelectResponse<DisplayMode>> GetDisplayModeAsync(SelectRequest request, long displayModeId);
    }
}
