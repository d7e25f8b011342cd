/*
 * Handles the payrunEmployeeStatus form action. ExecuteAsync reads the employee id, status id and
 * optional pay-run id from the submitted form object, then looks up the matching pay-run employee
 * through the resolved payroll manager. When a record is found, it writes the status, UTC update
 * time, current user and record id onto the same object. That object is changed in place and
 * returned in a success response with the caller's primary-key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Payroll.ActionProviders
{
    public class PayRunEmployeeStatusActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.payrunEmployeeStatus";

        public string FormActionName => "payrunEmployeeStatus";

        public string Description => "payrunEmployeeStatus";

        public UniqueKey UniqueId => Galmelio.Hrms.Actions.PayrunEmployeeStatus;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Galmelio.Hrms.Actions.PayrunEmployeeStatus };
            }
        }

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            ExpandoObject obj = providerObject.RequestObject;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Each value is turned into a string and then parsed. A missing key throws
            // KeyNotFoundException. A null value becomes an empty string, which throws
            // FormatException when parsed.
            long employeeid = Convert.ToInt64(Convert.ToString(Convert.ChangeType(dictObj["employeeid"], typeof(object))));
            int payrunstatusid = Convert.ToInt32(Convert.ToString(Convert.ChangeType(dictObj["payrunstatusid"], typeof(object))));
            // When the form omits payrunid, 0 is passed to the lookup.
            long payrunid = 0;
            if (dictObj.ContainsKey("payrunid"))
            {
                payrunid = Convert.ToInt64(Convert.ToString(Convert.ChangeType(dictObj["payrunid"], typeof(object))));
            }

            IPayRollManager payRollManager = Unibase.Dependency.DependencyConfig.Resolve<IPayRollManager>();

            // The caller's existing filter is kept and ANDed with the employee match, so the
            // lookup is narrowed by both.
            Exp exp = srequest.Filter();

            exp &= Exp.Eq(PayRunEmployee.Property.EmployeeId.ToString(), employeeid);
            srequest.Filter(exp);

            SelectResponse<PayRunEmployee> payrunemployee = await payRollManager.GetPayrunEmployeeByPayrunIdAsync(srequest, payrunid);
            // A null response or a missing record skips the update; the form data is returned and saved either
            // way, just without the status fields when no record was found.
            if (payrunemployee != null && payrunemployee.Result != null)
            {
                // Writes back the parsed int, so a string such as "3" is stored as 3.
                dictObj["payrunstatusid"] = payrunstatusid;
                dictObj["lastupdateddate"] = DateTime.UtcNow;
                dictObj["lastupdatedby"] = srequest.Identity.UserId;
                // Links the saved form data to the pay-run employee row that was found.
                dictObj["payrunemployeeid"] = payrunemployee.Result.PayRunEmployeeId;
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            // The primary key passes through unchanged from the provider object.
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}
