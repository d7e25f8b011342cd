/*
 * Clears the demand-forecast item table when its form action runs and reports the count the base
 * class returns. The fixed properties tie the provider to the Actions.ForeCast key, which serves
 * as both its UniqueId and its only applied app. ExecuteAsync turns the incoming request into a
 * SelectRequest and hands it to the inherited ExecuteAsync with a fixed delete statement.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    public class ForeCastPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Inventory.ForeCastPreActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "ForeCast";
            }
        }
        public string Description
        {
            get
            {
                return "ForeCast PreActionProvider";
            }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.ForeCast;
            }
        }
        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // The statement has no WHERE clause, so it targets the whole table whatever the
            // request holds.
            string sql = "delete from ft_demandforecastitems";
            int result = await base.ExecuteAsync(srequest,sql);
            FormActionResponse returnresponse = new FormActionResponse();
            // Obj is left as an empty ExpandoObject, so the caller receives only the message.
            returnresponse.Obj = new ExpandoObject();
            

            // The count is appended as-is; a result of 42 reads "Data deleted successfully. Record
            // count : 42".
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Data deleted successfully. Record count : "+ result.ToString(), returnresponse);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Each get builds a new list holding only Actions.ForeCast, the same key UniqueId
                // returns.
                return new List<UniqueKey>()
                {
                    Actions.ForeCast
                };
            }
        }
    }
}
