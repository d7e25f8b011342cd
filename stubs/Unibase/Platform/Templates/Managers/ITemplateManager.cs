using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Templates.Infos;

namespace Unibase.Platform.Templates.Managers
{
    /// <summary>Stand-in (Unibase platform): reads the templates of the tenant.</summary>
    public interface ITemplateManager
    {
        Task<SelectResponse<List<Template>>> GetTemplatesAsync(SelectRequest request, string providerName);
        Task<SelectResponse<List<Template>>> GetTemplatesByAppAsync(SelectRequest request, long installedAppId);
        Task<SelectResponse<Template>> GetTemplateAsync(SelectRequest request, long templateId);
        /// <summary>Runs the form action behind an action method: saves the submitted form.</summary>
        Task<ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExceuteActionAsync(ActionRequest request, System.Dynamic.ExpandoObject obj, System.Reflection.MethodInfo method);
        Task<SelectResponse<List<CopyItem>>> GetCopyItemsAsync(SelectRequest request, long templateId);
        /// <summary>The copies (titles of the printed copies) of the template, as GetCopyItemsAsync.</summary>
        Task<SelectResponse<List<CopyItem>>> GetCopiesAsync(SelectRequest request, long templateId);
        Task<SelectResponse<PrintProvider>> GetPrintProviderAsync(SelectRequest request, long printProviderId);
        Task<ActionResponse<PrintTemplate>> GenerateTemplatePDFAsync(ActionRequest request, long printProviderId, long pkId);
        Task<ActionResponse<PrintTemplate>> GenerateTemplateCsvAsync(ActionRequest request, long printProviderId, long pkId);
        Task<SelectResponse<TemplateSetting>> GetTemplateSettingAsync(SelectRequest request, long objectTypeId, long addtionalId, long installedAppId);
    }
}
