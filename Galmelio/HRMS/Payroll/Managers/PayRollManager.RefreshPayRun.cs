/*
 * Rebuilds and recalculates payroll pay runs. RefreshPayRunAsync loads the pay run and updates
 * revised salaries. It then selects active salary records due by the pay run's end date and passes
 * them to _RefreshPayRunAsync; RefreshTerminatePayRunAsync does the same for one employee's active
 * records. ResetPayRunAsync deletes pay-run employee rows that have salary components and then
 * calls RefreshPayRunAsync. UpdatePayRunEmployeeAsync recomputes one pay-run employee's day
 * counts, loss-of-pay amount and pay totals from attendance, the salary template's basic amount
 * and the stored component rows, then saves them to that row.
 */
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.HRMS.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        [ActionMethod(PackageName = "galmelio",
            MethodName = "refreshpayrunbyid",
            ApiName = "refreshpayrunbyid",
            AppName = "hrms",
            Description = "refreshpayrunbyid",
            ModuleName = "payroll",
            ParamName1 = "payrunid",
            UniqueName = "galmelio_hrm_payroll_refreshpayrunbyid")]
        public async Task<ActionResponse> RefreshPayRunAsync(ActionRequest aRequest, long PayRunId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);

            var payruninfo = await this.GetPayRunByIdAsync(sRequest, PayRunId);

            // Awaited before the salary query below is built, so any rows it changes are read
            // afterwards.
            var updres = await this.UpdateEmployeeReviseSalaryAsync(aRequest, PayRunId);

            // If the pay run is not found, the cutoff falls back to the current time, so every
            // revision effective up to now qualifies.
            DateTime toDate = DateTime.Now;
            if (payruninfo.Result != null)
            {
                toDate = payruninfo.Result.ToDate;
            }

            // The three conditions are ANDed onto the request's existing filter: ref status 3 or
            // 4, revision effective on or before toDate, and status 1.
            Exp exp = sRequest.Filter();
            int[] refids = new int[] { 3, 4 };
            exp &= Exp.In(EmployeeSalaryDetails.Property.RefStatusId.ToString(), refids);
            exp &= Exp.Le(EmployeeSalaryDetails.Property.ReviseSalaryEffectiveFrom.ToString(), toDate);
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.StatusId.ToString(), 1);
            sRequest.Filter(exp);
            var empInfo = await this.GetEmployeeSalaryListAsync(sRequest);
            return await this._RefreshPayRunAsync(aRequest, PayRunId, empInfo);
        }

        public async Task<PayGroup> GetPayGroupByID(SelectRequest srequest, long PayGroupId)
        {
            Exp exp = srequest.Filter();
            // Plain assignment replaces the request's filter instead of extending it, so only the
            // pay group id condition is applied.
            exp = Exp.Eq(PayGroup.Property.PayGroupId.ToString(), PayGroupId);
            srequest.Filter(exp);
            var payGroupInfo = await this.GetSingleAsync<PayGroup>(srequest);
            return payGroupInfo.Result;
        }

        [ActionMethod(PackageName = "galmelio",
            MethodName = "resetpayrunbyid",
            ApiName = "resetpayrunbyid",
            AppName = "hrms",
            Description = "resetpayrunbyid",
            ModuleName = "payroll",
            ParamName1 = "payrunid",
            UniqueName = "galmelio_hrm_payroll_resetpayrunbyid")]
        public async Task<ActionResponse> ResetPayRunAsync(ActionRequest aRequest, long PayRunId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
            //delete the payrun employees having salary components for that payrun
            string deletequery = "DELETE FROM galmeliopayroll_payrunemployees USING galmeliopayroll_payrunemployeesalarycomponents WHERE galmeliopayroll_payrunemployees.payrunemployeeid = galmeliopayroll_payrunemployeesalarycomponents.payrunemployeeid and galmeliopayroll_payrunemployees.payrunid =" + PayRunId.ToString();
            int empSalarycomp = await this.ExecuteAsync(sRequest, deletequery, null);

            // Rebuilds the run after the delete; the refresh's own response is not checked, and
            // success is returned regardless.
            await this.RefreshPayRunAsync(aRequest, PayRunId);
            return ActionResponse.CreateSuccessResponse("success");

        }

        /// <summary>
        /// Unlike RefreshPayRunAsync, no ref status or effective-date condition is added: every
        /// active salary record of the employee is passed to the refresh.
        /// </summary>
        public async Task<ActionResponse> RefreshTerminatePayRunAsync(ActionRequest aRequest, long PayRunId, long EmployeeId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);

            Exp exp = sRequest.Filter();
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.EmployeeId.ToString(), EmployeeId);
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.StatusId.ToString(), 1);
            sRequest.Filter(exp);

            var empInfo = await this.GetEmployeeSalaryListAsync(sRequest);
            return await this._RefreshPayRunAsync(aRequest, PayRunId, empInfo);
        }

        public async Task<ActionResponse> UpdatePayRunEmployeeAsync(ActionRequest aRequest, long PayRunEmployeeId)
        {

            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
            // These placeholders are replaced with new instances before the save, so their initial
            // values are never used.
            EntityOptions options = new EntityOptions();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            IAttendenceManager attendanceManager = DependencyConfig.Resolve<IAttendenceManager>();

            var payrunemployeeinfo = await this.GetPayrunEmployeeAsync(sRequest, PayRunEmployeeId);

            if (payrunemployeeinfo.Result != null)
            {
                var attendance = await attendanceManager.GetAttendanceForEmployeeAsync(sRequest, payrunemployeeinfo.Result.EmployeeId, payrunemployeeinfo.Result.FromDate, payrunemployeeinfo.Result.ToDate);
                decimal annualCTC = 0;

                //monthly
                decimal lopDays = 0;
                decimal workingDays = 0;
                decimal presentDays = 0;
                decimal lopAmount = 0;

                // With no attendance row all counts stay 0, so presentDays is 0 and the method
                // returns success without saving anything.
                if (attendance.Result.Rows.Count != 0)
                {
                    // Only the first attendance row is read; its three columns must be convertible
                    // to decimal.
                    workingDays = Convert.ToDecimal(attendance.Result.Rows[0]["totalworkingdays"]);
                    presentDays = Convert.ToDecimal(attendance.Result.Rows[0]["presentdays"]);
                    lopDays = Convert.ToDecimal(attendance.Result.Rows[0]["lopdays"]);
                    decimal payableDays = presentDays;
                }

                if (presentDays > 0)
                {

                    Exp exp = sRequest.Filter();
                    exp &= Exp.Eq(EmployeeSalaryDetails.Property.StatusId.ToString(), 1);
                    sRequest.Filter(exp);
                    // The status 1 condition is added to the shared request filter before the
                    // employee's salary record is fetched.
                    var empsalaryinfo = await this.GetEmployeeSalaryByEmployeeIdAsync(sRequest, payrunemployeeinfo.Result.EmployeeId);
                    if (empsalaryinfo.Result != null)
                    {
                        annualCTC = empsalaryinfo.Result.AnnualCTC;
                    }

                    // Monthly gross is annual CTC over 12 at two decimals, e.g. 600000 gives
                    // 50000.00; with no salary record it is 0.
                    decimal grossPay = Math.Round((annualCTC / 12), 2);

                    //LOP amount
                    string getActualBasic = "select sti.amountmonthly from galmeliopayroll_salarytemplate st inner join galmeliopayroll_salarytemplateitems sti on st.templateid = sti.templateid " +
                                            "where st.templateid =@templateid and sti.salarycomponentid = ( " +
                                            "select salarycomponentid from galmeliopayroll_salarycomponents where componenttypeid = 1 and earningtypeid = 1" +
                                            " )";
                    List<Parameter> param = new List<Parameter>();
                    // The employee's salary template selects which template row supplies the
                    // monthly basic amount used for loss of pay.
                    param.Add(new Parameter("templateid", empsalaryinfo.Result.SalarytemplateId));
                    var dt = await this.GetDataTableAsync(sRequest, getActualBasic, param);

                    if (dt.Rows.Count > 0)
                    {
                        // Per-day rate is basic over working days, e.g. 30000 / 30 = 1000.00, and
                        // 2 LOP days give 2000.00. A workingDays of 0 makes the decimal division
                        // throw DivideByZeroException.
                        decimal actualBasicSal = Convert.ToDecimal(dt.Rows[0]["amountmonthly"]);
                        decimal perDay = Math.Round(actualBasicSal / workingDays, 2);
                        lopAmount = Math.Round(perDay * lopDays, 2);
                    }
                    // Each total below sums Amount over the stored components matching a type id,
                    // and for type 2 a setting type id; a combination with no rows sums to 0.
                    var cmpList = await this.GetPayRunEmployeeSalaryComponentsAsync(sRequest, PayRunEmployeeId);
                    var earnings = cmpList.Result.Where(x => x.ComponentTypeId == 1).Sum(x => x.Amount);
                    var deductions = cmpList.Result.Where(x => x.ComponentTypeId == 3).Sum(x => x.Amount);

                    var pretaxdeductions = cmpList.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 0).Sum(x => x.Amount);

                    var professionalTax = cmpList.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).Sum(x => x.Amount);
                    var tdsAmount = cmpList.Result.Where(x => x.ComponentTypeId == 7).Sum(x => x.Amount);
                    var providentFund = cmpList.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).Sum(x => x.Amount);
                    var esiAmount = cmpList.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 2).Sum(x => x.Amount);
                    // FirstOrDefault returns null when no component has type 1 and setting 1, and
                    // reading Amount then throws NullReferenceException.
                    var basic = cmpList.Result.Where(x => x.ComponentTypeId == 1 && x.SettingTypeId == 1).FirstOrDefault().Amount;
                    //Provident Fund
                    var epfinfo = await this.GetEPFDetailsAsync(sRequest, payrunemployeeinfo.Result.EmployeeId, basic);
                    decimal epfamount = 0;
                    if (epfinfo.Result != null)
                    {
                        epfamount = epfinfo.Result.Amount;
                    }
                    //Tax to be Deducted
                    decimal taxes = professionalTax + tdsAmount;
                    //Total Reimbursements
                    var reimbursements = cmpList.Result.Where(x => x.ComponentTypeId == 4).Sum(x => x.Amount);
                    //Net Salary
                    decimal netPay = Math.Round((earnings + reimbursements) - (deductions + taxes + epfamount + esiAmount + pretaxdeductions));

                    // get payslip template
                    ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();

                    // The first payslip template found is stored on the row; with none, templateid
                    // is saved as 0.
                    var templateInfo = await templateManager.GetTemplatesAsync(sRequest, "Galmelio_Extension_Hrms_Payroll_TemplateProvider_PaySlip");
                    long templateId = 0;
                    if (templateInfo != null && templateInfo.Result.Count > 0)
                    {
                        templateId = templateInfo.Result.FirstOrDefault().TemplateId;
                    }
                    //update the existing details in payrunemployee
                    options = new EntityOptions()
                    {
                        IsIdentity = true,
                        IsNewEntity = false,
                        TableName = "galmeliopayroll_payrunemployees",
                        PkColumn = "payrunemployeeid",
                        IsExcludeFromAudit = false,
                        Id = PayRunEmployeeId
                    };
                    parameters = new Dictionary<string, object>();
                    // Gross pay is rounded a second time here to a whole number, while lopamount
                    // keeps the two decimals it was computed with.
                    parameters.Add("grosspay", Math.Round(grossPay));
                    parameters.Add("netpay", netPay);
                    parameters.Add("actualpayable_days", workingDays);
                    parameters.Add("payable_days", presentDays);
                    parameters.Add("lop_days", lopDays);

                    parameters.Add("deductions", Math.Round(deductions));
                    parameters.Add("benefits", epfamount);
                    parameters.Add("taxes", Math.Round(taxes));
                    parameters.Add("reimbursements", Math.Round(reimbursements));
                    parameters.Add("templateid", templateId);
                    parameters.Add("lopamount", lopAmount);

                    // The save response is not inspected; the method reports success either way.
                    var response = await _repository.SaveAsync(aRequest, options, parameters);

                }


            }
            // Success is also returned when the pay-run employee is not found or has no present
            // days, in which case nothing was changed.
            return ActionResponse.CreateSuccessResponse("success");
        }


    }
}
