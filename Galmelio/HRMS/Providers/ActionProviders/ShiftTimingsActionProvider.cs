/*
 * Converts the "fromtime" and "totime" values of a submitted form to UTC and returns the form data
 * as a successful action result. The request object is edited in place through its dictionary
 * view, so the response carries the same object with both times replaced. The provider's default
 * primary key value is passed through unchanged.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Doc = Unibase.Platform.Forms.Requests.DocParameter;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class ShiftTimingsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "ShiftTimings";

        public string Description => "ShiftTimings ActionProvider";

        public UniqueKey UniqueId => Resources.Actions.ShiftTimings;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync
            (ActionRequest request, FormActionProviderObject providerObject)
        {
            await Task.Delay(0);
            dynamic IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<Doc> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
           
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // An ExpandoObject is its own string-keyed dictionary, so writes through dictObj
            // change obj directly.
            IDictionary<string, dynamic> dictObj = obj;

            // A missing key throws, and the text is parsed with the current culture.
            DateTime FromTime = Convert.ToDateTime(dictObj["fromtime"].ToString());
            DateTime ToTime = Convert.ToDateTime(dictObj["totime"].ToString());

            // ToUniversalTime reads an unspecified kind as local time, so 09:00 in a UTC+5:30 zone
            // becomes 03:30 UTC.
            DateTime sqlFormattedFromTime = FromTime.ToUniversalTime();
            dictObj["fromtime"] = sqlFormattedFromTime;
            DateTime sqltoFormattedDate = ToTime.ToUniversalTime();
            dictObj["totime"] = sqltoFormattedDate;

            Unibase.Platform.Forms.Providers.FormActionResponse formAction_res = new Unibase.Platform.Forms.Providers.FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);

        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { };
    }
}
