/*
 * Prepares a price-code form record before it is saved. Blank percentage and fixed value become
 * 0.0. A blank excise setting is rejected. A taxinclusive flag is set to the opposite of the
 * excise flag. Execute and ExecuteAsync apply the same steps to a dictionary view of the incoming
 * ExpandoObject, changing it in place. The synchronous method returns the record itself, while the
 * asynchronous one wraps it, with the default primary key, in a success response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.PriceLists.ActionProviders
{
    public class PriceCodesActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass { get { return "Unibase.Platform.Providers.ActionProviders.PriceCodesActionProvider"; } }
        public string FormActionName { get { return "pricecodes"; } }
        public string Description { get { return "pricecodes ActionProvider"; } }
        /// <summary>
        /// UniqueId and AppliedApps both use Actions.PriceCodes, so the provider identifies itself
        /// and is applied under that one action key.
        /// </summary>
        public UniqueKey UniqueId { get { return Actions.PriceCodes; } }
        public int ActionType { get { return 1; } }
        public ActionResponse<System.Dynamic.ExpandoObject> Execute(ActionRequest request, object IdValue, System.Dynamic.ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // The cast exposes the ExpandoObject's members as dictionary keys, so writes through
            // dictObj change obj itself, which is the object later returned as the result.
            var dictObj = (IDictionary<string, object>)obj;

            var percentage = dictObj["percentage"].ToString();

            var inclusivetax = dictObj["includeexcise"].ToString();

            var fixedvalue = dictObj["fixedvalue"].ToString();

            // Values are compared as text, so an empty string is replaced by the number 0.0 and
            // the field leaves this method numeric.
            if(string.IsNullOrEmpty(percentage)){
                dictObj["percentage"] = 0.0;
            }

            if(string.IsNullOrEmpty(fixedvalue)){
                dictObj["fixedvalue"] = 0.0;
            }

            if (dictObj.ContainsKey("includeexcise"))
            { 
                // An empty excise setting ends the action with error code 1 before any tax flag is
                // written.
                if (string.IsNullOrEmpty(dictObj["includeexcise"].ToString()))
                {
                    ActionResponse<System.Dynamic.ExpandoObject> errorResponse = ActionResponse<System.Dynamic.ExpandoObject>.CreateErrorResponse("1", "Tax Setting Required");
                    return errorResponse;
                }
            }

            // Convert.ToBoolean parses the text case-insensitively, and exactly one of these two
            // checks passes: includeexcise "True" gives taxinclusive false, and "False" gives
            // true.
            if (Convert.ToBoolean(inclusivetax) == true)
            {
                dictObj["taxinclusive"] = false;
            }

            if (Convert.ToBoolean(inclusivetax) == false)
            {
                dictObj["taxinclusive"] = true;
            }

            ActionResponse<System.Dynamic.ExpandoObject> response = new ActionResponse<System.Dynamic.ExpandoObject>();
            response.Result = dictObj as System.Dynamic.ExpandoObject;
            return response;
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            System.Dynamic.ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);

            var dictObj = (IDictionary<string, object>)obj;

            var percentage = dictObj["percentage"].ToString();

            var inclusivetax = dictObj["includeexcise"].ToString();

            var fixedvalue = dictObj["fixedvalue"].ToString();

            // These steps repeat Execute's normalization and validation, so a change to one
            // method's rules has to be made in the other as well.
            if (string.IsNullOrEmpty(percentage))
            {
                dictObj["percentage"] = 0.0;
            }

            if (string.IsNullOrEmpty(fixedvalue))
            {
                dictObj["fixedvalue"] = 0.0;
            }

            if (dictObj.ContainsKey("includeexcise"))
            {
                if (string.IsNullOrEmpty(dictObj["includeexcise"].ToString()))
                {
                    ActionResponse<FormActionResponse> errorResponse = ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Tax Setting Required");
                    return errorResponse;
                }
            }

            if (Convert.ToBoolean(inclusivetax) == true)
            {
                dictObj["taxinclusive"] = false;
            }

            if (Convert.ToBoolean(inclusivetax) == false)
            {
                dictObj["taxinclusive"] = true;
            }

            await this.DoNothingAsync();

            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as System.Dynamic.ExpandoObject;
            // The incoming DefaultPKValue is passed back unchanged as PkValue, since nothing in
            // this method assigns a new key.
            returnresponse.PkValue = defaultPKValue;
            return(ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse));
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.PriceCodes };
    }
}
