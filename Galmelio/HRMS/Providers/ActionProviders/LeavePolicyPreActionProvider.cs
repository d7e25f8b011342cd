/*
 * Validates a leave policy form's date range and passes the possibly adjusted record on. The
 * overload taking a FormActionProviderObject unpacks it and delegates to the main ExecuteAsync,
 * which reads the from date, to date and effectiveness flag from the submitted ExpandoObject. When
 * the flag is true the to date becomes DateTime.MinValue; otherwise an inverted range yields an
 * error response. On success the same object is returned with the default primary key value.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Keys;

using System.Threading.Tasks;

using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using System.Dynamic;
using static Galmelio.HRMS.Resources;






namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// This class provides action that validates the Leave Policy dates
    /// </summary>
    class LeavePolicyPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass
        {
            get
            {
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "LeavePolicy Pre Action";
            }
        }

        public string Description
        {
            get
            {
                return "Leave Policy Pre  ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.LeavePolicyPre;
            }
        }


        /// <summary>
        /// Default 0=Form action
        /// 1=Button action
        /// </summary>
        public int ActionType
        {
            get
            {
                // Per the summary above, 1 marks this as a button action rather than a form
                // action.
                return 1;
            }
        }


        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, System.Dynamic.ExpandoObject obj, List<DocParameter> docParametersList, Int64 defaultPKValue)
        {
            var srequest = SelectRequest.FromRequest(request);

            // The dictionary view of the ExpandoObject allows reading and writing members by
            // string key; a missing key throws KeyNotFoundException.
            IDictionary<string, dynamic> dictObj = obj;
            var fromdate = dictObj["fromdate"].ToString();
            var todate = dictObj["todate"].ToString();
            // The flag arrives as text, so Convert.ToBoolean accepts only "True" or "False"
            // ignoring case and throws FormatException on other text.
            var istodateeffective = dictObj["istodateeffective"].ToString();


            if (Convert.ToBoolean(istodateeffective) == true)
            {
                // This writes into the caller's object, so the returned Obj carries
                // DateTime.MinValue as the to date.
                dictObj["todate"] = DateTime.MinValue;
            }
            if (Convert.ToBoolean(istodateeffective) == false)
            {
                // Equal dates pass; only a from date strictly later than the to date is rejected.
                if (Convert.ToDateTime(fromdate) > Convert.ToDateTime(todate))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "To Date cannot be lesser than From Date");
                }
            }

            await Task.Delay(0);

           
            var Returnresponse = new FormActionResponse();           

            // The success payload reuses the same, possibly modified, object.
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        /// <summary>
        /// This method executes the action provider service
        /// </summary>
        /// <param name="request"></param>
        /// <param name="providerObject"></param>
        /// <returns></returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Passes the provider object's fields positionally to the five-parameter overload.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new list holding the same key as UniqueId is built on every read.
                return new List<UniqueKey>() { Actions.LeavePolicyPre };
            }
        }
    }
}
