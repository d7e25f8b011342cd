/*
 * Adjusts a pay-run employee's stored net pay when an income tax amount is posted through a form
 * action. ExecuteAsync reads the employee, salary component, pay run and amount from the request
 * object. It finds the employee's pay-run record, then looks for that employee's existing row for
 * the salary component. It writes the lookup results back into the same object and updates net pay
 * directly with SQL. It returns the modified object with the default key it was given.
 */
using Galmelio.Hrms;
using Galmelio.Hrms.Payroll.Infos;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.HRMS.Payroll.ActionProviders
{
    public class InComeTaxPortabilityActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.InComeTaxPortability";

        public string FormActionName => "InComeTaxPortability";

        public string Description => "InComeTaxPortability Pre Action";

        public UniqueKey UniqueId => Actions.InComeTaxPortability;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.InComeTaxPortability };

        /// <summary>
        /// Returns null without using its arguments; the work happens in ExecuteAsync.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, dynamic IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            // Casting the ExpandoObject to a dictionary lets fields be read and written by key,
            // and every write changes the object returned at the end.
            IDictionary<string, dynamic> dictObj = (dynamic)obj;
            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();

            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Each value is turned into a string before conversion, so it converts whether it
            // arrives as text or as a number. A missing key or non-numeric text throws.
            var employeeId = (long)Convert.ChangeType(Convert.ToString(dictObj["employeeid"]), typeof(long));
            var salaryComponentId = (long)Convert.ChangeType(Convert.ToString(dictObj["salarycomponentid"]), typeof(long));
            var payrunId = (long)Convert.ChangeType(Convert.ToString(dictObj["payrunid"]), typeof(long));
            var amount = (decimal)Convert.ChangeType(Convert.ToString(dictObj["amount"]), typeof(decimal));
            long payrunemployeeid = 0;
            // The employee condition is ANDed onto whatever filter the incoming request already
            // carries.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(PayRunEmployee.Property.EmployeeId.ToString(), employeeId);
            srequest.Filter(exp);
            var payrunemployeedata = await payrollManager.GetPayrunEmployeeByPayrunIdAsync(srequest, payrunId);
            // If no pay-run employee row is found, no component lookup or net pay update happens,
            // and the object comes back with its original fields.
            if (payrunemployeedata.Result != null)
            {
                decimal amt = default;
                payrunemployeeid = payrunemployeedata.Result.PayRunEmployeeId;
                // exp1 starts from the filter that already holds the employee condition, so the
                // component query carries both conditions.
                Exp exp1 = srequest.Filter();
                exp1 &= Exp.Eq(PayRunEmployeeSalaryComponents.Property.SalaryComponentId.ToString(), salaryComponentId);
                srequest.Filter(exp1);
                var payrunsalarycomp = await payrollManager.GetPayRunEmployeeSalaryComponentsAsync(srequest, payrunemployeeid);
                if(payrunsalarycomp.Result.Count > 0)
                { 
                    // amt keeps the component's previously stored amount so it can be added back
                    // before the new amount is subtracted.
                    amt = payrunsalarycomp.Result[0].Amount;
                    dictObj["isadded"] = false;
                    dictObj["payrunempsalarycomponentid"] = payrunsalarycomp.Result[0].PayRunEmpSalaryComponentId;
                    dictObj["salarycomponenttypeid"] = 7;
                    dictObj["payrunemployeeid"] = payrunemployeeid;
                    dictObj["amount"] = amount;
                }
                else
                {
                    // With no existing component, the id is 0 and amt stays zero, so the new
                    // amount is simply subtracted from net pay.
                    dictObj["isadded"] = false;
                    dictObj["payrunempsalarycomponentid"] = 0;
                    dictObj["salarycomponenttypeid"] = 7;
                    dictObj["payrunemployeeid"] = payrunemployeeid;
                }
                var netpay = payrunemployeedata.Result.NetPay;
                // Example: net pay 50000, stored component 2000 and new amount 3000 give (50000 +
                // 2000) - 3000 = 49000.
                var finalnetpay = (netpay + amt) - amount;
                var empdict = new Dictionary<string, object>();
                empdict.Add("netpay", finalnetpay);
                // Only the netpay column is set, on rows matching this payrunemployeeid.
                var updatesql = new Update("public.galmeliopayroll_payrunemployees").Values(empdict).Where(Exp.Eq("payrunemployeeid", payrunemployeeid));
                var res1 = await BaseManager._repository.ExecuteAsync(request, updatesql);

            }
            var formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            // The incoming default key is passed back unchanged.
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}
