/*
 * Resets a pay run after the post action. It calls the payroll manager's ResetPayRunAsync with the
 * form's DefaultPKValue and returns a 404 error carrying the manager's message unless the status
 * is Success. Otherwise it echoes the request object.
 */
using Galmelio.Hrms;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Requests;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.HRMS.Payroll.ActionProviders
{
    public class PayrunPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.PayrunPostAction";
        public string FormActionName => "PayrunPostAction";

        public string Description => "PayrunPostAction";

        public UniqueKey UniqueId => Actions.PayrunPostAction;

        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
         {
             Actions.PayrunPostAction
         };
        /// <summary>
        /// The synchronous entry point returns null; the work is done in ExecuteAsync.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();

            IDictionary<string, object> dictObj = obj;
            // RequestObj must be present in the request object, or this lookup throws
            // KeyNotFoundException.
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;


            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // payrunid must be present and numeric inside RequestObj, or this line throws before
            // the reset runs.
            long payrunId = Convert.ToInt64(requestObj["payrunid"].ToString());

            // The reset is keyed by the form's primary-key value taken from providerObject.
            var resetBtn = await payrollManager.ResetPayRunAsync(request, defaultPKValue);


            // Any status other than Success counts as failure here, which is stricter than the
            // ledger-setting provider's check for Fail only.
            if (resetBtn.Status != ResponseStatus.Success)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", resetBtn.Message);
            }

            // On success the original request object and incoming primary-key value are returned
            // unchanged.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }

    }
}
