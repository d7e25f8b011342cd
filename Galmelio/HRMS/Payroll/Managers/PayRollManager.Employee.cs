/*
 * Builds the per-employee records of a pay run from the supplied salary details, attendance and
 * statutory component lookups, all inside one request transaction. The pay run is loaded first,
 * and its pay group narrows the employee list. Each employee with present days gets a pay-run
 * employee row. Its salary components are then adjusted (basic prorated, EPF, PT and TDS amounts
 * filled or added), saved as pay-run component rows, and the employee row is updated. Any failed
 * save rolls back and returns an error; otherwise the transaction is committed only if this method
 * opened it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.HRMS.Managers;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Hrms.Payroll.Entities;
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using FilterExp = Unibase.Data.Expressions.Exp;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        /// <summary>
        /// Returns an error response when no salary details are passed or the pay run is missing,
        /// and a success response after all eligible employees are processed.
        /// </summary>
        public async Task<ActionResponse> _RefreshPayRunAsync(ActionRequest aRequest, long PayRunId, SelectResponse<List<EmployeeSalaryDetails>> empInfo)
        {
            // The select request built here is reused for every lookup below, and the filters
            // added later are combined onto it.
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);

            if (empInfo == null)
            {
                return ActionResponse.CreateErrorResponse("401", "please configure salary for atleast one employee");
            }

            //Get Pay run info
            var payRunInfo = await this.GetPayRunByIdAsync(sRequest, PayRunId);

            if(payRunInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("401", "Pay run not found");
            }

            // create employee payrun record

            var attendanceManager = DependencyConfig.Resolve<IAttendenceManager>();

            var appManager = DependencyConfig.Resolve<IAppManager>();
            var appuniqueid = "Galmelio_Extension_HRMs_PayRun_App_PayRun";
            var appinfo = await appManager.GetInstalledAppAsync(sRequest, appuniqueid);
            // When the app is not installed, the pay-run employee rows are saved with
            // InstalledAppId 0.
            var installedAppId = appinfo.Result == null ? 0 : appinfo.Result.InstalledAppId;

            // A non-zero PayGroupId loads the pay group and keeps only employees whose
            // DesignationId appears in its pipe-separated Designations list, each piece parsed as
            // a long; for example "3|7" keeps designations 3 and 7. A zero PayGroupId keeps every
            // supplied employee.
            List<EmployeeSalaryDetails> paygroupEmpInfo = payRunInfo.Result.PayGroupId != 0 ? await GetPayGroupByID(sRequest,payRunInfo.Result.PayGroupId).ContinueWith(t => empInfo.Result.Where(emp => t.Result.Designations.Split('|').Select(id => long.Parse(id)).Contains(emp.DesignationId)).ToList()) : empInfo.Result;

            var options = new EntityOptions();

            Dictionary<String, Object> parameters = new Dictionary<string, object>();

            // All saves use aRequest, so they join this transaction; a rollback on any failure
            // undoes rows already saved for earlier employees.
            using (var requestTrans = await aRequest.BeginTransactionAsync())
            {
                for (int i = 0; i < paygroupEmpInfo.Count; i++)
                {
                    var payableDays = default(decimal);
                    var workingDays = default(decimal);
                    var presentDays = default(decimal);

                    var item = paygroupEmpInfo[i];

                    var annualctc = item.AnnualCTC;

                    // For example, an AnnualCTC of 600000 gives 50000.00.
                    decimal grossPay = Math.Round((item.AnnualCTC / 12), 2);

                    var attendance = await attendanceManager.GetAttendanceForEmployeeAsync(sRequest, item.EmployeeId,
                                                                        payRunInfo.Result.FromDate, payRunInfo.Result.ToDate);
                    // With no attendance rows, all day counts stay 0, so the presentDays check
                    // below skips the employee.
                    if (attendance.Result.Rows.Count != 0)
                    {
                        workingDays = Convert.ToDecimal(attendance.Result.Rows[0]["totalworkingdays"]);
                        presentDays = Convert.ToDecimal(attendance.Result.Rows[0]["presentdays"]);
                        var lopDays = Convert.ToDecimal(attendance.Result.Rows[0]["lopdays"]);
                        payableDays = presentDays;
                    }
                    // Only employees with at least one present day get pay-run records.
                    if (presentDays > 0)
                    {
                        var entity = new PayrunEmployeeEntity();

                        // Adds an EmployeeId equality condition to the shared request's filter,
                        // which narrows the existing-record lookup to this employee.
                        sRequest.Filter(sRequest.Filter()
                                       & FilterExp.Eq(PayRunEmployee.Property.EmployeeId.ToString(), item.EmployeeId));

                        var payrunemployee = await GetPayrunEmployeeByPayrunIdAsync(sRequest, PayRunId);

                        // An employee who already has a record in this pay run is skipped, so
                        // running the refresh again does not create duplicate rows.
                        if (payrunemployee.Result != null)
                        {
                            continue;
                        }

                        entity.__IsNewEntity = true;
                        entity.__Id = 0;
                        entity.FromDate = payRunInfo.Result.FromDate;
                        entity.ToDate = payRunInfo.Result.ToDate;
                        // New rows start with status 1 and IsPayment false, and they get a fresh
                        // version GUID.
                        entity.PayRunStatusId = 1;
                        entity.PayRunId = PayRunId;
                        entity.EmployeeId = item.EmployeeId;
                        entity.versionguid = Guid.NewGuid().ToString();
                        entity.InstalledAppId = installedAppId;
                        entity.IsPayment = false;
                        var result1 = await _repository.SaveAsync(aRequest, entity);

                        // A returned id of 0 counts as a failed save; the transaction is rolled
                        // back only when it was started here, which leaves a caller's transaction
                        // for the caller to handle.
                        if (result1.Result.__Id == 0)
                        {
                            if (requestTrans.StartedLocal)
                                await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse("417", "Failed in saving of Payrun employee");
                        }

                        List<SalaryComponents> _salarycomponents = new List<SalaryComponents>();

                        //salray componoents

                        var info = await GetEmployeeSalaryComponentsByEmpDetailIdAsync(sRequest, item.EmployeeSalaryDetailId);

                        // Without salary components the employee row stays saved, but no
                        // components are added for it.
                        if (info.Result == null)
                        {
                            continue;
                        }

                        var epfinfo = info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).FirstOrDefault();

                        var basicinfo = info.Result.Where(x => x.ComponentTypeId == 1 && x.SettingTypeId == 1).FirstOrDefault();
                        var basic = basicinfo.AmountMonthly;

                        // The monthly basic is prorated by days: 27 present days of 30 working
                        // days on a basic of 20000 gives 0.9 × 20000 = 18000.00.
                        var netbasic = payableDays == 0 ? basic : Math.Round((payableDays / workingDays) * basic, 2);

                        // Writes the prorated basic back into the component list so that it is the
                        // amount saved. This must happen before the EPF lookup, which is computed
                        // from netbasic.
                        info.Result.Where(x => x.ComponentTypeId == 1 && x.SettingTypeId == 1).FirstOrDefault().AmountMonthly = netbasic;

                        var epfComponent = await GetEPFDetailsAsync(sRequest, item.EmployeeId, netbasic);

                        // If the employee has no component of type 2 and setting type 1, the
                        // looked-up EPF component is queued to be added. Otherwise the existing
                        // entry is updated, with its annual amount set to twelve times the monthly
                        // one.
                        if (epfinfo == null)
                        {
                            if (epfComponent.Result != null)
                            {
                                _salarycomponents.Add(epfComponent.Result);
                            }
                        }
                        else
                        {
                            if (epfComponent.Result != null)
                            {
                                info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).FirstOrDefault().Amount = epfComponent.Result.Amount;
                                info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).FirstOrDefault().AmountMonthly = epfComponent.Result.Amount;
                                info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).FirstOrDefault().AmountAnnually = epfComponent.Result.Amount * 12;
                            }

                        }

                        var esiinfo = info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 2).FirstOrDefault();

                        // Professional tax is looked up from the full AnnualCTC, not from prorated
                        // pay.
                        var ptComponent = await GetProfessionalTaxDetailsAsync(sRequest, item.EmployeeId, item.AnnualCTC);

                        var ptinfo = info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).FirstOrDefault();

                        // Handled the same way as EPF, using the component of type 2 and setting
                        // type 3.
                        if (ptinfo == null)
                        {
                            if (ptComponent.Result != null)
                            {
                                _salarycomponents.Add(ptComponent.Result);
                                var professionalTax = ptComponent.Result.Amount;
                            }
                        }
                        else
                        {
                            if (ptComponent.Result != null)
                            {
                                info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).FirstOrDefault().Amount = ptComponent.Result.Amount;
                                info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).FirstOrDefault().AmountMonthly = ptComponent.Result.Amount;
                                info.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).FirstOrDefault().AmountAnnually = ptComponent.Result.Amount * 12;
                            }

                        }

                        var tdsinfo = info.Result.Where(x => x.ComponentTypeId == 7).FirstOrDefault();

                        // With no component of type 7, the looked-up income-tax component is
                        // queued to be added as returned.
                        if (tdsinfo == null)
                        {
                            var tdsComponent = await GetIncomeTaxDetailsAsync(sRequest, item.EmployeeId);
                            if (tdsComponent != null)
                            {
                                if (tdsComponent.Result != null)
                                {
                                    _salarycomponents.Add(tdsComponent.Result);
                                    var tdsAmount = tdsComponent.Result.Amount;

                                    if (tdsAmount > 0)
                                        tdsAmount = Math.Round(tdsAmount);
                                }

                            }
                        }
                        else
                        {
                            // An existing type 7 component is filled in only when both its monthly
                            // and annual amounts are zero. Math.Round with no digit count rounds
                            // to a whole number, with halves going to even: 1234.56 gives 1235
                            // monthly and 14820 annually, and 1234.5 gives 1234.
                            if (tdsinfo.AmountMonthly == 0 && tdsinfo.AmountAnnually == 0)
                            {
                                var tdsComponent = await GetIncomeTaxDetailsAsync(sRequest, item.EmployeeId);

                                if (tdsComponent.Result != null)
                                {
                                    var tdsAmount = Math.Round(tdsComponent.Result.Amount);

                                    info.Result.Where(x => x.ComponentTypeId == 7).FirstOrDefault().AmountMonthly = tdsAmount;
                                    info.Result.Where(x => x.ComponentTypeId == 7).FirstOrDefault().AmountAnnually = tdsAmount * 12;
                                }

                            }
                        }

                        //Update salary componets to employee

                        var existingComponents = info.Result;

                        // Queued components are appended with only their id and monthly amount, so
                        // their other fields keep default values, including SalaryComponentTypeId.
                        for (int j = 0; j < _salarycomponents.Count; j++)
                        {
                            existingComponents.Add(new EmployeeSalaryComponents
                            {
                                SalaryComponentId = _salarycomponents[j].SalaryComponentId,
                                AmountMonthly = _salarycomponents[j].Amount,
                            });
                        }

                        // Saves one pay-run component row per component, using the monthly amount
                        // as both Amount and BaseAmount.
                        for (int j = 0; j < existingComponents.Count; j++)
                        {
                            var data = existingComponents[j];

                            // Each iteration adds this component's SalaryComponentId to the shared
                            // filter before the lookup of existing pay-run components for this
                            // employee row.
                            sRequest.Filter(sRequest.Filter()
                                                               & FilterExp.Eq(PayRunEmployeeSalaryComponents.Property.SalaryComponentId.ToString(), data.SalaryComponentId));


                            var payrunscentity = new PayrunEmployeeSalaryComponentEntity { __Id = 0 };
                            payrunscentity.__IsNewEntity = true;
                            payrunscentity.PayRunEmployeeId = result1.Result.__Id;
                            payrunscentity.SalaryComponentId = data.SalaryComponentId;
                            payrunscentity.Amount = data.AmountMonthly;
                            payrunscentity.BaseAmount = data.AmountMonthly;
                            payrunscentity.SalaryComponentTypeId = data.SalaryComponentTypeId;

                            var payrunempsalrycamponetinfo = await GetPayRunEmployeeSalaryComponentsAsync(sRequest, result1.Result.__Id);

                            // When the lookup finds rows, the entity takes the first row's id and
                            // is saved as an update instead of an insert.
                            if (payrunempsalrycamponetinfo.Result == null || payrunempsalrycamponetinfo.Result.Count == 0)
                            {
                                //create
                            }
                            else
                            {
                                payrunscentity.__Id = payrunempsalrycamponetinfo.Result.FirstOrDefault().PayRunEmpSalaryComponentId;
                                payrunscentity.__IsNewEntity = false;
                            }

                            var result = await _repository.SaveAsync(aRequest, payrunscentity);

                            // Uses the same zero-id failure rule and local-only rollback as the
                            // employee save.
                            if (result.Result.__Id == 0)
                            {
                                if (requestTrans.StartedLocal)
                                    await aRequest.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse("417", "Failed in saving of Payrun employee salary components");
                            }
                        }

                        // Called once per employee after all of that employee's component rows are
                        // saved.
                        await UpdatePayRunEmployeeAsync(aRequest, result1.Result.__Id);
                    }
                }

                // Commit happens only after every employee has been processed, and only when this
                // method started the transaction.
                if (requestTrans.StartedLocal)
                    await aRequest.CommitTransactionAsync();
            }
            return ActionResponse.CreateSuccessResponse("success");
        }
    }
}
