/*
 * Prepares a user story form object for duplication. It copies the incoming userstoryid into
 * parentuserstoryid, and when isduplicateuserstoryid is true it zeroes userstoryid and stageid and
 * blanks code. The modified object goes back in a success response, with the provider's default
 * primary key. Nothing is awaited, so the task completes synchronously.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

using Unibase.Platform.Forms.Providers;

using Unibase.Platform;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.PM.Providers.ActionProviders
{
    class DuplicateUserStoryActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass
        {
            get
            {
                // Uses the runtime type, so a subclass reports its own name.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "duplicateuserstory";
            }
        }



        public string Description
        {
            get
            {
                return "userstory ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get { return Resources.Actions.userstory; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var srequest = SelectRequest.FromRequest(request);
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // RequestObject must be an ExpandoObject; otherwise dictObj is null and the indexing
            // below fails.
            IDictionary<string, dynamic> dictObj = obj as ExpandoObject;

            // The value must exist and its text must parse as Int64, e.g. "42" becomes long 42;
            // non-numeric text throws FormatException.
            var userstoryid = Convert.ChangeType(dictObj["userstoryid"].ToString(), Type.GetType("System.Int64"));

            // Set before the reset below, so the parent keeps the original id.
            dictObj["parentuserstoryid"] = userstoryid;

            var isduplicateuserstoryid = false;
            if (dictObj.ContainsKey("isduplicateuserstoryid"))
            {
                // Parsed through its string form, so "True" or "false" work but "1" throws.
                isduplicateuserstoryid = Convert.ToBoolean(Convert.ToString(dictObj["isduplicateuserstoryid"]));

                if (isduplicateuserstoryid)
                {
                    dictObj["userstoryid"] = 0;
                    dictObj["stageid"] = 0;
                    dictObj["code"] = "";
                }
            }
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }


        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list on every access.
                return new List<UniqueKey>();
            }
        }
    }
}
