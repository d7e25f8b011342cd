/*
 * Prepares a one-time earning or deduction form submission. It reads the employee, salary
 * component, amount and optional pay run from the request object, then looks up that employee's
 * pay run record. It then queries whether the component is already attached to that record. If a
 * matching row exists, that row's id and the parsed amount are written into the object; otherwise
 * the pay run employee id is added. The same object is returned as a success response with the
 * incoming default key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Data;
using Unibase.Data.Sql;
using System.Data;
using Unibase.Data.Expressions;
using Galmelio.Hrms.Payroll.Infos;


namespace Payroll.ActionProviders
{
    public class OneTimeEarningsAndDeductionsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Hrms.ActionProviders.OneTimeEarningsAndDeductions"; }
        }

        public string FormActionName
        {
            get { return "OneTimeEarningsAndDeductions"; }
        }

        public string Description
        {
            get { return "OneTimeEarningsAndDeductions"; }
        }


        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get { return Galmelio.Hrms.Actions.OneTimeEarningsAndDeductions; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Galmelio.Hrms.Actions.OneTimeEarningsAndDeductions };
            }
        }


        /// <summary>
        /// The synchronous entry point does no work and returns null; all processing happens in
        /// ExecuteAsync.
        /// </summary>
        public Unibase.Platform.Data.ActionResponse<ExpandoObject> Execute(Unibase.Platform.Data.ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var obj = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;
            var dictObj = (System.Collections.Generic.IDictionary<string, Object>)obj;
            var srequest = SelectRequest.FromRequest(request);
            // Stays 0 when the request object has no "payrunid" key, and that 0 is still passed to
            // the pay run lookup.
            long payrunid = 0;

            var payRollManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Hrms.Payroll.Managers.Interfaces.IPayRollManager>();

            // These keys are read directly, so a missing key throws KeyNotFoundException, a null
            // value throws NullReferenceException, and non-numeric text throws FormatException.
            long employeeid = Convert.ToInt64(dictObj["employeeid"].ToString());
            long salarycomponentid = Convert.ToInt64(dictObj["salarycomponentid"].ToString());
            decimal amount = Convert.ToDecimal(dictObj["earningamount"].ToString());
            if (dictObj.ContainsKey("payrunid"))
            {
                payrunid = Convert.ToInt64(dictObj["payrunid"].ToString());
            }

            // ANDs the employee condition onto whatever filter the caller already set rather than
            // replacing it; the same request is reused for the component query below.
            var exp = srequest.Filter();
            exp &= Exp.Eq(PayRunEmployee.Property.EmployeeId.ToString(), employeeid);
            srequest.Filter(exp);

            var payrunemployee = await payRollManager.GetPayrunEmployeeByPayrunIdAsync(srequest, payrunid);
            if (payrunemployee.Result != null)
            {
                var payrunemployeeid = payrunemployee.Result.PayRunEmployeeId;
                var sql = new Select("galmeliopayroll_payrunemployeesalarycomponents").AllColumns()
                .Where(Exp.Eq("payrunemployeeid", payrunemployeeid))
                .Where(Exp.Eq("salarycomponentid", salarycomponentid));
                List<Parameter> param = sql.GetParameters(SqlDialect.Default());
                var dt = await GetDataTableAsync(srequest, sql, param);
                long payrunempsalarycomponentid = 0;
                // Only the first row is used if several rows share this pay run employee and
                // component.
                if (dt.Rows != null && dt.Rows.Count > 0)
                {
                    payrunempsalarycomponentid = Convert.ToInt64(dt.Rows[0]["payrunempsalarycomponentid"]);
                    dictObj["payrunempsalarycomponentid"] = payrunempsalarycomponentid;
                    // Replaces the submitted value with its parsed decimal form.
                    dictObj["earningamount"] = amount;
                }
                else
                {
                    // Without an existing component row, only the parent id is added and
                    // "payrunempsalarycomponentid" is left unset.
                    dictObj["payrunemployeeid"] = payrunemployeeid;
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj =  dictObj as ExpandoObject; ;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }

       

    }
}
