/*
 * Checks a contact form before it is saved and stops the save when a listed company is already
 * linked to the contact. The public ExecuteAsync unpacks the provider object and passes its parts
 * to the private overload. That overload walks the "tcscontacts" entries of the posted object and
 * asks the contact manager whether each contact/company pairing already exists. On the first match
 * it asks the company manager for the company name to put in the error. If nothing matches, the
 * posted object is passed back unchanged along with the default key value.
 */
using Unibase.Dependency;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using System.Text.Json;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class CompanyValidationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        //routename of the controller
        public string ControllerClass => "Unibase.CRM.Providers.ActionProviders.CompanyValidationPreActionProvider";

        //Name of the particular FormAction in the JSON file
        public string FormActionName => "CompanyForm";

        //Description of action provider
        public string Description => "Company FormAction";

        //Unique ID particular childform
        public UniqueKey UniqueId => Actions.CompanyAction;

        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue,
            ExpandoObject obj,
            List<DocParameter> docParametersList, long defaultPKValue)
        {
            var selectRequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> exObjDict = obj;
            var _serv = DependencyConfig.Resolve<ICompanyManager>();
            var _productManager = DependencyConfig.Resolve<IContactManager>();

            var objDictIn = exObjDict["tcscontacts"];
            var reqTransactionsList = JsonSerializer.Serialize(objDictIn);
            // Serializing and then deserializing turns whatever the posted "tcscontacts" value
            // holds into a list of dictionaries that can be read by key.
            var reqTransactionDicts = (List<ExpandoObject>)JsonHelper.DeserializeJson(reqTransactionsList, typeof(List<ExpandoObject>));
            for (int i = 0; i < reqTransactionDicts.Count; i++)
            {
                IDictionary<string, dynamic> reqTransactionDict = reqTransactionDicts[i];
                // Entries without a "companyid" key are skipped and never block the save.
                if (reqTransactionDict.ContainsKey("companyid"))
                {
                    var parentCompanyRefid = Convert.ToInt64(reqTransactionDict["companyid"].ToString());
                    // Both ids go through ToString and Convert.ToInt64, so a missing "contactid"
                    // key or a non-numeric value throws rather than returning an error response.
                    var parentContactRefid = Convert.ToInt64(exObjDict["contactid"].ToString());
                    var companyidandcontactid =
                        await _productManager.GetTCSContactCompanyIdandContactIdAsync(selectRequest, parentContactRefid,
                            parentCompanyRefid);

                    // Returning on the first match means only one clashing company is reported,
                    // even when several entries clash.
                    if (companyidandcontactid.Result.Count > 0)
                    {
                        var company = await _serv.GetCompanyAsync(selectRequest, parentCompanyRefid);
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error",
                            company.Result.CompanyName +
                            " Already Exists");
                    }
                }
            }

            var response = new FormActionResponse();
            response.Obj = exObjDict as ExpandoObject;
            // The default primary key value from the provider object is returned as the record
            // key.
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject,
                providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// Each read returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
