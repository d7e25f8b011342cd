/*
 * Requires at least one tag on a form that carries a "TagControl" field, and returns the form data
 * unchanged otherwise. ExecuteAsync reads the field as a JSON list of TagItem and succeeds as soon
 * as one entry has a non-empty TagItems list. Forms without the key pass straight through.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System.Collections.Generic;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class EmployeeTagValidationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region [IActionProvider Members]

        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "EmployeeTagValidation";
        public string Description => "EmployeeTagValidation Pre Action";

        public UniqueKey UniqueId => Actions.EmployeeTagValidationPreAction;

        public int ActionType => 1;

         
        /// <summary>
        /// Both success paths return the request object itself as the response Obj, with the
        /// provider's DefaultPKValue as PkValue.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            IDictionary<string, object> dictObj = (IDictionary<string, object>)obj;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The check applies only when the key exists; a form without "TagControl" skips
            // validation entirely.
            if (dictObj.ContainsKey("TagControl"))
            {
                bool isTagItemsExists = false;
                // A null or empty TagControl value leaves isTagItemsExists false and so ends in
                // the mandatory-tag error.
                if (dictObj["TagControl"] != null && !string.IsNullOrEmpty(dictObj["TagControl"].ToString()))
                {
                    #region
                    string TagControl = Convert.ToString(dictObj["TagControl"]);
                    List<TagItem> deserializeObj = JsonHelper.DeserializeJson<List<TagItem>>(TagControl);
                    if(deserializeObj.Count>0)
                    {
                        // For example, [{TagItems:[]},{TagItems:[x]}] skips the first entry and
                        // returns success on the second; entries with null TagItems are skipped as
                        // well.
                        for (int i = 0; i < deserializeObj.Count; i++)
                        {
                            var TagItems = deserializeObj[i].TagItems;
                            if (TagItems != null)
                            {
                                if (TagItems.Count > 0)
                                {
                                    isTagItemsExists = true;
                                    FormActionResponse formAction_res1 = new FormActionResponse();
                                    formAction_res1.Obj = (ExpandoObject)dictObj;
                                    formAction_res1.PkValue = defaultPKValue;
                                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res1);
                                }
                            }
                        }
                    }
                    
                    #endregion
                }
                // Reached when the list is empty or no entry holds any item.
                if (!isTagItemsExists)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Atleast one tag is mandatory");
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = (ExpandoObject)dictObj;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        /// <summary>
        /// Restricts where this provider applies to the Actions.Branch key.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Branch };
        #endregion
    }
}
