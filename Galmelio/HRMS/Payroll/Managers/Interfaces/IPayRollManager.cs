/*
 * Declares the asynchronous payroll contract. It covers earning, deduction and reimbursement
 * lookups, autocomplete option lists, salary template and revision reads, TDS and statutory EPF
 * and professional-tax figures, and pay-run maintenance. Reads take a SelectRequest and return a
 * SelectResponse, while changes take an ActionRequest and return an ActionResponse. Records are
 * keyed in different ways, by employee id, pay-run id, pay-run employee id, template id or a name,
 * so callers must pass the key each member's parameter names ask for.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Infos.TDS;
using Galmelio.Hrms.Payroll.Requests;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Hrms.Payroll.Managers.Interfaces
{
    /// <summary>
    /// Payroll operations exposed through the platform manager contract; every member is
    /// asynchronous and returns a response wrapper rather than a bare value.
    /// </summary>
    public interface IPayRollManager : IManager
    {
        /// <summary>
        /// Returns the non-generic SelectResponse, so the signature fixes no payload type for the
        /// earning details.
        /// </summary>
        Task<SelectResponse> GetSalaryEarningDetailsAsync(SelectRequest srequest);



        /// <summary>
        /// The previous text and term narrow the option list, and the auth token is passed through
        /// explicitly rather than read from the request.
        /// </summary>
        Task<SelectResponse<List<Option>>> EarningTypeAutoCompleteAsync(SelectRequest request, string previoustext, string term, string authtoken);



        /// <summary>
        /// Deduction counterpart of the earning lookup, also returning the non-generic response.
        /// </summary>
        Task<SelectResponse> GetSalaryDeductionDetailsAsync(SelectRequest srequest);



        /// <summary>
        /// Options are limited by the name shown on the payslip in addition to the previous text
        /// and search term.
        /// </summary>
        Task<SelectResponse<List<Option>>> deductionplanautocompleteDetailslist(SelectRequest request, string nameinpayslip, string previoustext, string term, string authtoken);



        /// <summary>
        /// Keyed by template id, yet it returns the same EmployeeSalaryObject payload as the
        /// employee-keyed reads below, so one shape serves both template and employee salary views.
        /// </summary>
        Task<SelectResponse<EmployeeSalaryObject>> GetSalaryTemplateDetailsAsync(SelectRequest srequest, long templateId);



        Task<SelectResponse<EmployeeSalaryObject>> GetSalaryDetailsByEmployeeId(SelectRequest srequest, long employeeid);



        /// <summary>
        /// This read and the next one share parameters and payload type, so the signature alone
        /// does not tell them apart.
        /// </summary>
        Task<SelectResponse<EmployeeSalaryObject>> GetReviseSalaryDetailsAsync(SelectRequest srequest, long employeeid);



        Task<SelectResponse<EmployeeSalaryObject>> GetReviseEmployeeSalaryDetailsByEmployeeIdAsync(SelectRequest srequest, long employeeid);



        /// <summary>
        /// Changes the status of a single pay-run employee, identified by the pay-run employee id,
        /// not the employee id.
        /// </summary>
        Task<ActionResponse> UpdatePayRunStatusAsync(ActionRequest request, long payrunemployeeid, int payrunstatusid, long payrunid);



        /// <summary>
        /// Like the earning and deduction lookups, this takes only the request and returns the
        /// non-generic response.
        /// </summary>
        Task<SelectResponse> GetSalaryReimbursementDetailsAsync(SelectRequest srequest);



        /// <summary>
        /// Parallel to the deduction autocomplete, with the reimbursement type as the extra filter
        /// in place of the payslip name.
        /// </summary>
        Task<SelectResponse<List<Option>>> ReimbursementplanautocompleteeDetailslist(SelectRequest request, string reimbursementtype, string previoustext, string term, string authtoken);



        /// <summary>
        /// The investment is looked up by name, so the name must match a stored investment.
        /// </summary>
        Task<SelectResponse<TDSInvestments>> getOtherInvestmentMaxLimitAsync(SelectRequest srequest,string otherInvestmentName);



        /// <summary>
        /// Returns the same TDSInvestments payload as the other-investment lookup and is also
        /// matched by a name string.
        /// </summary>
        Task<SelectResponse<TDSInvestments>> GetTdsInvestmentDetailsAsync(SelectRequest srequest, string tdsInvestmentName);

        /// <summary>
        /// Filters by reimbursement type id rather than by the type name used in the autocomplete.
        /// </summary>
        Task<SelectResponse> GetReimbursementDataAsync(SelectRequest srequest, long reimbursementtypeid);

        Task<SelectResponse> GetTdsDetailsByEmployeeIdAsync(SelectRequest srequest, long employeeId);

		/// <summary>
		/// The old and new regime reads share the InvestmentsJsonObject payload, so the regime is
		/// chosen by the method called. CalculateTDSAsync instead takes an IsNewTaxRegime flag.
		/// </summary>
		Task<SelectResponse<InvestmentsJsonObject>> GetEmployeeOldRegimeDetailsAsync(SelectRequest srequest, long employeeId);

		Task<SelectResponse<InvestmentsJsonObject>> GetEmployeeNewRegimeDetailsAsync(SelectRequest srequest, long employeeId);
		/// <summary>
		/// The caller supplies the annual CTC and basic amounts as decimals alongside the employee
		/// id.
		/// </summary>
		Task<SelectResponse<List<SalaryComponents>>> GetEmployeetaxDetailsByEmployeeIdAsync(SelectRequest srequest, long EmployeeId, decimal AnnualCTC, decimal Basic);

		Task<SelectResponse<PayRunEmployee>> GetPayrunEmployeeAsync(SelectRequest request, long payrunemployeeid);


		/// <summary>
		/// Takes the pay-run id, unlike GetPayrunEmployeeAsync, which takes the pay-run employee
		/// id.
		/// </summary>
		Task<SelectResponse<PayRunEmployee>> GetPayrunEmployeeByPayrunIdAsync(SelectRequest request, long payrunid);
	
        // Members the providers call (written in PayRollManager).
        Task<SelectResponse<TdsRegime>> CalculateTDSAsync(SelectRequest sRequest, long EmployeeId, bool IsNewTaxRegime, decimal AnnualCTC);
        /// <summary>
        /// Keyed by pay-run employee id, this uses the action request and response pair even though
        /// it yields a component list.
        /// </summary>
        Task<ActionResponse<List<PayRunEmployeeSalaryComponents>>> CaluclateEmpSalaryComponentsAsync(ActionRequest aRequest,long PayrunEmployeeId);
        Task<ActionResponse> DeleteEmployeeSalaryDetailsByIDAsync(ActionRequest request, long employeesalarydetailid, long employeeId);
        /// <summary>
        /// Deletes by the pair of pay-run id and employee id, not by pay-run employee id.
        /// </summary>
        Task<ActionResponse> DeletePayRunEmployeeByIDAsync(ActionRequest request, long payRunId, long employeeId);
        /// <summary>
        /// Counts come back as a list of strings, not as numbers.
        /// </summary>
        Task<SelectResponse<List<string>>> GetAllEmployeeCountByPayrunIdAsync(SelectRequest srequest, long payrunid);
        /// <summary>
        /// Takes a CTC amount and a list of template components and returns a component list.
        /// </summary>
        Task<SelectResponse<List<SalaryComponents>>> GetCtcCalculateAsync(SelectRequest sRequest, decimal Ctc, List<SalaryComponents> salaryTemplates);
        Task<SelectResponse<List<string>>> GetEmployeeCountByPayrunIdOnStatusIdAsync(SelectRequest srequest, long payrunid);
        Task<SelectResponse<List<EmployeeSalaryComponents>>> GetEmployeeSalaryComponentDetailsByEmployeeIdAsync(SelectRequest Srequest, long EmployeeId);
        Task<SelectResponse<List<EmployeeSalaryDetails>>> GetEmployeeSalaryListAsync(SelectRequest srequest);
        Task<SelectResponse<List<PayRunEmployeeSalaryComponents>>> GetEmployeeTerminateSalaryComponentsAsync(SelectRequest srequest, long payrunemployeeid);
        Task<SelectResponse<List<PayRun>>> GetPayRunDetailsAsync(SelectRequest srequest);
        Task<SelectResponse<List<PayRunEmployeeSalaryComponents>>> GetPayRunEmployeeSalaryComponentsAsync(SelectRequest srequest, long PayRunEmployeeId);
        Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetPaySlipHtmlAsync(SelectRequest srequest, long payrunEmployeeId);
        Task<SelectResponse<PayRunEmployee>> GetPayrunEmployeeByEmployeeIdAsync(SelectRequest srequest, long EmployeeId);
        Task<SelectResponse<List<PayRunEmployees>>> GetWithHoldEmployeeByPayRunIdAsync(SelectRequest srequest, long payrunId);
        /// <summary>
        /// Takes an employee id with the basic amount. GetEPFCalculationAsync takes only the basic
        /// amount and returns StatutoryComponents instead.
        /// </summary>
        Task<SelectResponse<SalaryComponents>> GetEPFDetailsAsync(SelectRequest srequest, long EmployeeId, decimal basic);
        /// <summary>
        /// Takes an employee id with annual CTC. GetPTCalculationAsync takes only a CTC and returns
        /// a bare decimal.
        /// </summary>
        Task<SelectResponse<SalaryComponents>> GetProfessionalTaxDetailsAsync(SelectRequest srequest, long EmployeeId, decimal AnnualCTC);
        Task<SelectResponse<StatutoryComponents>> GetEPFCalculationAsync(SelectRequest srequest, decimal basic);
        Task<SelectResponse<decimal>> GetPTCalculationAsync(SelectRequest srequest, decimal CTC);
        /// <summary>
        /// No component values are passed as parameters, only the pay-run employee id.
        /// </summary>
        Task<ActionResponse> UpdatePayrunEmployeeSalaryComponentsAsync(ActionRequest aRequest, long PayrunEmployeeId);
        Task<SelectResponse<List<SalaryComponents>>> GetSalaryComponentsAsync(SelectRequest srequest);
        Task<SelectResponse<List<SalaryTemplate>>> GetSalaryTemplateByIdAsync(SelectRequest srequest, long TemplateId);
        Task<SelectResponse<List<SalaryTemplateItems>>> GetSalaryTemplateItemsByTemplateIdAsync(SelectRequest srequest, long TemplateId);
        Task<SelectResponse<StatutoryComponents>> GetStatutoryTypeNameAsync(SelectRequest srequest, long SettingId);
        Task<ActionResponse<LedgerAccoutSetting>> LedgerAccountPayRunAsync(ActionRequest aRequest, long PayRunId);
        /// <summary>
        /// Needs both the pay-run id and the employee id, whereas ResetPayRunAsync takes only the
        /// pay-run id.
        /// </summary>
        Task<ActionResponse> RefreshTerminatePayRunAsync(ActionRequest aRequest, long PayRunId, long EmployeeId);
        Task<ActionResponse> ResetPayRunAsync(ActionRequest aRequest, long PayRunId);
    }
}
