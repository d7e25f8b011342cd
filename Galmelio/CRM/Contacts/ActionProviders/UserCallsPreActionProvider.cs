/*
 * Fills in a missing user id on an incoming form record by looking up a user with the same phone
 * number. The public ExecuteAsync unpacks the provider object and passes its parts to the private
 * overload. A lookup happens only when the record's userid reads "0", and the first matching
 * user's id overwrites it. The record, possibly changed, returns with the default primary key in a
 * success response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using Unibase.Platform.Forms.Requests;
using Newtonsoft.Json;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Data;
using Newtonsoft.Json.Linq;
using Unibase.Platform;
using Unibase.Data.Sql;
using System.Data;
using Unibase.Platform.Keys;
using Object = System.Object;
using Unibase.Data.Sql;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class UserCallsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "UserCall";

        public string Description => "UserCall FormAction";

        public UniqueKey UniqueId => Actions.UserCallAction;

        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, Object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var selectRequest = SelectRequest.FromRequest(request);

            var recordObejct = obj as IDictionary<string, dynamic>;
            // Both "userid" and "phonenumber" must be present in the record, since the dictionary
            // indexer throws on a missing key.
            var user_id = recordObejct["userid"].ToString();
            var mobileNumber = recordObejct["phonenumber"].ToString();
            // Only the string "0" triggers the lookup: a userid of 0 becomes "0" and is looked up,
            // while 57 is kept as is.
            if (user_id == "0")
            {

                var selectStr = new Unibase.Data.Sql.Select().AllColumns().From(new[] { "unibasecmn_users" }).Where("phonenumber", mobileNumber);

                List<Unibase.Data.Parameter> parameterList = new List<Unibase.Data.Parameter>();
                // The parameter carries the phone number under the same name that the Where clause
                // filters on.
                parameterList.Add(new Unibase.Data.Parameter("phonenumber", mobileNumber));


                var result = await this.GetDataTableAsync(selectRequest, selectStr, parameterList);
                // With several matching users the first row wins, and with none the userid stays
                // "0".
                if (result.Rows.Count >= 1)
                {
                    recordObejct["userid"] = result.Rows[0]["userid"];
                }


            }
            FormActionResponse formActionResponse = new FormActionResponse();
            // recordObejct refers to the same object as obj, so this cast returns the caller's
            // expando with any new userid.
            formActionResponse.Obj = recordObejct as ExpandoObject;
            formActionResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)

        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
