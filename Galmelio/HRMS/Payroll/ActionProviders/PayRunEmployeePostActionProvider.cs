/*
 * Recalculates one pay-run employee's salary components and stores the rounded results. It reads
 * the pay-run employee id and day counts from the submitted form, has the payroll manager compute
 * the component list, and loads the pay-run employee record; an error from either call ends the
 * action. When components exist, each component's amount is rounded and saved back to its own row.
 * Then the rounded category totals, gross pay, taxes, net pay and the submitted payable and LOP
 * days are written to the pay-run employee row. With an empty component list nothing is saved and
 * success is returned.
 */
#nullable disable
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    public class PayRunEmployeePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.PayrunSalary";
        public string FormActionName => "Payrun Employee Post Action";
        public string Description => "Payrun Employee Post Action";
        public UniqueKey UniqueId => Actions.PayrunEmployeePostAction;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.PayrunSalary };

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue) { return null; }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            #region Input Initialization
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();

            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            #endregion

            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // All four fields must be present in RequestObj; each is converted through ToString,
            // so a lop_days of "2.5" becomes 2.5m.
            long payRunEmployeeId = Convert.ToInt64(requestObj["payrunemployeeid"].ToString());
            decimal lopDays = Convert.ToDecimal(requestObj["lop_days"].ToString());
            decimal actualPayableDays = Convert.ToDecimal(requestObj["actualpayable_days"].ToString());
            decimal payableDays = Convert.ToDecimal(requestObj["payable_days"].ToString());

            // Components are computed first from the action request, and the pay-run employee is
            // read only after that succeeds.
            ActionResponse<List<PayRunEmployeeSalaryComponents>> result = await payrollManager.CaluclateEmpSalaryComponentsAsync(request, payRunEmployeeId);
            if (result.Status == Unibase.Platform.Data.ResponseStatus.Error) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", result.Message); }

            SelectResponse<PayRunEmployee> prEmpInfo = await payrollManager.GetPayrunEmployeeAsync(sRequest, payRunEmployeeId);
            if (prEmpInfo.Status == Unibase.Platform.Data.ResponseStatus.Error) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", prEmpInfo.Message); }

            // An empty component list skips every write below; inside, prEmpInfo.Result is
            // dereferenced, so a successful lookup is expected to carry a record.
            if (result.Result.Count > 0)
            {
                List<PayRunEmployeeSalaryComponents> latestCmpList = result.Result;
                List<PayRunEmployeeSalaryComponents> earnings = latestCmpList.Where(x => x.ComponentTypeId == 1).ToList();
                List<PayRunEmployeeSalaryComponents> deductableEarnings = latestCmpList.Where(x => x.ComponentTypeId == 1 && x.IsAdded == false).ToList();
                List<PayRunEmployeeSalaryComponents> nonDeductableEarnings = latestCmpList.Where(x => x.ComponentTypeId == 1 && x.IsAdded == true).ToList();
                decimal annualCTC = prEmpInfo.Result.AnnualCTC;
                // Each total sums the component amounts as rounded for storage, using Math.Round's
                // default banker's rounding: 10.5 becomes 10 and 11.5 becomes 12.
                decimal earningsTotal = Math.Round(latestCmpList.Where(x => x.ComponentTypeId == 1).Sum(x => Math.Round(Convert.ToDecimal(x.Amount))));
                // Components are bucketed by ComponentTypeId, with type 2 further split by
                // SettingTypeId 3, 0 and 1 into professional tax, pre-tax deductions and benefits;
                // a component whose type or setting matches none of these adds to no total.
                decimal tdsAmount = Math.Round(latestCmpList.Where(x => x.ComponentTypeId == 7).Sum(x => Math.Round(Convert.ToDecimal(x.Amount))));
                decimal professionalTax = Math.Round(latestCmpList.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).Sum(x => Math.Round(Convert.ToDecimal(x.Amount))));
                decimal deductionsTotal = Math.Round(latestCmpList.Where(x => x.ComponentTypeId == 3).Sum(x => Math.Round(Convert.ToDecimal(x.Amount))));
                decimal pretaxdeductions = Math.Round(latestCmpList.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 0).Sum(x => Math.Round(Convert.ToDecimal(x.Amount))));
                decimal benefitsTotal = Math.Round(latestCmpList.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).Sum(x => Math.Round(Convert.ToDecimal(x.Amount))));
                decimal reimbursementsTotal = Math.Round(latestCmpList.Where(x => x.ComponentTypeId == 4).Sum(x => Math.Round(Convert.ToDecimal(x.Amount))));

                var options = new EntityOptions();
                var parameters = new Dictionary<string, object>();
                // Every component, whatever its type, is updated in place on its own key with only
                // its amount replaced by the rounded value, so stored amounts match the totals
                // above; the first failed save returns its error before the pay-run employee
                // totals are written.
                foreach (PayRunEmployeeSalaryComponents deductableEarning in latestCmpList)
                {
                    options = new EntityOptions
                    {
                        IsIdentity = true,
                        IsNewEntity = false,
                        TableName = "galmeliopayroll_payrunemployeesalarycomponents",
                        PkColumn = "payrunempsalarycomponentid",
                        IsExcludeFromAudit = false,
                        Id = deductableEarning.PayRunEmpSalaryComponentId
                    };

                    parameters = new Dictionary<string, object>();
                    parameters.Add("amount", Math.Round(Convert.ToDecimal(deductableEarning.Amount)));
                    var response = await _repository.SaveAsync(request, options, parameters);
                    if (response.Status == Unibase.Platform.Data.ResponseStatus.Error) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", response.Message); }
                }

                //Gross Pay
                decimal grossPay = (Math.Round(earningsTotal + reimbursementsTotal));
                // Example: earnings 50000, reimbursements 2000, deductions 1800, TDS 3000,
                // professional tax 200, benefits 500 and pre-tax deductions 1000 give gross 52000
                // and net 52000 - 6500 = 45500; net goes negative if the subtracted totals exceed
                // gross.
                decimal netPay = Math.Round((earningsTotal + reimbursementsTotal) - (deductionsTotal + tdsAmount + professionalTax + benefitsTotal + pretaxdeductions));

                // Updates the existing galmeliopayroll_payrunemployees row identified by the
                // submitted payrunemployeeid.
                options = new EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = false,
                    TableName = "galmeliopayroll_payrunemployees",
                    PkColumn = "payrunemployeeid",
                    IsExcludeFromAudit = false,
                    Id = payRunEmployeeId
                };

                parameters = new Dictionary<string, object>();
                parameters.Add("grosspay", grossPay);
                parameters.Add("deductions", Math.Round(deductionsTotal));
                // Taxes combine TDS and professional tax, e.g. 3000 + 200 = 3200; the extra
                // Math.Round calls leave these already whole totals unchanged.
                parameters.Add("taxes", Math.Round(tdsAmount + professionalTax));
                parameters.Add("benefits", Math.Round(benefitsTotal));
                parameters.Add("reimbursements", Math.Round(reimbursementsTotal));
                // payable_days and lop_days are saved exactly as submitted, without rounding.
                parameters.Add("payable_days", payableDays);
                parameters.Add("lop_days", lopDays);
                parameters.Add("netPay", Math.Round(netPay));
                var preRes = await _repository.SaveAsync(request, options, parameters);
                if (preRes.Status == Unibase.Platform.Data.ResponseStatus.Error) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", preRes.Message); }
            }
            #region Return 
            // Success returns the incoming object and the caller-supplied primary key, not the
            // computed pay figures.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
            #endregion
        }      

    }
}
