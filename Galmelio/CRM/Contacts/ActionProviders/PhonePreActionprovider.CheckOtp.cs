/*
 * Blocks saving a phone entry whose OTP has been filled in but not verified. Both Execute and the
 * private ExecuteAsync check the otp and isverified fields only when both keys are present. They
 * return error "1" when otp is non-empty and isverified parses to false; otherwise the form object
 * passes through. The public ExecuteAsync override forwards the provider object's parts to the
 * private async overload.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class PhonePreActionprovider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.CRM.Providers.ActionProviders.PhonePreActionprovider,Galmelio.CRM.Contacts"; }
        }

        public string FormActionName
        {
            get { return "PhoneOTPActionprovider"; }
        }

        public string Description
        {
            get { return "PhoneOTP ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.PhoneOTPActionprovider; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public ActionResponse<System.Dynamic.ExpandoObject> Execute(ActionRequest request, object idValue, System.Dynamic.ExpandoObject obj,
           List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            IDictionary<string, dynamic> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // If either key is absent, the check is skipped and the save succeeds.
            if (dictObj.ContainsKey("otp") && dictObj.ContainsKey("isverified"))
            {
                // Example: otp "4821" with isverified "False" fails, while an empty otp passes
                // whatever isverified holds. Convert.ToBoolean accepts only "True" or "False" text
                // in any letter case, so other text throws FormatException.
                if (!string.IsNullOrEmpty(dictObj["otp"].ToString()) && !System.Convert.ToBoolean(dictObj["isverified"].ToString()))
                {
                    return ActionResponse<System.Dynamic.ExpandoObject>.CreateErrorResponse("1", "Otp Not Verified ");
                }
            }
            return ActionResponse<System.Dynamic.ExpandoObject>.CreateSuccessResponse("Success", (System.Dynamic.ExpandoObject)dictObj);
        }

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, dynamic> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            if (dictObj.ContainsKey("otp") && dictObj.ContainsKey("isverified"))
            {
                // Task.Delay(0) completes at once; it only gives the method something to await.
                await Task.Delay(0);
                if (!string.IsNullOrEmpty(dictObj["otp"].ToString()) && !System.Convert.ToBoolean(dictObj["isverified"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Otp Not Verified ");
                }
            }
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as System.Dynamic.ExpandoObject;
            // The default primary key value is returned as given.
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public async override Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// A new list is built on each read, holding only this action's key.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<Unibase.Platform.Keys.UniqueKey> { Actions.PhoneOTPActionprovider };
    }
}
