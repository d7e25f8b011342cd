/*
 * Syncs a contact's support-user records to an external integration when a form action runs. The
 * main ExecuteAsync reads the "galmeliocrm_contacts" doc parameter and converts its primary-key
 * value to the declared key type. It sends that key as contactid to "supportuser_getsupportuser"
 * and pushes each returned row to "supportuser_updatesupportuser". On success it returns the
 * incoming object together with defaultPKValue. The FormActionProviderObject overload unpacks its
 * fields and delegates to the main overload.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using Unibase.Platform.Forms.Requests;
using Unibase.Dependency;
using Unibase.Core.Helpers;
using System.Text.Json;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class UpdateSupportUserPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "UpdateSupportUser";
        public string Description => "UpdateSupportUser ActionProvider";
        public UniqueKey UniqueId => Actions.UpdateSupportUser;
        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj,
            List<DocParameter> docParametersList, long defaultPKValue)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // obj must be a dictionary-backed ExpandoObject whose "DocParameters" entry supplies
            // the doc parameter list used below.
            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            List<DocParameter> docParameters = dictObj["DocParameters"] as List<DocParameter>;
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

            object contactid = 0;
                        
                // Find returns the first doc parameter of the contacts doc type.
                var contactinfo = docParameters.Find(x => x.DocType == "galmeliocrm_contacts");
                var pkColumn = contactinfo.PrimaryKeyColumn;
                // The key value is read through the column named by PrimaryKeyColumn, converted to
                // a string, then converted to the type named in Pk_DatatypeUniqueKey. For example,
                // with "System.Int64" and a stored value of 42, contactid becomes the long 42.
                contactid = Convert.ChangeType(((IDictionary<string, object>)contactinfo.Parameters)[pkColumn].ToString(), Type.GetType(contactinfo.Pk_DatatypeUniqueKey));

                IIntegratorManager integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
                ExecuteService executeService = new ExecuteService();
                dynamic user = new ExpandoObject();
                // Here contactid is the contact record's own primary key.
                user.contactid = contactid;
                executeService.PayLoad = user;

                var userresult=await integrationmgr.ExecuteRequestByServiceCodeAsync(request,"supportuser_getsupportuser",executeService) as ActionResponse;
                    
                // Integration errors are returned with code "1", and no update calls are made.
                if (userresult.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", userresult.Message);
                }

                // The lookup result is parsed from its string form into one dictionary per
                // support-user row.
                List<Dictionary<string, object>> Response = JsonHelper.DeserializeJson(userresult.Result.ToString(), typeof(List<Dictionary<string, object>>)) as List<Dictionary<string, object>>;

                for (int i = 0; i < Response.Count; i++)
                {
                    // Each field defaults to an empty string when its key is absent or null.
                    // Source keys are renamed: contactname becomes username and emailaddress
                    // becomes email.
                    IDictionary<string, object> obje = new ExpandoObject();
                    obje["unibaseid"] =(Response[i].ContainsKey("unibaseid") && Response[i]["unibaseid"] != null) ? Response[i]["unibaseid"].ToString():string.Empty;
                    obje["username"] = (Response[i].ContainsKey("contactname") && Response[i]["contactname"] != null) ? Response[i]["contactname"].ToString() : string.Empty; 
                    obje["phonenumber"] = (Response[i].ContainsKey("phonenumber") && Response[i]["phonenumber"] != null) ? Response[i]["phonenumber"].ToString() : string.Empty;
                    obje["email"] = (Response[i].ContainsKey("emailaddress") && Response[i]["emailaddress"] != null) ? Response[i]["emailaddress"].ToString() : string.Empty;
                    obje["stagename"] = (Response[i].ContainsKey("stagename") && Response[i]["stagename"] != null) ? Response[i]["stagename"].ToString() : string.Empty;
                    // Each update call gets only its own row, because the shared ExecuteService's
                    // payload is overwritten every iteration.
                    executeService.PayLoad = obje as ExpandoObject;
                    var result = await integrationmgr.ExecuteRequestByServiceCodeAsync(request, "supportuser_updatesupportuser", executeService) as ActionResponse;

                    // The first failing update aborts the remaining rows. Rows already sent are
                    // not reverted.
                    if (result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message);
                    }
                }

                // The success response echoes the incoming object and defaultPKValue without
                // changing either.
                FormActionResponse Returnresponse = new FormActionResponse();
                Returnresponse.Obj = dictObj as ExpandoObject;
                Returnresponse.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
            
        }

        /// <summary>
        /// Unpacks IdValue, RequestObject, DocParametersList and DefaultPKValue into the main
        /// overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {            
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList,providerObject.DefaultPKValue);
        }

        public List<UniqueKey> AppliedApps
        {
            // Each read builds a new list holding only Actions.UpdateSupportUser.
            get => new List<UniqueKey>
            {
                Actions.UpdateSupportUser               
            };
        }
    }
}
