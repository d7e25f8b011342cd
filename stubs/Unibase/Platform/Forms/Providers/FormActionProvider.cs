using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): saves a submitted form (its "formid" names the form) as the
    /// form route does, and hands back the saved record.</summary>
    public class FormActionProvider
    {
        /// <summary>The record's id, the posted form (by name) and its documents, as a provider's LoadAsync reads them.</summary>
        public object IdValue { get; set; }
        public IDictionary<string, dynamic> RequestObject { get; set; }
        public List<Unibase.Platform.Forms.Requests.DocParameter> DocParametersList { get; set; }
        public long DefaultPKValue { get; set; }


        public async Task<ActionResponse<FormActionResponse>> CreateAsync(ActionRequest request, ExpandoObject obj)
        {
            IDictionary<string, object> data = obj;
            var formIdKey = FindKey(data.Keys, "formid");
            if (formIdKey == null || !long.TryParse(Convert.ToString(data[formIdKey]), out long formId))
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "formid is required");
            var saved = await DependencyConfig.Resolve<IFormManager>().SaveDynamicFormAsync(request, formId, obj, null, 0, false);
            var response = new ActionResponse<FormActionResponse>
            {
                Status = saved.Status,
                Code = saved.Code,
                Message = saved.Message,
                Result = new FormActionResponse { Obj = obj, PkValue = Convert.ToInt64(saved.PkValue ?? 0L) }
            };
            return response;
        }

        private static string FindKey(ICollection<string> keys, string name)
        {
            foreach (var key in keys)
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) return key;
            return null;
        }
    }
}
