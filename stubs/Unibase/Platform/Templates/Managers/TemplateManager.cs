using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Infos;

namespace Unibase.Platform.Templates.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_templates of the request's tenant.</summary>
    public class TemplateManager : BaseManager, ITemplateManager
    {
        public Task<SelectResponse<List<Template>>> GetTemplatesAsync(SelectRequest request, string providerName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("providername", providerName) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetListAsync<Template>(srequest);
        }

        /// <summary>The tenant's templates of an installed app.</summary>
        public Task<SelectResponse<List<Template>>> GetTemplatesByAppAsync(SelectRequest request, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetListAsync<Template>(srequest);
        }

        public Task<SelectResponse<Template>> GetTemplateAsync(SelectRequest request, long templateId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("templateid", templateId));
            return GetSingleAsync<Template>(srequest);
        }

        public Task<SelectResponse<List<CopyItem>>> GetCopyItemsAsync(SelectRequest request, long templateId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("templateid", templateId));
            return GetListAsync<CopyItem>(srequest);
        }

        public Task<SelectResponse<TemplateSetting>> GetTemplateSettingAsync(SelectRequest request, long objectTypeId, long addtionalId, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("objecttypeid", objectTypeId) & Exp.Eq("additionalid", addtionalId) & Exp.Eq("installedappid", installedAppId)
                & Exp.Eq("statusid", 1) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetSingleAsync<TemplateSetting>(srequest);
        }
    
        public Task<ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExceuteActionAsync(ActionRequest request, System.Dynamic.ExpandoObject obj, System.Reflection.MethodInfo method) =>
            new Unibase.Platform.Forms.Providers.FormActionProvider().CreateAsync(request, obj);
    }
}
