/*
 * Takes the employee, salary component, pay run and amount from the submitted object and looks up
 * that employee's row in the pay run. If the row exists, it marks the object as added, stores the
 * pay-run employee id and any existing component row id on it, and rewrites the employee's net pay
 * so the new amount replaces the old one. The payroll manager, resolved from the dependency
 * container, does both lookups. The net-pay update goes straight to the repository as SQL. The
 * response wraps the same object, now changed, with the incoming default key.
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
    public class PayRunComponentPortabilityActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Hrms.ActionProviders.PayrunComponents"; }
        }

        public string FormActionName
        {
            get { return "PayrunComponents"; }
        }

        public string Description
        {
            get { return "Payrun Components Pre Action"; }
        }

        public UniqueKey UniqueId
        {
            get { return Hrms.Actions.PayrunComponents; }
        }
        public int ActionType
        {
            get
            {
                return 1;
            }
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Hrms.Actions.PayrunComponents };
            }
        }

        /// <summary>
        /// The synchronous entry point returns null; only ExecuteAsync reads or changes anything.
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
            IDictionary<string, object> dictObj = obj;

            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Each of these four keys must be present and non-null in the submitted object and
            // must parse as a number; otherwise the indexer, ToString or ChangeType throws before
            // any lookup.
            long employeeId = (long)Convert.ChangeType(dictObj["employeeid"].ToString(), typeof(long));
            long salaryComponentId = (long)Convert.ChangeType(dictObj["salarycomponentid"].ToString(), typeof(long));
            long payrunId = (long)Convert.ChangeType(dictObj["payrunid"].ToString(), typeof(long));
            decimal amount = (decimal)Convert.ChangeType(dictObj["amount"].ToString(), typeof(decimal));
            long payrunemployeeid = 0;
            // Adds an employee-id equality to whatever filter the incoming request already
            // carries, so the lookup is narrowed to this employee within the given pay run.
            var exp = srequest.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq(Galmelio.Hrms.Payroll.Infos.PayRunEmployee.Property.EmployeeId.ToString(), employeeId);
            srequest.Filter(exp);
            var payrunemployeedata = await payrollManager.GetPayrunEmployeeByPayrunIdAsync(srequest, payrunId);
            // With no pay-run employee row nothing is changed: the object goes back as submitted
            // and net pay is left alone.
            if (payrunemployeedata.Result != null)
            {
                decimal amt = 0;
                payrunemployeeid = payrunemployeedata.Result.PayRunEmployeeId;
                // This filter builds on srequest's current filter, which at this point already
                // holds the employee condition, and adds the salary-component id.
                var exp1 = srequest.Filter();
                exp1 &= Unibase.Data.Expressions.Exp.Eq(Galmelio.Hrms.Payroll.Infos.PayRunEmployeeSalaryComponents.Property.SalaryComponentId.ToString(), salaryComponentId);
                srequest.Filter(exp1);
                var payrunsalarycomp = await payrollManager.GetPayRunEmployeeSalaryComponentsAsync(srequest, payrunemployeeid);
                // Only the first matching component row is used, and its stored amount becomes
                // amt, the value being replaced.
                if (payrunsalarycomp.Result.Count > 0)
                {
                    amt = payrunsalarycomp.Result[0].Amount;
                    dictObj["isadded"] = true;
                    dictObj["payrunempsalarycomponentid"] = payrunsalarycomp.Result[0].PayRunEmpSalaryComponentId;
                    dictObj["salarycomponenttypeid"] = 3;
                    dictObj["payrunemployeeid"] = payrunemployeeid;
                    dictObj["amount"] = amount;
                }
                else
                {
                    dictObj["isadded"] = true;
                    // With no existing row the component id is 0 and amt stays 0, so the full
                    // amount is taken off net pay.
                    dictObj["payrunempsalarycomponentid"] = 0;
                    dictObj["salarycomponenttypeid"] = 3;
                    dictObj["payrunemployeeid"] = payrunemployeeid;
                }
                decimal netpay = payrunemployeedata.Result.NetPay;
                // The old amount is added back and the new one subtracted. Net pay 50000 with a
                // stored 2000 and a new amount of 3000 gives 50000 + 2000 - 3000 = 49000. With no
                // stored row it gives 47000.
                decimal updatenetpay = (netpay + amt) - amount;
                Dictionary<string, object> empdict = new Dictionary<string, object>();
                empdict.Add("netpay", updatenetpay);
                // Only the netpay column of this one pay-run employee row is written.
                var updatesql = new Unibase.Data.Sql.Update("public.galmeliopayroll_payrunemployees").Values(empdict).Where(Unibase.Data.Expressions.Exp.Eq("payrunemployeeid", payrunemployeeid));
                ActionResponse res = await BaseManager._repository.ExecuteAsync(request, updatesql);
            }
            var formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as System.Dynamic.ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}
