/*
 * Fills in the contact detail id on a form's request object for the Credit Limit action before the
 * form is processed. The public ExecuteAsync unpacks the provider object and calls the private
 * overload. That overload looks up the contact's detail rows through the organization manager,
 * takes the last row's contactdetailid, and writes it back into the request object. It then
 * returns a success response carrying that object and the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{

    public class CreditLimitPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => (GetType()).AssemblyQualifiedName;
        public string FormActionName => "CreditLimit";
        public string Description => "Credit Limit";
        public UniqueKey UniqueId => Actions.CreditLimit;
        public int ActionType => 1;
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CreditLimit };

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, dynamic IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var vObj = obj as IDictionary<string, dynamic>;

            var sr = SelectRequest.FromRequest(request);

            // The request object must contain a numeric contactid, or the lookup below throws.
            var contactId = vObj["contactid"].ToString();
            var organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            long vContactDetailsId = 0;
            var vResult = await organizationManager.GetContactDeatilsAsync(sr, Convert.ToInt64(contactId));
            // An empty JSON array skips parsing, which leaves the detail id at 0.
            if (vResult.Result != "[]")
            {
                var jsonArray = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(vResult.Result.ToString());
                if (jsonArray.Count > 0)
                {
                    // Each row overwrites the id, so the last row wins: rows with ids 5 and 9 give
                    // 9.
                    for (int jsonIndex = 0; jsonIndex < jsonArray.Count; jsonIndex++)
                    {
                        vContactDetailsId = Convert.ToInt64(jsonArray[jsonIndex]["contactdetailid"].ToString());
                    }
                }
            }

            // Only an existing key is updated, so a form without this field is left unchanged.
            if (vObj.ContainsKey("contactdetailid")) vObj["contactdetailid"] = vContactDetailsId;

            var response = new FormActionResponse();
            response.Obj = vObj as ExpandoObject;
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
    }
}
