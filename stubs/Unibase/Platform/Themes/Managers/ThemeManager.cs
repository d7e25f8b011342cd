using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Themes.Infos;

namespace Unibase.Platform.Themes.Managers
{
    /// <summary>Stand-in (Unibase platform): reads the unibasethemes_* tables.</summary>
    public class ThemeManager : BaseManager, IThemeManager
    {
        /// <summary>The navigation (menu) of the company; 0 when it has none.</summary>
        public async Task<long> GetNavigationAsync(SelectRequest request, long companyId)
        {
            var dt = await Db.TableAsync(request.Connection, "SELECT navigationid FROM unibasethemes_navigations WHERE companyid = @companyid ORDER BY navigationid LIMIT 1",
                new List<Parameter> { new Parameter("@companyid", companyId) });
            return dt.Rows.Count == 0 ? 0 : Convert.ToInt64(dt.Rows[0][0]);
        }

        public Task<SelectResponse<LayoutSetting>> GetLayoutSettingByLayoutIdAsync(SelectRequest request, long layoutId) =>
            ByIdAsync<LayoutSetting>(request, "layoutid", layoutId);

        public Task<SelectResponse<Layout>> GetLayoutByLayoutIdAsync(SelectRequest request, long layoutId) =>
            ByIdAsync<Layout>(request, "layoutid", layoutId);

        public Task<SelectResponse<DisplayMode>> GetDisplayModeAsync(SelectRequest request, long displayModeId) =>
            ByIdAsync<DisplayMode>(request, "displaymodeid", displayModeId);

        private Task<SelectResponse<T>> ByIdAsync<T>(SelectRequest request, string column, long id) where T : new()
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(column, id));
            return GetSingleAsync<T>(srequest);
        }
    }
}
