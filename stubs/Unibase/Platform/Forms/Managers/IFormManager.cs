using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): forms and the saving of their data.</summary>
    public interface IFormManager
    {
        Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, string uniqueName);
        /// <summary>The form action of the unique id, within the request's filter.</summary>
        Task<SelectResponse<FormAction>> GetActionProviderByUnqueIdAsync(SelectRequest request, string uniqueId);
        Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, long formId);
        /// <summary>Every form action provider of the program (the callers use the list at once).</summary>
        System.Collections.Generic.List<Unibase.Platform.Forms.Providers.IFormActionProvider> GetActionProvidersAsync();
        Task<SelectResponse<FormAction>> GetruleFormActionAsync(SelectRequest request, string formActionName);
        Task<ActionResponse<long>> SaveDynFormAsync(ActionRequest request, long formId, object data);
        Task<ActionResponse> SaveDynamicFormAsync(ActionRequest request, long formId, ExpandoObject obj, object parentObject = null, long recordId = 0, bool skipPermissionCheck = false);
    }
}
