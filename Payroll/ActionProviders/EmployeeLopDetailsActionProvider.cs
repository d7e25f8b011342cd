/*
 * Handles the LopDetails form action by looking up an employee's pay-run record and stamping the
 * submitted form object with that record's id and audit fields. The async entry point reads
 * employeeid, lop_days and an optional payrunid from the request object. It then narrows the
 * incoming select request's filter to that employee and asks the payroll manager for the pay-run
 * employee. When a record comes back, it writes the lop days, a UTC timestamp, the caller's user
 * id and payrunemployeeid into the same dictionary. The object is returned in a success response
 * either way.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Hrms;
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Payroll.ActionProviders
{
    public class EmployeeLopDetailsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.LopDetails";

        public string FormActionName => "LopDetails";

        public string Description => "LopDetails";

        public UniqueKey UniqueId => Actions.LopDetails;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.LopDetails };

        /// <summary>
        /// The synchronous entry point does no work and returns null; only ExecuteAsync carries the
        /// action's logic.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue,
            ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            ExpandoObject obj = providerObject.RequestObject;
            long defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // Both keys must be present, or the indexer throws; a value that does not parse as a
            // number throws, e.g. "2.5" for lop_days becomes 2.5m.
            long employeeid = Convert.ToInt64(Convert.ChangeType(Convert.ToString(dictObj["employeeid"]), typeof(long)));
            decimal lopdays = Convert.ToDecimal(Convert.ChangeType(Convert.ToString(dictObj["lop_days"]), typeof(decimal)));

            // Stays 0 when the request carries no payrunid, and 0 is then passed to the lookup as
            // is.
            long payrunid = 0;
            var payRollManager = DependencyConfig.Resolve<IPayRollManager>();
            if (dictObj.ContainsKey("payrunid"))
            {
                payrunid = Convert.ToInt64(Convert.ChangeType(Convert.ToString(dictObj["payrunid"]), typeof(long)));
            }
            // Adds an EmployeeId equality condition to whatever filter the request already
            // carries, so the pay-run lookup is limited to this employee.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(PayRunEmployee.Property.EmployeeId.ToString(), employeeid);
            srequest.Filter(exp);

            var payrunemployee =
                await payRollManager.GetPayrunEmployeeByPayrunIdAsync(srequest, payrunid);

            // With no matching record the object goes back unchanged, still inside a success
            // response.
            if (payrunemployee != null && payrunemployee.Result != null)
            {
                // Writes back the parsed decimal in place of the raw submitted value.
                dictObj["lop_days"] = lopdays;

                dictObj["lastupdateddate"] = DateTime.UtcNow;
                dictObj["lastupdatedby"] = srequest.Identity.UserId;
                dictObj["payrunemployeeid"] = payrunemployee.Result.PayRunEmployeeId;
            }
            var formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as System.Dynamic.ExpandoObject;
            // The primary key is passed through from the provider object unchanged.
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);

        }
    }
}
