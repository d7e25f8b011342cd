/*
 * Prorates an employee's pay-run earnings for loss-of-pay days and fills in the PF and PT
 * deductions. It also builds a monthly income-tax component, lists the enabled statutory
 * deductions and computes a two-slab annual tax. CaluclateEmpSalaryComponentsAsync loads the
 * pay-run employee and that employee's component rows, then rewrites the earning amounts in place.
 * It passes the prorated basic and the remaining earnings to the EPF lookup and the annual CTC to
 * the PT lookup. The other methods reach data through the partial class's other lookups and narrow
 * each lookup by setting a filter on the select request.
 */
using Payroll.Enums;
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Helpers;
using System;
using System.Collections.Generic;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        /// <summary>
        /// Returns every component row for the pay-run employee: the prorated earnings, the PF and
        /// PT deduction rows with amounts filled in, and all other rows unchanged. A failed
        /// employee lookup returns an error response, and no rows are touched.
        /// </summary>
        public async Task<ActionResponse<List<PayRunEmployeeSalaryComponents>>> CaluclateEmpSalaryComponentsAsync(ActionRequest aRequest,long PayrunEmployeeId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
            PayRunEmployeeSalaryComponents component = new PayRunEmployeeSalaryComponents();
            List<PayRunEmployeeSalaryComponents> updatedEarnings = new List<PayRunEmployeeSalaryComponents>();
            SelectResponse<PayRunEmployee> prEmpInfo = await GetPayrunEmployeeAsync(sRequest, PayrunEmployeeId);
            if (prEmpInfo.Status == ResponseStatus.Failed)
                return ActionResponse<List<PayRunEmployeeSalaryComponents>>.CreateErrorResponse("0", prEmpInfo.Message);
           
            SelectResponse<List<PayRunEmployeeSalaryComponents>> existingCmpList = await GetPayRunEmployeeSalaryComponentsAsync(sRequest, PayrunEmployeeId);
            // Earnings and any reimbursement whose IsAdded flag is false are prorated. Deductions
            // and reimbursements with IsAdded set keep their stored amounts.
            var deductableEarnings = existingCmpList.Result.Where(x => (x.ComponentTypeId == (int)ComponentType.Earnings ||
            (x.ComponentTypeId == (int)ComponentType.Reimbursement && !x.IsAdded))).ToList();
            decimal actualPayableDays = prEmpInfo.Result.ActualPayabledays;
            decimal lopDays = prEmpInfo.Result.LOPDays;           
            for (int i = 0; i < deductableEarnings.Count; i++)
            {
                component = deductableEarnings[i];
                // Each step rounds to 2 places. For example, BaseAmount 30000 with 30 payable days
                // and 2 LOP days gives 1000 per day, a deduction of 2000 and a final amount of
                // 28000.
                decimal perDayAmount = Math.Round(component.BaseAmount / actualPayableDays, 2);
                decimal deductionAmount = Math.Round(perDayAmount * lopDays, 2);
                decimal finalAmount = Math.Round(component.BaseAmount - deductionAmount, 2);
                // The Select lambda sets Amount on the row objects held in existingCmpList. It
                // runs lazily, so the change happens when AddRange enumerates it.
                var uCmp = existingCmpList.Result.Where(x => x.PayRunEmpSalaryComponentId == component.PayRunEmpSalaryComponentId)
                    .Select(x => { x.Amount = finalAmount; return x; }).AsEnumerable();
                updatedEarnings.AddRange(uCmp);
            }
            // Rows that were not prorated come first, followed by the prorated rows, so the output
            // order differs from the stored order.
            var updatedCmpLsit = existingCmpList.Result.Where(cmp => !updatedEarnings.Any(x => x.PayRunEmpSalaryComponentId == cmp.PayRunEmpSalaryComponentId));
            var finalCmpList = updatedCmpLsit.Concat(updatedEarnings).ToList();
            // This expects at most one Basic earning row and one Allowence earning row. If either
            // is missing, its amount is taken as 0.
            decimal basic = finalCmpList.Where(x => x.ComponentTypeId == (int)ComponentType.Earnings && x.SettingTypeId == (int)EarningComponents.Basic).FirstOrDefault()?.Amount ?? 0;
            decimal fixedallowence = finalCmpList.Where(x => x.ComponentTypeId == (int)ComponentType.Earnings && x.SettingTypeId == (int)EarningComponents.Allowence).FirstOrDefault()?.Amount ?? 0;
            // Sums only active earning rows, while the basic and allowance lookups above ignore
            // IsActive. The difference is passed to the EPF lookup as the non-basic earnings.
            decimal componentamount_ = finalCmpList.Where(x => x.ComponentTypeId == (int)ComponentType.Earnings && x.IsActive).Sum(x => x.Amount);
            decimal componentamount = componentamount_ - basic - fixedallowence;
            decimal epfamount = 0;
            decimal ptamount = 0;
            // The EPF figure is based on the prorated basic, because the earnings were already
            // rewritten above.
            SelectResponse<SalaryComponents> epfdetails = await GetEPFDetailsLopdaysAsync(sRequest, prEmpInfo.Result.EmployeeId, basic, componentamount);
            if (epfdetails.Result != null)
            {
                epfamount = epfdetails.Result.Amount;
            }
            SelectResponse<SalaryComponents> ptinfo = await GetProfessionalTaxDetailsAsync(sRequest, prEmpInfo.Result.EmployeeId, prEmpInfo.Result.AnnualCTC);
            if (ptinfo.Result != null)
            {
                ptamount = ptinfo.Result.Amount;
            }
            // A missing PF or PT deduction row is skipped. If no EPF or PT
            // details come back, the row is set to 0.
            finalCmpList.Where(x => x.ComponentTypeId == (int)ComponentType.Deduction && x.SettingTypeId == (int)DeductionComponents.PF).Take(1).ToList().ForEach(x => x.Amount = epfamount);
            finalCmpList.Where(x => x.ComponentTypeId == (int)ComponentType.Deduction && x.SettingTypeId == (int)DeductionComponents.PT).Take(1).ToList().ForEach(x => x.Amount = ptamount);

            return ActionResponse<List<PayRunEmployeeSalaryComponents>>.CreateSuccessResponse("Emp salary components caluclated", finalCmpList);
        }

        /// <summary>
        /// Returns null, not an error response, when the employee has no salary details. If salary
        /// details exist but no TAX-type component is found, it returns success with an empty
        /// component whose Amount is 0.
        /// </summary>
        public async Task<SelectResponse<SalaryComponents>> GetIncomeTaxDetailsAsync(SelectRequest sRequest, long EmployeeId)
        {
            SalaryComponents salComponent = new SalaryComponents();
            SelectResponse<List<EmployeeSalaryDetails>> empSalaryDetails = await GetEmployeeSalaryDetailsByEmployeeIdAsync(sRequest, EmployeeId);
            if (empSalaryDetails.Result != null && empSalaryDetails.Result.Count > 0)
            {
                // Only the first salary detail row is used, so its AnnualCTC drives the TDS
                // calculation.
                EmployeeSalaryDetails empsalinfo = empSalaryDetails.Result[0];
                SelectResponse<Galmelio.Hrms.Payroll.Infos.TDS.TdsRegime> tdsDT = await CalculateTDSAsync(sRequest, EmployeeId, false, empsalinfo.AnnualCTC);
                decimal tdsAmount = 0;
                if (tdsDT.Result != null)
                    tdsAmount = tdsDT.Result.OldTaxRegime_Amount;
                // Sets the filter on the request passed in, so the component lookup returns only
                // TAX-type salary components.
                Exp exp = Exp.Eq(nameof(SalaryComponents.Property.ComponentTypeId), (int)ComponentType.TAX);
                sRequest.Filter(exp);
                SelectResponse<List<SalaryComponents>> salComponents = await GetSalaryComponentsAsync(sRequest);
                if (salComponents.Result != null && salComponents.Result.Count > 0)
                {
                    salComponent.PaySlipName = salComponents.Result[0].PaySlipName;
                    salComponent.SalaryComponentId = salComponents.Result[0].SalaryComponentId;
                    // Converts the annual old-regime TDS to a monthly amount, rounded to a whole
                    // number with Math.Round's default to-even rule. For example, 70002 / 12 =
                    // 5833.5 gives 5834.
                    salComponent.Amount = Math.Round((tdsAmount / 12));
                    salComponent.ComponentTypeId=salComponents.Result[0].ComponentTypeId;
                }
            }
            else
                return null;
            return SelectResponse<SalaryComponents>.CreateSuccessResponse("Sucessfully", salComponent, 1);
        }

        /// <summary>
        /// Exposed through the platform's select API under the name in ApiName, taking employeeid,
        /// annualctc and Basic as its parameters.
        /// </summary>
        [SelectMethod(ApiName = "getemployeetaxdetailsbyemployeeid", AppName = "hrms",
           ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "employeeid", ParamName2 = "annualctc", ParamName3 = "Basic", MethodName = "getemployeetaxdetailsbyemployeeid",
           Description = "getemployeedeductionsdetails", UniqueName = "galmelio_hrm_payroll_getemployeedeductionsdetails")]
        public async Task<SelectResponse<List<SalaryComponents>>> GetEmployeetaxDetailsByEmployeeIdAsync(SelectRequest srequest,
           long EmployeeId, decimal AnnualCTC, decimal Basic)
        {
            // Stays empty when no statutory components come back, and an empty list is still
            // returned as success.
            List<SalaryComponents> statutorytypes = new List<SalaryComponents>();
           
                SelectResponse<List<StatutoryComponents>> payrollResult = await GetStatutoryComponentsDetailsAsync(srequest);
                if (payrollResult.Result != null)
                {
                    foreach (var components in payrollResult.Result)
                    {
                        int isenabled = components.StatusId;
                        int statutorytypeId = components.StatutoryTypeId;
                        // Only components with StatusId 1 produce a deduction. Types other than
                        // EPF, ESIC and PT are skipped.
                        if (isenabled == 1)
                        {
                            if (statutorytypeId == (int)StatutoryType.EPF)
                            {
                                SelectResponse<SalaryComponents> EpfInfo = await GetEPFDetailsAsync(srequest, EmployeeId, Basic);
                                // Each lookup's Result is added as it is, including a null result.
                                // The list follows the order of the statutory components.
                                statutorytypes.Add(EpfInfo.Result);
                            }
                            else if (statutorytypeId == (int)StatutoryType.ESIC)
                            {
                                SelectResponse<SalaryComponents> EsiInfo = await GetESIDetailsAsync(srequest, EmployeeId, AnnualCTC, Basic);
                                statutorytypes.Add(EsiInfo.Result);
                            }
                            else if (statutorytypeId == (int)StatutoryType.PT)
                            {
                                SelectResponse<SalaryComponents> PtInfo = await GetProfessionalTaxDetailsAsync(srequest, EmployeeId, AnnualCTC);
                                statutorytypes.Add(PtInfo.Result);
                            }
                        }
                    }
                }
                return SelectResponse<List<SalaryComponents>>.CreateSuccessResponse("Sucessfully", statutorytypes);
        }

        /// <summary>
        /// Applies 20% to the income above 500000, up to a further 500000, and 30% to anything
        /// beyond that. An AnnualCTC of exactly 500000 matches neither branch and reaches the final
        /// return of 0.
        /// </summary>
        public async Task<decimal> GetIncomeTaxCalculationAsync(decimal AnnualCTC)
        {
            // Task.Delay(0) returns a completed task, so the method runs synchronously.
            await Task.Delay(0);
            decimal TaxAmount = 0;
            decimal TaxCalculation_SlabAmount1 = 500000;
            decimal TaxCalculation_SlabAmount2 = 500000;
            decimal TaxCalculation_SlabPercentage1 = 20;
            decimal TaxCalculation_SlabPercentage2 = 30;

            if (AnnualCTC < TaxCalculation_SlabAmount1)
            {
                return TaxAmount;
            }
            else if (AnnualCTC > TaxCalculation_SlabAmount1)
            {
                decimal remaningamount2 = 0;
                decimal remaningamount1 = AnnualCTC - TaxCalculation_SlabAmount1;
                decimal slab1 = 0;
                if (remaningamount1 > TaxCalculation_SlabAmount2)
                {
                    // Both slab amounts are 500000, so this is the income above 1000000. For
                    // example, 1200000 gives 700000 in the first step, then 200000 here.
                    remaningamount2 = remaningamount1 - TaxCalculation_SlabAmount1;
                    slab1 = TaxCalculation_SlabAmount2 * (TaxCalculation_SlabPercentage1 / 100);
                }
                else
                {
                    // For example, an AnnualCTC of 800000 leaves 300000 above the first threshold,
                    // which gives 60000 of tax.
                    slab1 = remaningamount1 * (TaxCalculation_SlabPercentage1 / 100);
                }
                if (remaningamount2 > 0)
                {
                    // Continuing the 1200000 example, 200000 at 30% is 60000, and adding the
                    // 100000 first slab gives 160000.
                    decimal slab2 = remaningamount2 * (TaxCalculation_SlabPercentage2 / 100);
                    decimal finalamount=slab1 + slab2;
                    return finalamount;
                }
                else
                {
                    return slab1;
                }
            }
            return TaxAmount;
        }
        public async Task<SelectResponse<List<ProfessionalTax>>> GetProfessionalTaxDetailsByComponentIdAsync(SelectRequest srequest, long componentid)
        {
            // The component-id condition is ANDed onto the request's existing filter rather than
            // replacing it.
            var exp = srequest.Filter();
            exp &= Exp.Eq(nameof(ProfessionalTax.Property.StatutoryComponentId), componentid);
            srequest.Filter(exp);

            return await GetListAsync<ProfessionalTax>(srequest);
        }
    }
}
