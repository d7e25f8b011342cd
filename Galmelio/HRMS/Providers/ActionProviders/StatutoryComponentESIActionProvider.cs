/*
 * Checks an ESI form submission before it is saved: when the posted "esienabled" value is true,
 * the "esinumber" value must be exactly 21 characters long. A wrong length returns error code 101;
 * otherwise the request object and default primary key go back unchanged in a success response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Galmelio.HRMS.Providers.ActionProviders;
using System.Data.Common;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal class StatutoryComponentESIActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return this.GetType().AssemblyQualifiedName; }
        }

        public string FormActionName
        {
            get { return "statutorycomponentESI ActionProvider"; }
        }

        public string Description
        {
            get { return "statutorycomponentESIActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.StatutoryComponentESI;
            }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            await Task.Delay(0);
            dynamic orgIdValue = providerObject.IdValue;
            dynamic requestObj = providerObject.RequestObject;
            List<DocParameter> requestParms = providerObject.DocParametersList;
            long pkValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);

            // Fields are read by key through the dictionary view; a missing key or a null value
            // throws instead of returning an error response.
            IDictionary<string, object> reqObj = (IDictionary<string, object>)requestObj;

            dynamic ESIAccountNumber = reqObj["esinumber"].ToString();
            dynamic ESIEnabled = reqObj["esienabled"].ToString();
            int ESIAccountNoLength = ESIAccountNumber.Length;
            // Only "true" or "false", in any letter case, convert here; any other text throws a
            // FormatException.
            if (Convert.ToBoolean(ESIEnabled) == true)
            {
                // Length counts every character, spaces included, so a 20-character number fails
                // and a 21-character one passes.
                if (ESIAccountNoLength != 21)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "Please Enter Valid ESI Number");
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            // Obj becomes null if the request object is not an ExpandoObject.
            formAction_res.Obj = reqObj as ExpandoObject;
            formAction_res.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        /// <summary>
        /// Returns a new empty list on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>(); }
        }
    }
}
