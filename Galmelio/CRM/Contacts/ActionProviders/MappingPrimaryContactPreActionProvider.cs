/*
 * Rewrites a form's submitted field values before the form action runs, filling each sub-contact
 * line with an organisation id for its primary contact. The public ExecuteAsync unpacks the
 * provider object and hands off to the private overload, which walks every field, turns text or
 * JSON array fields into lists of line dictionaries and fixes each line's primaryorgid. Text
 * fields are resolved through the organisation manager by name. JSON array fields instead carry
 * the last non-zero id down the list. The rebuilt values return as an ExpandoObject in a success
 * response.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Threading.Tasks;
using System.Text.Json;
using Unibase;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Core.Helpers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Registered as a pre-action, so its output object replaces the request object before the form
    /// action itself runs.
    /// </summary>
    public class MappingPrimaryContactPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.MappingPrimaryContactPreActionProvider,Galmelio.CRM.Contacts";

        public string FormActionName => "Mapping Primary Contact";

        public string Description => "Mapping Primary Contact PreActionProvider";
        public UniqueKey UniqueId => Actions.MappingPrimaryContact;
        public int ActionType => (int)FormAction.FormActionType.PreAction;
        /// <summary>
        /// IdValue and docParametersList are accepted but not read; defaultPKValue is passed
        /// straight into the response.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // One select request is shared by every organisation lookup below.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj;
            IOrganizationManager orgManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();
            var expObject = new Dictionary<string, object>();
            // Each form field is inspected. A string or a JSON array is parsed as a list of
            // sub-contact lines. Any other value is kept as it is in expObject.
            foreach (KeyValuePair<string, dynamic> dict in dictObj)
            {
                string jsonString = "";
                // An empty string leaves jsonString empty, so that field gets no entry in
                // expObject and drops out of the result.
                if (dict.Value.GetType() != typeof(JsonElement))
                {
                    if (dict.Value.GetType() == typeof(string))
                    {
                        jsonString = dict.Value.ToString();
                    }
                    else
                    {
                        expObject[dict.Key] = dict.Value;
                    }
                }
                else
                {
                    if (((JsonElement)dict.Value).ValueKind.ToString() == System.Text.Json.JsonValueKind.Array.ToString())
                    {
                        jsonString = dict.Value.ToString();
                    }
                    else
                    {
                        // Non-array JSON values are stored as their text form, not as JsonElement.
                        expObject[dict.Key] = dict.Value.ToString();
                    }
                }
                
                if (jsonString != "")
                {
                    object list = JsonHelper.DeserializeJson(jsonString, typeof(List<Dictionary<string, object>>));
                    // Reset per field, so a carried id never crosses from one list field into
                    // another.
                    long primaryorgid = 0;
                    foreach (Dictionary<string, dynamic> subContactLines in (list as List<Dictionary<string, object>>))
                    {
                        // Text-sourced lists are resolved by organisation name; JSON arrays are
                        // assumed to hold ids already.
                        if (dict.Value.GetType() == typeof(string))
                        {
                            // Each name condition is ANDed onto whatever filter the shared request
                            // already holds.
                            Exp exp = srequest.Filter();
                            exp = exp & Exp.Eq(Organization.Property.OrganizationName.ToString(), subContactLines["subcontactid_organizationname"].ToString());
                            srequest.Filter(exp);
                            var orgInfo = await orgManager.GetOrganizationAsync(srequest);
                            // A filled primaryorgid holds an organisation name here and is swapped
                            // for that organisation's id. An empty one falls back to the
                            // sub-contact's own organisation.
                            if (subContactLines["primaryorgid"].ToString() != "")
                            {
                                Exp expression = srequest.Filter();
                                expression = expression & Exp.Eq(Organization.Property.OrganizationName.ToString(), subContactLines["primaryorgid"].ToString());
                                srequest.Filter(expression);
                                var organizationInfo = await orgManager.GetOrganizationAsync(srequest);
                                primaryorgid = Convert.ToInt64(organizationInfo.Result[0].OrganizationId);
                                subContactLines["primaryorgid"] = Convert.ToInt64(primaryorgid);
                            }
                            else
                            {
                                subContactLines["primaryorgid"] = Convert.ToInt64(orgInfo.Result[0].OrganizationId);
                            }
                            // The name is rewritten with the form returned by the lookup.
                            subContactLines["subcontactid_organizationname"] = orgInfo.Result[0].OrganizationName;
                        }
                        else
                        {
                            // Carry-forward rule, for example ids 7, 0, 9, 0 become 7, 7, 9, 9. A
                            // leading 0 stays 0 because nothing has been seen yet.
                            if (subContactLines["primaryorgid"].ToString() != "0")
                            {
                                primaryorgid = Convert.ToInt64(subContactLines["primaryorgid"].ToString());
                            }
                            else
                                subContactLines["primaryorgid"] = primaryorgid;
                        }

                    }
                    // The same list object is stored, so the in-place edits to its lines are kept.
                    expObject[dict.Key] = list;
                }
            }
            // Round-tripping through JSON rebuilds the collected dictionary as an ExpandoObject
            // for the response.
            var listJson = System.Text.Json.JsonSerializer.Serialize(expObject);
            object expandoObj = JsonHelper.DeserializeJson(listJson, typeof(ExpandoObject));
            FormActionResponse Returnresponse = new FormActionResponse();
            // The response carries the mapped form object and the default primary key value.
            Returnresponse.Obj = expandoObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }
        /// <summary>
        /// Entry point called by the form framework.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var response = await this.ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
            return response;
        }
        public List<UniqueKey> AppliedApps =>
          new List<UniqueKey>
          {
                Actions.MappingPrimaryContact
          };
    }
}
