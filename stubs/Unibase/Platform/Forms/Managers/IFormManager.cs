using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): the forms and the saving of their records.</summary>
    public interface IFormManager
    {
        Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, string uniqueId);
        Task<ActionResponse> SaveDynamicFormAsync(ActionRequest request, long formId, ExpandoObject obj, object parentObject, long recordId, bool skipPermissionCheck);
    }
}
