/*
 * Reads salary components, salary templates, employee salary records and pay-run employee rows for
 * payroll, and works out monthly and annual component amounts from a CTC figure. Every query
 * method follows one pattern. It reads the filter already on the incoming SelectRequest, ANDs
 * extra conditions onto it and writes it back with Filter(exp). It then passes the request to the
 * base class's GetListAsync, GetSingleAsync or ExecuteAsync. Because the filter is written back
 * into the caller's request, conditions pile up when one request object is passed through several
 * calls, as happens in GetSalaryComponentsByEarningTypeIdAsync and
 * GetEmployeeSalaryComponentDetailsByEmployeeIdAsync.
 */
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Galmelio.Hrms.Payroll.Infos;
using System.Data.Common;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        #region Salary Components

        #region SalaryComponents/GetSalaryComponentsAutoCompleteAsync

        /// <summary>
        /// GetSalaryComponentsAutoCompleteAsync
        /// </summary>
        /// <param name="sRequest"></param>
        /// <param name="authtoken"></param>
        /// <returns></returns>
        /// UC_034_1_AT_01 - Deduction Autocomplete
        [SelectMethod(ApiName = "getsalarycomponentautocomplete", AppName = "hrms", Description = "getdeductionautocomplete", UniqueName = "galmelio_hrm_payroll_getdeductionautocomplete", MethodName = "getsalarycomponentautocomplete", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "componenttypeid", ParamName2 = "salarycomponentids", ParamName3 = "earningtypeid", ParamName4 = "term", ParamName5 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetSalaryComponentsAutoCompleteAsync(SelectRequest srequest, int ComponentTypeId, string SalaryComponentIds, int EarningTypeId, string Term, string AuthToken)
        {
            // Starts from whatever filter the caller already set on the request; each condition
            // below narrows it with AND.
            var exp = srequest.Filter();

            // The literal "undefined" is treated like an empty term, so no name filter is added;
            // any other non-empty term becomes a LIKE match on PaySlipName.
            if (!string.IsNullOrEmpty(Term) && Term != "undefined")
                exp &= Exp.Like(SalaryComponents.Property.PaySlipName.ToString(), Term);

            // SalaryComponentIds is a pipe-separated list of ids to leave out. For example "3|7|"
            // splits into "3", "7" and "", the empty segment is dropped, and components 3 and 7
            // are excluded with NOT IN.
            if (!string.IsNullOrWhiteSpace(SalaryComponentIds))
            {
                var _split = SalaryComponentIds.Split(new char[] { '|' });

                var split = _split.Where(x => !string.IsNullOrEmpty(x));

                var SIds = split.ToArray();

                // long.Parse throws FormatException on any non-numeric segment such as "a1", so
                // one bad id fails the whole call.
                long[] _SalaryComponentIds = SIds.Select(long.Parse).ToArray();

                exp &= !Exp.In(SalaryComponents.Property.SalaryComponentId.ToString(), _SalaryComponentIds);
            }

            // An EarningTypeId of 0 skips the SettingTypeId condition, while ComponentTypeId below
            // is always compared, even when it is 0.
            if (EarningTypeId != 0)
                exp &= Exp.Eq(SalaryComponents.Property.SettingTypeId.ToString(), EarningTypeId);

            exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), ComponentTypeId);

            // Only rows with StatusId 1 and IsActive true are offered.
            exp &= Exp.Eq(SalaryComponents.Property.StatusId.ToString(), 1);

            exp &= Exp.Eq(SalaryComponents.Property.IsActive.ToString(), true);

            srequest.Filter(exp);

            var list = await GetListAsync<SalaryComponents>(srequest);

            List<Option> options = new List<Option>();

            // Label and text both use EarningName, falling back to PaySlipName when EarningName is
            // null or empty; the option value is the component id as a string.
            if (list.Result.Count > 0)
                options = list.Result.Select(obj => new Option(string.IsNullOrEmpty(obj.EarningName) ? obj.PaySlipName : obj.EarningName, string.IsNullOrEmpty(obj.EarningName) ? obj.PaySlipName : obj.EarningName, obj.SalaryComponentId.ToString())).ToList();
            else
            {
                // With no matches, a single placeholder option with value "0" is returned, so
                // callers see one entry and TotalRecords is 1 even on an empty result.
                options.Add(new Option("No item found", "", "0"));
            }

            // TotalRecords counts the options built here rather than reading a total from the
            // query.
            var responseResult = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };

            return responseResult;
        }

        #endregion

        #region SalaryComponents/GetSalaryComponentsAsync

        public async Task<SelectResponse<List<SalaryComponents>>> GetSalaryComponentsAsync(SelectRequest srequest)
        {
            // Base listing of usable components: IsActive true and StatusId 1 are ANDed onto the
            // request's filter, and the earning-type lookups below route their queries through
            // this method to pick up those two conditions.
            var exp = srequest.Filter();

            exp &= Exp.Eq(SalaryComponents.Property.IsActive.ToString(), true);
            exp &= Exp.Eq(SalaryComponents.Property.StatusId.ToString(), 1);

            srequest.Filter(exp);

            return await GetListAsync<SalaryComponents>(srequest);
        }

        #endregion

        #region SalaryComponents/GetSalaryComponentsBySalaryComponentIdAsync

        /// <summary>
        /// GetSalaryComponentsBySalaryComponentIdAsync
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="SalaryComponentid"></param>
        /// <returns></returns>
        /// Select Method
        [SelectMethod(ApiName = "getsalarycomponentbyid", AppName = "hrms", Description = "getsalarycomponentbyid", UniqueName = "galmelio_hrm_payroll_getsalarycomponentbyid", MethodName = "getsalarycomponentbyid", ModuleName = "payroll", PackageName = "galmelio",
                                     ParamName1 = "salarycomponentid")]
        public async Task<SelectResponse<SalaryComponents>> GetSalaryComponentsBySalaryComponentIdAsync(SelectRequest srequest, long SalaryComponentid)
        {
            var exp = srequest.Filter();

            // The id match is ANDed to any existing filter, so a condition left on a reused
            // request can make GetSingleAsync find nothing.
            exp &= Exp.Eq(SalaryComponents.Property.SalaryComponentId.ToString(), SalaryComponentid);

            srequest.Filter(exp);

            return await GetSingleAsync<SalaryComponents>(srequest);
        }

        #endregion

        #region SalaryComponents/GetSalaryComponentsByEarningTypeIdAsync

        /// <summary>
        /// GetSalaryComponentsByEarningTypeIdAsync
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="earningtypeid"></param>
        /// <returns></returns>
        /// Select Method
        [SelectMethod(ApiName = "getsalarycomponentsbyearningtypeid", AppName = "hrms", Description = "getsalarycomponentsbyearningtypeid", UniqueName = "galmelio_hrm_payroll_getsalarycomponentsbyearningtypeid", MethodName = "getsalarycomponentsbyearningtypeid", ModuleName = "payroll", PackageName = "galmelio",
                                     ParamName1 = "earningtypeid")]
        public async Task<SelectResponse<SalaryComponents>> GetSalaryComponentsByEarningTypeIdAsync(SelectRequest srequest, long earningtypeid)
        {

            var exp = srequest.Filter();

            exp &= Exp.Eq(SalaryComponents.Property.SettingTypeId.ToString(), earningtypeid);

            // Together with the IsActive and StatusId conditions that GetSalaryComponentsAsync
            // adds, the query keeps only rows with this SettingTypeId and ComponentTypeId 1.
            exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), 1);

            srequest.Filter(exp);

            var list = await GetSalaryComponentsAsync(srequest);

            // FirstOrDefault yields null when nothing matches, so Result is null rather than an
            // error; when several rows match, the first row in the list result is used.
            var salaryComponent = list.Result.FirstOrDefault();

            // Only Result is set; TotalRecords and the other response fields keep their defaults.
            return new SelectResponse<SalaryComponents>()
            {
                Result = salaryComponent
            };
        }

        #endregion

        #region SalaryComponents/SalaryComponentsByEarningTypeIdAutoCompleteAsync

        /// <summary>
        /// SalaryComponentsByEarningTypeIdAutoCompleteAsync
        /// </summary>
        /// <param name="request"></param>
        /// <param name="earningtypeid"></param>
        /// <param name="term"></param>
        /// <param name="authtoken"></param>
        /// <returns></returns>
        [SelectMethod(ApiName = "salarycomponentsbyearningtypeidautocomplete", AppName = "hrms", Description = "Salary Components By EarningTypeId AutoComplete", ParamName1 = "earningtypeid", ParamName2 = "term", ParamName3 = "authtoken"
            , UniqueName = "galmelio_hrm_payroll_salarycomponentsbyearningtype_autocomplete", MethodName = "salarycomponentsbyearningtypeidautocomplete", ModuleName = "payroll", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> SalaryComponentsByEarningTypeIdAutoCompleteAsync(SelectRequest request, int earningtypeid, string term, string authtoken)
        {
            try
            {
                List<Option> options = new List<Option>();

                // An earningtypeid of 0 skips the query entirely and returns an empty option list,
                // with no placeholder entry.
                if (earningtypeid != 0)
                {
                    var exp = request.Filter();

                    if (!string.IsNullOrEmpty(term) && term != "undefined")
                    {
                        exp = Exp.Like(SalaryComponents.Property.PaySlipName.ToString(), term);
                        request.Filter(exp);
                    }


                    exp &= Exp.Eq(SalaryComponents.Property.SettingTypeId.ToString(), earningtypeid);

                    exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), 1);

                    request.Filter(exp);

                    // Goes through GetSalaryComponentsAsync, so the IsActive true and StatusId 1
                    // conditions are added as well.
                    var scinfo = await GetSalaryComponentsAsync(request);

                    // Options use the two-argument Option constructor with PaySlipName and the
                    // component id as a string.
                    if (scinfo.Result != null)
                        options = scinfo.Result.Select(obj => new Option(obj.PaySlipName, obj.SalaryComponentId.ToString())).ToList();

                }

                var edu = new SelectResponse<List<Option>>()
                {
                    Result = options
                };

                return edu;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #endregion

        #region Salary Template 

        #region SalaryTemplate/GetSalaryTemplateByIdAsync

        /// <summary>
        /// GetSalaryTemplateByIdAsync
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="TemplateId"></param>
        /// <returns></returns>
        /// UC_034_AT_01 - get salary template by id
        [SelectMethod(ApiName = "GetSalaryTemplateById", AppName = "hrms", Description = "get salary template by id", ParamName1 = "templateid", UniqueName = "galmelio_hrm_payroll_getsalarytemplatebyid", MethodName = "getsalarytemplatebyid", ModuleName = "payroll", PackageName = "galmelio")]
        public async Task<SelectResponse<List<SalaryTemplate>>> GetSalaryTemplateByIdAsync(SelectRequest srequest, long TemplateId)
        {
            var exp = srequest.Filter();

            // Matches on TemplateId only; no status or active condition is applied to templates.
            exp &= Exp.Eq(SalaryTemplate.Property.TemplateId.ToString(), TemplateId);

            srequest.Filter(exp);

            return await GetListAsync<SalaryTemplate>(srequest);
        }

        #endregion

        #region SalaryTemplate/GetSalaryTemplateItemsByTemplateIdAsync

        public async Task<SelectResponse<List<SalaryTemplateItems>>> GetSalaryTemplateItemsByTemplateIdAsync(SelectRequest srequest, long TemplateId)
        {
            var exp = srequest.Filter();

            // Template items are the SalaryTemplateItems rows sharing the template's TemplateId,
            // again with no status or active condition.
            exp &= Exp.Eq(SalaryTemplateItems.Property.TemplateId.ToString(), TemplateId);

            srequest.Filter(exp);

            return await GetListAsync<SalaryTemplateItems>(srequest);
        }

        #endregion

        #region SalaryTemplate/GetCtcCalculateAsync

        /// <summary>
        /// Fills AmountMonthly and AmountAnnually on each component in place, in list order,
        /// without touching the data store.
        /// </summary>
        public async Task<SelectResponse<List<SalaryComponents>>> GetCtcCalculateAsync(SelectRequest sRequest, decimal Ctc, List<SalaryComponents> salaryTemplates)
        {
            // UC_034_5_AT_01  - Business rules check saved/selected as per the logic
            foreach (var item in salaryTemplates)
            {
                if (item.CalculationTypeId == (int)SalaryComponentCalcType.Percentage) //Percentage
                {
                    // Percentage is taken of the annual CTC and is not rounded. For example, Ctc
                    // 600000 with Amount 40 gives 240000 annual and 20000 monthly, while Amount 7
                    // on Ctc 100000 gives a monthly 583.33… at full decimal precision.
                    decimal annualamount = (Ctc) * (item.Amount / 100);
                    decimal monthlyamount = (annualamount) / 12;

                    // Find returns the first component with this id, which is item itself unless
                    // ids repeat in the list.
                    var obj = salaryTemplates.Find(x => x.SalaryComponentId == item.SalaryComponentId);

                    obj.AmountMonthly = monthlyamount;
                    obj.AmountAnnually = annualamount;

                }
                else if (item.CalculationTypeId == (int)SalaryComponentCalcType.OfBasic) //Component
                {
                    // Find the basic salary obj
                    var basicobj = salaryTemplates.Find(x => x.SettingTypeId == 1 && x.ComponentTypeId == (int)SalaryComponentType.Earning);

                    // Reads the basic component's AmountAnnually as it stands at this point, so
                    // the basic row must come earlier in the list or already hold its annual
                    // amount. If no row has SettingTypeId 1 and the Earning type, basicobj is null
                    // and this line throws NullReferenceException.
                    decimal basicanualamount = basicobj.AmountAnnually;

                    // Example: a basic annual amount of 240000 with Amount 50 gives 120000 annual
                    // and 10000 monthly. Math.Round on decimal rounds to a whole number using
                    // banker's rounding, so 2.5 becomes 2.
                    decimal annualamount = Math.Round((basicanualamount) * (item.Amount / 100));
                    // The monthly figure is derived from the already rounded annual amount, not
                    // from the raw basic amount.
                    decimal monthlyamount = Math.Round((annualamount) / 12);

                    var obj = salaryTemplates.Find(x => x.SalaryComponentId == item.SalaryComponentId);

                    obj.AmountMonthly = monthlyamount;
                    obj.AmountAnnually = annualamount;
                }
                else if (item.CalculationTypeId == (int)SalaryComponentCalcType.Flat) //Flat
                {
                    var obj = salaryTemplates.Find(x => x.SalaryComponentId == item.SalaryComponentId);

                    // A flat Amount is a monthly figure: 1500 gives 1500 monthly and 18000 annual,
                    // both rounded to whole units. Components with any other CalculationTypeId are
                    // left unchanged.
                    obj.AmountAnnually = Math.Round((item.Amount) * 12);
                    obj.AmountMonthly = Math.Round(item.Amount);

                }
            }

            await Task.Delay(0);

            // The response wraps the caller's own list instance, so the caller's objects already
            // carry the new amounts.
            return SelectResponse<List<SalaryComponents>>.CreateSuccessResponse("Success", salaryTemplates);
        }

        #endregion

        #region SalaryTemplate/GetEmployeeSalaryComponentDetailsByEmployeeIdAsync

        /// <summary>
        /// GetEmployeeSalaryComponentDetailsByEmployeeIdAsync
        /// </summary>
        /// <param name="Srequest"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        [SelectMethod(ApiName = "getsalarydetailsbyemployeeid", AppName = "hrms", Description = "getsalarydetailsbyemployeeid", UniqueName = "galmelio_hrm_payroll_getsalarydetailsbyemployeeid", MethodName = "getsalarydetailsbyemployeeid", ModuleName = "payroll", PackageName = "galmelio",
            ParamName1 = "employeeid")]
        public async Task<SelectResponse<List<EmployeeSalaryComponents>>> GetEmployeeSalaryComponentDetailsByEmployeeIdAsync(SelectRequest Srequest, long EmployeeId)
        {
            var exp = Srequest.Filter();

            exp &= Exp.Eq(EmployeeSalaryDetails.Property.EmployeeId.ToString(), EmployeeId);

            Srequest.Filter(exp);

            // Looks up the employee's single salary-details row, then its components by
            // EmployeeSalaryDetailId. The same request, with the filters already set on it, is
            // passed to both calls.
            var info = await GetEmployeeSalaryByEmployeeIdAsync(Srequest, EmployeeId);

            //Get Empsalarycomponents
            if (info.Result == null)
            {
                // Returns null rather than an empty response when the employee has no salary
                // details, so callers must null-check the response itself.
                return null;
            }

            var componentinfo = await GetEmployeeSalaryComponentsByEmpDetailIdAsync(Srequest, info.Result.EmployeeSalaryDetailId);

            return componentinfo;
        }

        #endregion

        #region SalaryComponents/GetEmployeeSalaryComponentsByEmpDetailIdAsync

        /// <summary>
        /// GetEmployeeSalaryComponentsByEmpDetailIdAsync
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="EmployeeDetailId"></param>
        /// <returns></returns>
        public async Task<SelectResponse<List<EmployeeSalaryComponents>>> GetEmployeeSalaryComponentsByEmpDetailIdAsync(SelectRequest srequest, long EmployeeDetailId)
        {
            var exp = srequest.Filter();

            // Components are linked through EmployeeSalaryDetailId, the key of their parent
            // EmployeeSalaryDetails row.
            exp &= Exp.Eq(EmployeeSalaryComponents.Property.EmployeeSalaryDetailId.ToString(), EmployeeDetailId);

            srequest.Filter(exp);

            return await GetListAsync<EmployeeSalaryComponents>(srequest);
        }
        #endregion

        #region EmployeeSalaryDetails/Getlist

        /// <summary>
        /// GetEmployeeSalaryListAsync
        /// </summary>
        /// <param name="srequest"></param>
        /// <returns></returns>
        public async Task<SelectResponse<List<EmployeeSalaryDetails>>> GetEmployeeSalaryListAsync(SelectRequest srequest)
        {
            // Reads the filter and writes it back unchanged, so the list is exactly what the
            // request's own filter selects.
            var exp = srequest.Filter();

            srequest.Filter(exp);

            return await GetListAsync<EmployeeSalaryDetails>(srequest);
        }

        #endregion

        #region EmployeeSalaryDetails/GetEmployeeSalaryByEmployeeIdAsync

        /// <summary>
        /// GetEmployeeSalaryByEmployeeId
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="employeeid"></param>
        /// <returns></returns>
        public async Task<SelectResponse<EmployeeSalaryDetails>> GetEmployeeSalaryByEmployeeIdAsync(SelectRequest srequest, long EmployeeId)
        {
            var exp = srequest.Filter();

            // Unlike GetEmployeeSalaryDetailsByEmployeeIdAsync, no StatusId condition is applied
            // here and a single record is returned.
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.EmployeeId.ToString(), EmployeeId);

            srequest.Filter(exp);

            return await GetSingleAsync<EmployeeSalaryDetails>(srequest);
        }

        #endregion

        #region EmployeeSalaryDetails/GetEmployeeSalaryDetailsByEmployeeIdAsync

        /// <summary>
        /// GetEmployeeSalaryDetailsByEmployeeIdAsync
        /// </summary>
        /// <param name="srequest"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public async Task<SelectResponse<List<EmployeeSalaryDetails>>> GetEmployeeSalaryDetailsByEmployeeIdAsync(SelectRequest srequest, long EmployeeId)
        {
            var exp = srequest.Filter();

            exp &= Exp.Eq(EmployeeSalaryDetails.Property.EmployeeId.ToString(), EmployeeId);


            // Only salary-details rows with StatusId 1 are listed for the employee.
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.StatusId.ToString(), 1);

            srequest.Filter(exp);

            return await GetListAsync<EmployeeSalaryDetails>(srequest);
        }

        #endregion

        #region EmployeeSalaryDetails/DeleteEmployeeSalaryDetailsAsync

        /// <summary>
        /// DeleteEmployeeSalaryDetailsByID
        /// </summary>
        /// <param name="request"></param>
        /// <param name="employeesalarydetailid"></param>
        /// <param name="employeeId"></param>
        /// <returns></returns>
        public async Task<ActionResponse> DeleteEmployeeSalaryDetailsByIDAsync(ActionRequest request, long employeesalarydetailid, long employeeId)

        {
            // Converts the action request into a SelectRequest so the base ExecuteAsync can run
            // raw SQL statements with it.
            var sRequest = SelectRequest.FromRequest(request);

            // Component rows tied to the detail id are deleted before the parent details row, so
            // no component row is left pointing at a removed parent.
            var delete_empSalarycompdata = "delete from galmeliopayroll_employeesalarycomponents where employeesalaryid=" + employeesalarydetailid.ToString();

            var empSalarycomp = await ExecuteAsync(sRequest, delete_empSalarycompdata);

            // The details row is removed only when both the detail id and the employee id match.
            var delete_empdate = "delete From galmeliopayroll_employeesalarydetails where employeesalarydetailid=" + employeesalarydetailid.ToString() + " and employeeid=" + employeeId.ToString();

            var empdata = await ExecuteAsync(sRequest, delete_empdate);

            // The success message is returned once both statements have completed; the values
            // returned by ExecuteAsync are not inspected.
            return ActionResponse.CreateSuccessResponse("EmployeeSalaryDetails Delete Sucessfully");

        }




        #endregion
        #endregion

        #region Payslip

        public async Task<SelectResponse<PayRunEmployee>> GetPayrunEmployeeByEmployeeIdAsync(SelectRequest srequest, long EmployeeId)
        {
            var exp = srequest.Filter();

            // Matches a pay-run employee row by EmployeeId alone and returns a single record, with
            // no pay-run condition added.
            exp &= Exp.Eq(PayRunEmployee.Property.EmployeeId.ToString(), EmployeeId);

            srequest.Filter(exp);

            return await GetSingleAsync<PayRunEmployee>(srequest);
        }
        #endregion
    }
}
