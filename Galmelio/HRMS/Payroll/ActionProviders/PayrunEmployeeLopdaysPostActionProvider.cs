/*
 * Handles loss-of-pay days entered for a pay-run employee. It reads the pay-run employee id and
 * the days from the nested RequestObj dictionary, writes the reduced payable days to that row, and
 * then asks the payroll manager to recalculate the employee's salary components. If the update
 * fails, the recalculation is not started. An error from either step ends the call with an error
 * response carrying that step's message. Otherwise the submitted object is returned with the
 * incoming default key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Hrms;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.HRMS.Payroll.ActionProviders
{
    /// <summary>
    /// Post-save action for loss-of-pay days: it sets the pay-run employee's payable days to the
    /// actual payable days less them and then recalculates that employee's salary components.
    /// </summary>
    public class PayrunEmployeeLopdaysPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Hrms.ActionProviders.EmployeeLopDays"; }
        }

        public string FormActionName
        {
            get { return "EmployeeLopPostAction"; }
        }

        public string Description
        {
            get { return "EmployeeLopPostAction"; }
        }

        public UniqueKey UniqueId
        {
            get { return Hrms.Actions.EmployeeLopPostAction; }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Hrms.Actions.EmployeeLopPostAction };
            }
        }

        /// <summary>
        /// Returns null; only ExecuteAsync carries out the update and recalculation.
        /// </summary>
        public ActionResponse<System.Dynamic.ExpandoObject> Execute(ActionRequest request, object IdValue, System.Dynamic.ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;

        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            IDictionary<string, object> dictObj = obj;
            // The values come from the nested RequestObj entry, not the top level of the submitted
            // object. If RequestObj is missing, the indexer throws; if it is not a dictionary,
            // requestObj is null and the next line throws.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // Both values are parsed from their string form, so a missing or non-numeric entry
            // throws here before anything is written.
            long payRunEmployeeId = Convert.ToInt64(requestObj["payrunemployeeid"].ToString());
            decimal lopDays = Convert.ToDecimal(requestObj["lop_days"].ToString());
            var parunemployee = await payrollManager.GetPayrunEmployeeAsync(sRequest, payRunEmployeeId);
            // If no pay-run employee row is found, payable days stay as they are, but the salary
            // components below are still recalculated.
            if (parunemployee.Result != null)
            {
                decimal paiddays = parunemployee.Result.ActualPayabledays;
                Dictionary<string, object> empdict = new Dictionary<string, object>();
                // Payable days are the actual payable days less the entered loss-of-pay days, with
                // no lower bound, so entering 3 against 30 actual payable days stores 27, and
                // entering the same value again stores 27 again.
                empdict.Add("payable_days", paiddays - lopDays);
                var updatesql = new Unibase.Data.Sql.Update("public.galmeliopayroll_payrunemployees").Values(empdict).Where(Unibase.Data.Expressions.Exp.Eq("payrunemployeeid", payRunEmployeeId));
                ActionResponse res = await BaseManager._repository.ExecuteAsync(request, updatesql);
                // A failed update returns at once with the repository's message, so the
                // recalculation is skipped.
                if (res.Status == ResponseStatus.Error) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", res.Message); }
            }
            // The recalculation is keyed only by the pay-run employee id, and its error message is
            // passed back unchanged as the error response.
            ActionResponse result = await payrollManager.UpdatePayrunEmployeeSalaryComponentsAsync(request, payRunEmployeeId);
            if (result.Status == ResponseStatus.Error) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", result.Message); }
            var formAction_res = new FormActionResponse();
            // The object is returned as received, because the new payable days are written to the
            // table and not to the object.
            formAction_res.Obj = dictObj as System.Dynamic.ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}
