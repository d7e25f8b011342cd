/*
 * Resolves a lead from a phone number for a lead-call form request. The public ExecuteAsync
 * unpacks the provider object and hands its parts to the private overload. That overload reads
 * userid and phonenumber from the request's expando object. When userid is "0", it queries
 * galmeliocrm_leads by contactnumbers and writes the matching leadid into userid. It then returns
 * the same object, changed or not, with the default primary key in a success response.
 */
using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using System.Dynamic;
using System.Collections.Generic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Data;
using Unibase.Data.Sql;


using System.Linq;
using System.Security;
namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class LeadCallsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "LeadCall";

        public string Description => "LeadCall FormAction";
        public UniqueKey UniqueId => Actions.LeadCallAction;
        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            SelectRequest selectRequest = SelectRequest.FromRequest(request);

            IDictionary<string, dynamic> o = obj;
            // Both keys must be present, because the dictionary indexer throws for a missing key.
            var userId = o["userid"].ToString();
            var phoneNumber = o["phonenumber"].ToString();
            // The lookup runs only for the exact string "0". Any other id passes through
            // unchanged.
            if (userId == "0")
            {
                var q = new Select().AllColumns().From("galmeliocrm_leads").Where("contactnumbers", phoneNumber);
                List<Parameter> par = new List<Parameter>();
                par.Add(new Parameter("contactnumbers", phoneNumber));

                var dt0 = await GetDataTableAsync(selectRequest, q, par);
                // If several leads share the number, the first returned row's leadid is used. With
                // no match, userid keeps its "0".
                if (dt0.Rows.Count >= 1)
                {
                    o["userid"] = dt0.Rows[0]["leadid"];
                }

                par = null;
                dt0 = null;
            }

            FormActionResponse actionResponse = new FormActionResponse();
            actionResponse.Obj = o as ExpandoObject;
            // The primary key is never derived from the lookup. It is always the caller's default
            // value.
            actionResponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", actionResponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
