/*
 * Serves salary components filtered by kind, both as lists and as autocomplete options, and
 * regroups a salary template's or an employee's salary lines into earnings, deductions and
 * reimbursements. The public list and autocomplete members add their own conditions to the
 * caller's request and pass it to GetComponentsOfTypeAsync or ComponentOptionsAsync, which add the
 * component-type condition and read through GetSalaryComponentsAsync. The template and employee
 * views each build SalaryItemDetails lines and hand them to SplitByComponentType. Every condition
 * is ANDed into the filter of the request passed in and written back to it, so the caller's
 * request object keeps those conditions afterwards.
 */
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Hrms.Payroll.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using ComponentTypes = Galmelio.Hrms.Payroll.Enums.SalaryComponents;

namespace Galmelio.Hrms.Payroll.Managers
{
    /// <summary>
    /// The IPayRollManager members that no copy of the manager held: the salary component lists by
    /// kind, their autocompletes, and a template's or an employee's salary split into earnings,
    /// deductions and reimbursements.
    /// </summary>
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        public async Task<SelectResponse> GetSalaryEarningDetailsAsync(SelectRequest srequest)
        {
            return await GetComponentsOfTypeAsync(srequest, ComponentTypes.Earnings);
        }

        public async Task<SelectResponse> GetSalaryDeductionDetailsAsync(SelectRequest srequest)
        {
            return await GetComponentsOfTypeAsync(srequest, ComponentTypes.Deductions);
        }

        public async Task<SelectResponse> GetSalaryReimbursementDetailsAsync(SelectRequest srequest)
        {
            return await GetComponentsOfTypeAsync(srequest, ComponentTypes.Reimbursements);
        }

        /// <summary>
        /// The reimbursementtypeid condition is added before the type condition, so only
        /// reimbursement components of that one reimbursement type are returned.
        /// </summary>
        public async Task<SelectResponse> GetReimbursementDataAsync(SelectRequest srequest, long reimbursementtypeid)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq("reimbursementtypeid", reimbursementtypeid);
            srequest.Filter(exp);
            return await GetComponentsOfTypeAsync(srequest, ComponentTypes.Reimbursements);
        }

        public async Task<SelectResponse<List<Option>>> EarningTypeAutoCompleteAsync(SelectRequest request, string previoustext, string term, string authtoken)
        {
            return await ComponentOptionsAsync(request, ComponentTypes.Earnings, previoustext, term);
        }

        /// <summary>
        /// The text "undefined" is treated like an empty value and adds no filter. Any other
        /// non-empty value keeps only components whose PaySlipName equals it exactly.
        /// </summary>
        public async Task<SelectResponse<List<Option>>> deductionplanautocompleteDetailslist(SelectRequest request, string nameinpayslip, string previoustext, string term, string authtoken)
        {
            if (!string.IsNullOrEmpty(nameinpayslip) && nameinpayslip != "undefined")
            {
                var exp = request.Filter();
                exp &= Exp.Eq(SalaryComponents.Property.PaySlipName.ToString(), nameinpayslip);
                request.Filter(exp);
            }
            return await ComponentOptionsAsync(request, ComponentTypes.Deductions, previoustext, term);
        }

        public async Task<SelectResponse<List<Option>>> ReimbursementplanautocompleteeDetailslist(SelectRequest request, string reimbursementtype, string previoustext, string term, string authtoken)
        {
            // Text that does not parse as a long, or that parses to 0, adds no filter. For
            // example, "5" limits the options to reimbursement type 5, while "abc" or "0" lists
            // every reimbursement component.
            if (long.TryParse(reimbursementtype, out long reimbursementTypeId) && reimbursementTypeId != 0)
            {
                var exp = request.Filter();
                exp &= Exp.Eq("reimbursementtypeid", reimbursementTypeId);
                request.Filter(exp);
            }
            return await ComponentOptionsAsync(request, ComponentTypes.Reimbursements, previoustext, term);
        }

        public async Task<SelectResponse<EmployeeSalaryObject>> GetSalaryTemplateDetailsAsync(SelectRequest srequest, long templateId)
        {
            var items = await GetSalaryTemplateItemsByTemplateIdAsync(srequest, templateId);
            // A null result from either read is taken as an empty list. A template with no items
            // therefore gives three empty lists and a count of 0.
            var components = (await GetSalaryComponentsAsync(SelectRequest.FromRequest(srequest))).Result ?? new List<SalaryComponents>();
            var lines = (items.Result ?? new List<SalaryTemplateItems>()).Select(item =>
            {
                // The match is by SalaryComponentId among all components read. An item with no
                // matching component keeps its amounts but gets null names and 0 for the deduction
                // plan and reimbursement type.
                var component = components.FirstOrDefault(c => c.SalaryComponentId == item.SalaryComponentId);
                return new SalaryItemDetails
                {
                    TemplateItemId = item.TemplateItemId,
                    TemplateId = item.TemplateId,
                    SalaryComponentId = item.SalaryComponentId,
                    ComponentTypeId = item.ComponentTypeId,
                    CalculationType = item.CalculationTypeId,
                    CalculationAmont = item.Amount,
                    AmountMonthly = item.AmountMonthly,
                    AmountAnnually = item.AmountAnnually,
                    EarningTypeId = item.SettingTypeId,
                    EarningTypeName = component == null ? null : (string.IsNullOrEmpty(component.EarningName) ? component.PaySlipName : component.EarningName),
                    CalculationTypeName = component?.CalculationTypeName,
                    DeductionPlanId = component?.DeductionPlanId ?? 0,
                    ReimbursementTypeId = component?.ReimbursementTypeId ?? 0
                };
            }).ToList();
            // TotalRecords counts every line, including any line whose ComponentTypeId matches
            // none of the three kinds and so appears in no list of the split.
            return new SelectResponse<EmployeeSalaryObject> { Result = SplitByComponentType(lines), TotalRecords = lines.Count };
        }

        /// <summary>
        /// This member and the two revise members below share one implementation, so for the same
        /// request and employee they return the same salary.
        /// </summary>
        public async Task<SelectResponse<EmployeeSalaryObject>> GetSalaryDetailsByEmployeeId(SelectRequest srequest, long employeeid)
        {
            return await GetEmployeeSalaryObjectAsync(srequest, employeeid);
        }

        public async Task<SelectResponse<EmployeeSalaryObject>> GetReviseSalaryDetailsAsync(SelectRequest srequest, long employeeid)
        {
            return await GetEmployeeSalaryObjectAsync(srequest, employeeid);
        }

        public async Task<SelectResponse<EmployeeSalaryObject>> GetReviseEmployeeSalaryDetailsByEmployeeIdAsync(SelectRequest srequest, long employeeid)
        {
            return await GetEmployeeSalaryObjectAsync(srequest, employeeid);
        }

        /// <summary>
        /// The component type is ANDed onto whatever filter the request already carries.
        /// TotalRecords is 0 when the read returns no list.
        /// </summary>
        private async Task<SelectResponse> GetComponentsOfTypeAsync(SelectRequest srequest, ComponentTypes componentType)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)componentType);
            srequest.Filter(exp);
            var list = await GetSalaryComponentsAsync(srequest);
            return new SelectResponse { Result = list.Result, TotalRecords = list.Result?.Count ?? 0 };
        }

        private async Task<SelectResponse<List<Option>>> ComponentOptionsAsync(SelectRequest request, ComponentTypes componentType, string previoustext, string term)
        {
            var exp = request.Filter();
            // The term is matched with Like against PaySlipName only, so a component found by its
            // EarningName label alone is not matched.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                exp &= Exp.Like(SalaryComponents.Property.PaySlipName.ToString(), term);
            // Components already chosen arrive pipe-separated and are not offered again.
            var chosen = (previoustext ?? "").Split('|').Where(x => long.TryParse(x, out _)).Select(long.Parse).ToArray();
            // Parts that are not numbers are dropped. For example, "12|abc||7" gives {12, 7}, and
            // those two ids are excluded. Null, empty or fully non-numeric text adds no NOT IN
            // condition.
            if (chosen.Length > 0)
                exp &= !Exp.In(SalaryComponents.Property.SalaryComponentId.ToString(), chosen);
            exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)componentType);
            request.Filter(exp);
            var list = await GetSalaryComponentsAsync(request);
            // Each option shows EarningName when it is set, otherwise PaySlipName, and carries the
            // component id as its value text.
            var options = (list.Result ?? new List<SalaryComponents>())
                .Select(obj => new Option(string.IsNullOrEmpty(obj.EarningName) ? obj.PaySlipName : obj.EarningName, obj.SalaryComponentId.ToString())).ToList();
            return new SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
        }

        private async Task<SelectResponse<EmployeeSalaryObject>> GetEmployeeSalaryObjectAsync(SelectRequest srequest, long employeeid)
        {
            var exp = srequest.Filter();
            // The employeeid column is named together with the salary details table rather than
            // bare.
            exp &= Exp.Eq("galmeliopayroll_employeesalarydetails.employeeid", employeeid);
            srequest.Filter(exp);
            var rows = (await GetListAsync<EmployeeSalaryComponents>(srequest)).Result ?? new List<EmployeeSalaryComponents>();
            // Every row becomes one line. The shown name falls back from EarningName to
            // PaySlipName, and the revision fields are carried over unchanged.
            var lines = rows.Select(row => new SalaryItemDetails
            {
                EmployeeSalaryDetailId = row.EmployeeSalaryDetailId,
                TemplateId = row.SalaryTemplateId,
                TemplateName = row.TemplateName,
                AnnualCTC = row.AnnualCTC,
                SalaryComponentId = row.SalaryComponentId,
                ComponentTypeId = row.ComponentTypeId,
                EarningTypeId = row.EarningTypeId,
                EarningTypeName = string.IsNullOrEmpty(row.EarningName) ? row.PaySlipName : row.EarningName,
                CalculationType = row.CalculationTypeId,
                CalculationTypeName = row.CalculationTypeName,
                CalculationAmont = row.Amount,
                AmountMonthly = row.AmountMonthly,
                AmountAnnually = row.AmountAnnually,
                ReviseCalculationType = row.ReviseCalculationType,
                RevisePercentage = row.RevisePercentage,
                PayoutMonth = row.PayoutMonth,
                ReviseSalaryEffectiveFrom = row.ReviseSalaryEffectiveFrom
            }).ToList();
            return new SelectResponse<EmployeeSalaryObject> { Result = SplitByComponentType(lines), TotalRecords = lines.Count };
        }

        /// <summary>
        /// Each list is filtered separately by ComponentTypeId against the alias's values and keeps
        /// the input order. A line whose type matches none of the three is left out of all of them.
        /// </summary>
        private static EmployeeSalaryObject SplitByComponentType(List<SalaryItemDetails> lines)
        {
            return new EmployeeSalaryObject
            {
                Earnings = lines.Where(l => l.ComponentTypeId == (int)ComponentTypes.Earnings).ToList(),
                Deductions = lines.Where(l => l.ComponentTypeId == (int)ComponentTypes.Deductions).ToList(),
                Reimbursements = lines.Where(l => l.ComponentTypeId == (int)ComponentTypes.Reimbursements).ToList()
            };
        }
    }
}
