/*
 * Checks EPF form fields before the record is saved. ExecuteAsync reads pfenabled, pfaccountnumber
 * and uannumber from the request object. It rejects a UAN longer than 10 characters. When PF is
 * enabled, it also requires a 27-character account number that matches a fixed pattern. If the
 * checks pass, it returns the object unchanged with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System.Dynamic;
using System.Text.RegularExpressions;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class statutorycomponentEPFActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return this.GetType().AssemblyQualifiedName;   }
        }

        public string FormActionName
        {
            get { return "statutorycomponentEPF ActionProvider"; }
        }
        
        public string Description
        {
            get { return "statutorycomponentEPFActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Resources.Actions.StatutoryComponent; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            var dictObj = (IDictionary<String, Object>)obj;
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // The object is returned as a success without any checks.
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("success", dictObj as ExpandoObject);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue; 
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            IDictionary<String, Object> dictObj = obj;
            // A missing field or a null value throws here instead of producing an error response.
            var pfenabled = dictObj["pfenabled"].ToString();
            var PFAccountNumber = dictObj["pfaccountnumber"].ToString();
            var uanumber = dictObj["uannumber"].ToString();
            int PFAccountNoLength = PFAccountNumber.Length;
            // Only lengths above 10 are rejected, so a shorter or empty UAN passes.
            if (uanumber.Length > 10)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "UAN Number should contain 10 digits");
            }

            // Convert.ToBoolean accepts "true" or "false" in any case, and any other text throws a
            // FormatException.
            if (Convert.ToBoolean(pfenabled) == true)
            {
                if (!(PFAccountNoLength == 27))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "Please Enter Valid EPF Number");
                }
            }
            // The groups are 2 letters, 3 letters, 7 digits, 3 digits and 8 digits, which is 23
            // characters, and each may be followed by an optional 's' or '/'. With the 27-length
            // check above, all four separators must be present: 23 + 4 = 27.
            String strForMatching = @"^[A-Z]{2}[s/]?[A-Z]{3}[s/]?[0-9]{7}[s/]?[0-9]{3}[s/]?[0-9]{8}$";
            // The match is computed even when PF is disabled, but its result only matters when PF
            // is enabled.
            var pf = Regex.IsMatch(PFAccountNumber, strForMatching);
            if (Convert.ToBoolean(pfenabled) == true)
            {
                if (pf == false)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "Please Enter Valid EPF Number");
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            // The key is passed through from the provider object unchanged.
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res); ;
        }

        public List<UniqueKey> AppliedApps
        {
            get 
            {
                // A new empty list is returned on each read.
                return new List<UniqueKey>();
            }
        }
    }
}
