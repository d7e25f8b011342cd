using Galmelio.Hrms.Payroll.Infos;
using Payroll.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Hrms.Payroll.Managers
{
    /// <summary>
    /// The statutory calculations the pay-run, template and tax members call, written from the
    /// statutory settings (galmeliopayroll_statutorycomponents), the professional-tax slabs
    /// (galmeliopayroll_professionaltaxitems) and the employee's statutory switches
    /// (galmeliohrms_statutorycomponents: pfenabled, esienabled, ptenabled).
    /// </summary>
    internal partial class PayRollManager
    {
        // PF is worked on at most this monthly wage when the rate type is the restricted one; ESI
        // applies up to this monthly gross.
        private const decimal RestrictedPFWage = 15000;
        private const decimal ESIWageCeiling = 21000;
        private const int RestrictedPFRateType = 2;

        /// <summary>The statutory settings of the tenant (every type, enabled or not).</summary>
        public async Task<SelectResponse<List<StatutoryComponents>>> GetStatutoryComponentsDetailsAsync(SelectRequest srequest)
        {
            return await GetListAsync<StatutoryComponents>(SelectRequest.FromRequest(srequest));
        }

        private async Task<StatutoryComponents> GetStatutoryComponentAsync(SelectRequest srequest, StatutoryType type)
        {
            SelectRequest request = SelectRequest.FromRequest(srequest);
            request.Filter(Exp.Eq(StatutoryComponents.Property.StatutoryTypeId.ToString(), (int)type) & Exp.Eq(StatutoryComponents.Property.StatusId.ToString(), 1));
            return (await GetSingleAsync<StatutoryComponents>(request)).Result;
        }

        /// <summary>
        /// Monthly PF on the given wage: employee and employer shares at the EPF setting's rates
        /// (12% when none is set), on at most 15,000 when the setting restricts the PF wage.
        /// </summary>
        public async Task<SelectResponse<StatutoryComponents>> GetEPFCalculationAsync(SelectRequest srequest, decimal basic)
        {
            StatutoryComponents epf = await GetStatutoryComponentAsync(srequest, StatutoryType.EPF);
            if (epf == null)
            {
                return SelectResponse<StatutoryComponents>.CreateSuccessResponse("EPF is not enabled", null, 0);
            }
            decimal wage = basic;
            if (epf.EmployeeContributionRatetypeId == RestrictedPFRateType && wage > RestrictedPFWage)
            {
                wage = RestrictedPFWage;
            }
            decimal employeeRate = epf.EmployeesContribution > 0 ? epf.EmployeesContribution : 12;
            decimal employerRate = epf.EmployersContribution > 0 ? epf.EmployersContribution : 12;
            epf.EmployeeShare = Math.Round(wage * employeeRate / 100);
            epf.EmployerShare = Math.Round(wage * employerRate / 100);
            epf.TotalShare = epf.EmployeeShare + epf.EmployerShare;
            return SelectResponse<StatutoryComponents>.CreateSuccessResponse("Sucessfully", epf, 1);
        }

        /// <summary>Monthly PF of an annual CTC (the tax projection): the PF of a twelfth of it.</summary>
        private async Task<SelectResponse<StatutoryComponents>> _GetEPFCalculationAsync(SelectRequest srequest, decimal AnnualCTC)
        {
            return await GetEPFCalculationAsync(srequest, AnnualCTC / 12);
        }

        /// <summary>
        /// Monthly employee ESI of an annual CTC: the ESI setting's employee rate (0.75% when none is
        /// set) of the monthly gross, when that gross is at most 21,000; no result above it.
        /// </summary>
        public async Task<SelectResponse<SalaryComponents>> GetESICalculationAsync(SelectRequest srequest, decimal CTC, decimal basic)
        {
            StatutoryComponents esi = await GetStatutoryComponentAsync(srequest, StatutoryType.ESI);
            decimal monthlyGross = CTC / 12;
            if (esi == null || monthlyGross > ESIWageCeiling)
            {
                return SelectResponse<SalaryComponents>.CreateSuccessResponse("ESI is not applicable", null, 0);
            }
            decimal rate = esi.EmployeesContribution > 0 ? esi.EmployeesContribution : 0.75m;
            SalaryComponents info = new SalaryComponents
            {
                PaySlipName = StatutoryType.ESI.ToString(),
                SettingTypeId = (int)StatutoryType.ESI,
                Amount = Math.Ceiling(monthlyGross * rate / 100)
            };
            return SelectResponse<SalaryComponents>.CreateSuccessResponse("Sucessfully", info, 1);
        }

        /// <summary>
        /// Monthly professional tax of an annual CTC: the slab of the PT setting whose range holds
        /// the monthly gross. Failure when PT is not enabled.
        /// </summary>
        public async Task<SelectResponse<decimal>> GetPTCalculationAsync(SelectRequest srequest, decimal CTC)
        {
            StatutoryComponents pt = await GetStatutoryComponentAsync(srequest, StatutoryType.ProfessionalTax);
            if (pt == null)
            {
                return new SelectResponse<decimal> { Status = ResponseStatus.Failure, Message = "Professional tax is not enabled" };
            }
            decimal monthlyGross = CTC / 12;
            SelectRequest request = SelectRequest.FromRequest(srequest);
            List<ProfessionalTax> slabs = (await GetListAsync<ProfessionalTax>(request)).Result ?? new List<ProfessionalTax>();
            ProfessionalTax slab = slabs.Where(x => (pt.StatutoryComponentId == 0 || x.StatutoryComponentId == pt.StatutoryComponentId)
                && monthlyGross >= x.StartRange && (x.EndRange == 0 || monthlyGross <= x.EndRange)).FirstOrDefault();
            return SelectResponse<decimal>.CreateSuccessResponse("Sucessfully", slab == null ? 0 : slab.MonthlyRange, 1);
        }

        /// <summary>The employee's switch for a statutory deduction (pfenabled, esienabled, ptenabled).</summary>
        private async Task<bool> IsStatutoryEnabledAsync(SelectRequest srequest, long EmployeeId, string column)
        {
            Select select = new Select("galmeliohrms_statutorycomponents").Columns(column).Where(Exp.Eq("employeeid", EmployeeId));
            var dt = await GetDataTableAsync(SelectRequest.FromRequest(srequest), select);
            return dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value && Convert.ToBoolean(dt.Rows[0][0]);
        }

        /// <summary>The deduction component of a statutory type, carrying the amount.</summary>
        private async Task<SalaryComponents> GetStatutoryDeductionAsync(SelectRequest srequest, StatutoryType type, decimal amount)
        {
            SelectRequest request = SelectRequest.FromRequest(srequest);
            request.Filter(Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)ComponentType.Deduction));
            List<SalaryComponents> components = (await GetSalaryComponentsAsync(request)).Result ?? new List<SalaryComponents>();
            SalaryComponents component = components.Where(x => x.SettingTypeId == (int)type).FirstOrDefault();
            return new SalaryComponents
            {
                SalaryComponentId = component?.SalaryComponentId ?? 0,
                PaySlipName = component?.PaySlipName ?? type.ToString(),
                ComponentTypeId = (int)ComponentType.Deduction,
                SettingTypeId = (int)type,
                Amount = amount
            };
        }

        /// <summary>The employee's monthly PF (employee share) on the basic, when PF is on for the employee.</summary>
        public async Task<SelectResponse<SalaryComponents>> GetEPFDetailsAsync(SelectRequest srequest, long EmployeeId, decimal basic)
        {
            return await GetEPFDetailsLopdaysAsync(srequest, EmployeeId, basic, 0);
        }

        /// <summary>
        /// As GetEPFDetailsAsync after LOP, where the other PF-applicable earnings count too when
        /// the EPF setting considers all applicable components.
        /// </summary>
        public async Task<SelectResponse<SalaryComponents>> GetEPFDetailsLopdaysAsync(SelectRequest srequest, long EmployeeId, decimal basic, decimal componentamount)
        {
            if (!await IsStatutoryEnabledAsync(srequest, EmployeeId, "pfenabled"))
            {
                return SelectResponse<SalaryComponents>.CreateSuccessResponse("EPF is not enabled for the employee", null, 0);
            }
            StatutoryComponents epf = await GetStatutoryComponentAsync(srequest, StatutoryType.EPF);
            decimal wage = basic + (epf != null && epf.IsConsiderAllApplicablEPFComponents ? componentamount : 0);
            SelectResponse<StatutoryComponents> calc = await GetEPFCalculationAsync(srequest, wage);
            if (calc.Result == null)
            {
                return SelectResponse<SalaryComponents>.CreateSuccessResponse(calc.Message, null, 0);
            }
            SalaryComponents info = await GetStatutoryDeductionAsync(srequest, StatutoryType.EPF, calc.Result.EmployeeShare);
            return SelectResponse<SalaryComponents>.CreateSuccessResponse("Sucessfully", info, 1);
        }

        /// <summary>The employee's monthly ESI, when ESI is on for the employee and applies to the CTC.</summary>
        public async Task<SelectResponse<SalaryComponents>> GetESIDetailsAsync(SelectRequest srequest, long EmployeeId, decimal AnnualCTC, decimal Basic)
        {
            if (!await IsStatutoryEnabledAsync(srequest, EmployeeId, "esienabled"))
            {
                return SelectResponse<SalaryComponents>.CreateSuccessResponse("ESI is not enabled for the employee", null, 0);
            }
            SelectResponse<SalaryComponents> calc = await GetESICalculationAsync(srequest, AnnualCTC, Basic);
            if (calc.Result == null)
            {
                return calc;
            }
            SalaryComponents info = await GetStatutoryDeductionAsync(srequest, StatutoryType.ESI, calc.Result.Amount);
            return SelectResponse<SalaryComponents>.CreateSuccessResponse("Sucessfully", info, 1);
        }

        /// <summary>The employee's monthly professional tax, when PT is on for the employee.</summary>
        public async Task<SelectResponse<SalaryComponents>> GetProfessionalTaxDetailsAsync(SelectRequest srequest, long EmployeeId, decimal AnnualCTC)
        {
            if (!await IsStatutoryEnabledAsync(srequest, EmployeeId, "ptenabled"))
            {
                return SelectResponse<SalaryComponents>.CreateSuccessResponse("Professional tax is not enabled for the employee", null, 0);
            }
            SelectResponse<decimal> calc = await GetPTCalculationAsync(srequest, AnnualCTC);
            if (calc.Status == ResponseStatus.Failure)
            {
                return SelectResponse<SalaryComponents>.CreateSuccessResponse(calc.Message, null, 0);
            }
            SalaryComponents info = await GetStatutoryDeductionAsync(srequest, StatutoryType.ProfessionalTax, calc.Result);
            return SelectResponse<SalaryComponents>.CreateSuccessResponse("Sucessfully", info, 1);
        }

        /// <summary>
        /// The earnings and deductions of a pay-run employee, as salary components, the active
        /// ones or the inactive ones.
        /// </summary>
        public async Task<SelectResponse<List<SalaryComponents>>> GetEarningsAndDeductionsAsync(SelectRequest srequest, long payrunEmployeeId, bool isActive)
        {
            SelectResponse<List<PayRunEmployeeSalaryComponents>> components = await GetPayRunEmployeeSalaryComponentsAsync(SelectRequest.FromRequest(srequest), payrunEmployeeId);
            List<SalaryComponents> result = (components.Result ?? new List<PayRunEmployeeSalaryComponents>())
                .Where(x => x.IsActive == isActive)
                .Select(x => new SalaryComponents
                {
                    SalaryComponentId = x.SalaryComponentId,
                    PaySlipName = x.PaySlipName,
                    EarningName = x.EarningName,
                    ComponentTypeId = x.ComponentTypeId,
                    EarningTypeId = x.EarningTypeId,
                    SettingTypeId = x.SettingTypeId,
                    Amount = x.Amount,
                    IsActive = x.IsActive
                }).ToList();
            return SelectResponse<List<SalaryComponents>>.CreateSuccessResponse("Sucessfully", result, result.Count);
        }

        /// <summary>
        /// Brings in the salary revisions that take effect by the pay run's end date: each such
        /// revision row (isrevision) becomes the employee's salary, and the salary rows it replaces
        /// are closed (statusid 2).
        /// </summary>
        public async Task<ActionResponse> UpdateEmployeeReviseSalaryAsync(ActionRequest aRequest, long PayRunId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
            var payruninfo = await this.GetPayRunByIdAsync(sRequest, PayRunId);
            DateTime toDate = payruninfo.Result != null ? payruninfo.Result.ToDate : DateTime.Now;
            List<Parameter> parameters = new List<Parameter> { new Parameter("todate", toDate) };
            await ExecuteAsync(aRequest, @"update galmeliopayroll_employeesalarydetails cur set statusid = 2
                where cur.statusid = 1 and coalesce(cur.isrevision, false) = false
                and exists (select 1 from galmeliopayroll_employeesalarydetails rev where rev.employeeid = cur.employeeid
                    and rev.isrevision = true and rev.statusid = 1 and rev.revisesalaryeffectivefrom <= @todate)", parameters);
            await ExecuteAsync(aRequest, @"update galmeliopayroll_employeesalarydetails set isrevision = false
                where isrevision = true and statusid = 1 and revisesalaryeffectivefrom <= @todate", new List<Parameter> { new Parameter("todate", toDate) });
            return ActionResponse.CreateSuccessResponse("Salary revisions updated");
        }

        /// <summary>
        /// Works the pay-run employee's components out again from the payable days stored now (LOP
        /// and PF/PT after it: CaluclateEmpSalaryComponentsAsync) and writes each amount back.
        /// </summary>
        public async Task<ActionResponse> UpdatePayrunEmployeeSalaryComponentsAsync(ActionRequest aRequest, long PayrunEmployeeId)
        {
            ActionResponse<List<PayRunEmployeeSalaryComponents>> calc = await CaluclateEmpSalaryComponentsAsync(aRequest, PayrunEmployeeId);
            if (calc.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse(calc.Code, calc.Message);
            }
            foreach (PayRunEmployeeSalaryComponents component in calc.Result ?? new List<PayRunEmployeeSalaryComponents>())
            {
                Update update = new Update("galmeliopayroll_payrunemployeesalarycomponents")
                    .Value("amount", component.Amount)
                    .Where(Exp.Eq("payrunempsalarycomponentid", component.PayRunEmpSalaryComponentId));
                ActionResponse updated = await _repository.ExecuteAsync(aRequest, update);
                if (updated.Status == ResponseStatus.Error) return updated;
            }
            return ActionResponse.CreateSuccessResponse("Payrun employee salary components updated");
        }
    }
}
