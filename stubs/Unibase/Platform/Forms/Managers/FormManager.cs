using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_forms and saves a form's posted values as
    /// a row of the form's table (a new row when recordId is 0); the result is the row's key.</summary>
    public class FormManager : BaseManager, IFormManager
    {
        public Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, string uniqueId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("uniqueid", uniqueId));
            return GetSingleAsync<Form>(srequest);
        }

        public async Task<ActionResponse> SaveDynamicFormAsync(ActionRequest request, long formId, ExpandoObject obj, object parentObject, long recordId, bool skipPermissionCheck)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("formid", formId));
            var form = await GetSingleAsync<Form>(srequest);
            if (form.Result == null) return ActionResponse.CreateErrorResponse("FORM404", "Form not found");
            var options = new EntityOptions { TableName = form.Result.TableName, PkColumn = form.Result.PkColumnName, Id = recordId, IsNewEntity = recordId == 0 };
            return await _repository.SaveAsync(request, options, new Dictionary<string, object>(obj));
        }
    }
}
