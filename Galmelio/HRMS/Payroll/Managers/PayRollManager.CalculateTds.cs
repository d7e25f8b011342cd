/*
 * Works out yearly tax for an employee under two regimes and handles pay-run lookups and a pay-run
 * stage change. CalculateTDSAsync reduces AnnualCTC by EPF shares, professional tax and a fixed
 * deduction, splits the rest into equal-width bands taxed at rising rates, then adds surcharge and
 * cess. The lookup methods each AND one equality condition onto the caller's existing filter and
 * fetch one record or a list. UpdatePayRunStatusAsync reuses GetPayRunByIdAsync to read the pay
 * run's current stage and version before resetting an employee row and moving the pay run to the
 * "approval" stage of its installed app.
 */
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Infos.TDS;
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Constants;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        public async Task<SelectResponse<TdsRegime>> CalculateTDSAsync(SelectRequest sRequest, long EmployeeId, bool IsNewTaxRegime, decimal AnnualCTC)
        {
            // Width of every band in the loop below; IsNewTaxRegime only picks this width, and
            // both the old and new totals are then computed with it.
            decimal slabAmount;
            if (IsNewTaxRegime == false)
            {
                slabAmount = 250000;
            }
            else
            {
                slabAmount = 300000;
            }
            decimal minCtcForTds = 700000;
            // Below 700000 no tax is computed: the call still succeeds, but with a null result and
            // a count of 0.
            if (AnnualCTC < minCtcForTds)
            {
                return SelectResponse<TdsRegime>.CreateSuccessResponse("Success", null, 0);
            }
            // old_ and new_ variables hold the tax for the same band under the two rate schedules;
            // any band not reached stays 0.
            decimal old_slab_1 = 0, new_slab_1 = 0, old_slab_2 = 0, new_slab_2 = 0, old_slab_3 = 0, new_slab_3 = 0, old_slab_4 = 0, new_slab_4 = 0, old_slab_5 = 0, new_slab_5 = 0, old_slab_6 = 0, new_slab_6 = 0, slab_7 = 0;
            decimal oldabc = 0, newabc = 0;
            decimal pfEmployeeShare = 0, pfEmployerShare = 0, professionalTax = 0;
            decimal standardDedcution = 50000;
            var epfComponent = await _GetEPFCalculationAsync(sRequest, AnnualCTC);
            var ptComponent = await GetPTCalculationAsync(sRequest, AnnualCTC);
            // EPF shares are used only when a result came back; otherwise they stay 0.
            if (epfComponent.Result != null)
            {
                pfEmployeeShare = epfComponent.Result.EmployeeShare;
                pfEmployerShare = epfComponent.Result.EmployerShare;
            }
            // Professional tax is taken on any status other than Failure, so a non-failed response
            // supplies the value as-is.
            if (ptComponent.Status != ResponseStatus.Failure)
            {
                professionalTax = ptComponent.Result;
            }

            // EPF shares and professional tax are scaled by 12, so they are treated as monthly
            // figures; the remainder is rounded to a whole amount before banding.
            decimal taxableAmount = decimal.Round(AnnualCTC - ((pfEmployeeShare + pfEmployerShare) * 12 + (professionalTax * 12) + standardDedcution), 0);
            decimal breakAmount = taxableAmount;
            // Every path through the body ends in a break, so it runs at most once. Each step
            // subtracts slabAmount and taxes the band just removed: the full band if taxableAmount
            // stayed non-negative, or only the leftover held in breakAmount if it went negative.
            // The first band is untaxed. Example with slabAmount 250000 and taxableAmount 900000:
            // 650000 left (free), 400000 left (slab_1 12500 both), 150000 left (old_slab_2 50000,
            // new_slab_2 25000), then -100000 so slab_3 taxes the 150000 leftover (30000 old,
            // 22500 new).
            while (breakAmount > 0)
            {
                // The first band carries no tax; if the amount fits inside it, nothing is charged.
                taxableAmount -= slabAmount;
                breakAmount = taxableAmount;
                // A remainder of exactly 0 does not stop here; the next band then sees a negative
                // balance and taxes the 0 leftover, adding nothing.
                if (breakAmount < 0)
                {
                    break;
                }
                taxableAmount -= slabAmount;
                if (taxableAmount < 0)
                {
                    old_slab_1 = breakAmount * 5 / 100;
                    new_slab_1 = old_slab_1;
                }
                else
                {
                    old_slab_1 = slabAmount * 5 / 100;
                    new_slab_1 = old_slab_1;
                }
                breakAmount = taxableAmount;
                if (breakAmount < 0)
                {
                    break;
                }
                taxableAmount -= slabAmount;
                if (taxableAmount < 0)
                {
                    old_slab_2 = breakAmount * 20 / 100;
                    new_slab_2 = breakAmount * 10 / 100;
                }
                else
                {
                    old_slab_2 = slabAmount * 20 / 100;
                    new_slab_2 = slabAmount * 10 / 100;
                }
                breakAmount = taxableAmount;
                if (breakAmount < 0)
                {
                    break;
                }
                taxableAmount -= slabAmount;
                if (taxableAmount < 0)
                {
                    old_slab_3 = breakAmount * 20 / 100;
                    new_slab_3 = breakAmount * 15 / 100;
                }
                else
                {
                    old_slab_3 = slabAmount * 20 / 100;
                    new_slab_3 = slabAmount * 15 / 100;
                }
                breakAmount = taxableAmount;
                if (breakAmount < 0)
                {
                    break;
                }
                // No band is subtracted at this step, so old_slab_4 takes 30% of everything still
                // left, while new_slab_4 is a fixed 20% of one band.
                taxableAmount = taxableAmount;
                if (taxableAmount < 0)
                {
                    old_slab_4 = breakAmount * 30 / 100;
                    new_slab_4 = breakAmount * 30 / 100;
                }
                else
                {
                    old_slab_4 = taxableAmount * 30 / 100;
                    new_slab_4 = slabAmount * 20 / 100;
                    oldabc = -1;
                }
                if (IsNewTaxRegime == false)
                {
                    breakAmount = oldabc;
                }
                else
                {
                    breakAmount = newabc;
                }
                // oldabc was set to -1 just above, so this assignment overrides the regime choice
                // and the loop breaks here.
                breakAmount = oldabc;
                if (breakAmount < 0)
                {
                    break;

                }
                taxableAmount -= slabAmount;
                if (taxableAmount < 0)
                {
                    new_slab_5 = breakAmount * 25 / 100;
                }
                else
                {
                    new_slab_5 = slabAmount * 25 / 100;
                }
                breakAmount = taxableAmount;
                if (breakAmount < 0)
                {
                    break;
                }
                taxableAmount -= slabAmount;
                if (taxableAmount < 0)
                {
                    new_slab_6 = old_slab_6;
                }
                else
                {
                    new_slab_6 = old_slab_6;
                    newabc = -1;
                }
                breakAmount = taxableAmount;
                breakAmount = newabc;
                if (breakAmount < 0)
                {
                    break;
                }
                slab_7 = taxableAmount * 30 / 100;

            }
            // decimal.Round with no mode rounds to the nearest whole number using banker's
            // rounding, so .5 goes to the even neighbour. Continuing the example: old total 92500,
            // new total 60000.
            decimal oldTaxRegime_Amount = decimal.Round(old_slab_1 + old_slab_2 + old_slab_3 + old_slab_4 + old_slab_5 + old_slab_6 + slab_7);
            decimal newTaxRegime_Amount = decimal.Round(new_slab_1 + new_slab_2 + new_slab_3 + new_slab_4 + new_slab_5 + new_slab_6 + slab_7);
            decimal cessOnOldTaxAmount, cessOnNewTaxAmount;
            // Above 5000000 a 10% surcharge is added first and the 4% cess is charged on tax plus
            // surcharge; e.g. tax 100000 gives surcharge 10000, cess 4400, total 114400.
            if (AnnualCTC > 5000000)
            {
                decimal oldsurCharge = decimal.Round(oldTaxRegime_Amount * 10 / 100);
                decimal newsurCharge = decimal.Round(newTaxRegime_Amount * 10 / 100);
                decimal _OldSurCharge = oldTaxRegime_Amount + oldsurCharge, _NewSurCharge = newTaxRegime_Amount + newsurCharge;
                cessOnOldTaxAmount = decimal.Round(_OldSurCharge * 4 / 100);
                cessOnNewTaxAmount = decimal.Round(_NewSurCharge * 4 / 100);
                oldTaxRegime_Amount = oldTaxRegime_Amount + oldsurCharge + cessOnOldTaxAmount;
                newTaxRegime_Amount = newTaxRegime_Amount + newsurCharge + cessOnNewTaxAmount;
            }
            else
            {
                // Only the 4% cess is added here; for the example 92500 becomes 96200 and 60000
                // becomes 62400.
                cessOnOldTaxAmount = decimal.Round(oldTaxRegime_Amount * 4 / 100);
                cessOnNewTaxAmount = decimal.Round(newTaxRegime_Amount * 4 / 100);
                oldTaxRegime_Amount += cessOnOldTaxAmount;
                newTaxRegime_Amount += cessOnNewTaxAmount;
            }

            // Both regime amounts are always returned together, whichever IsNewTaxRegime was
            // passed.
            TdsRegime tdsRegime = new TdsRegime()
            {
                Employeeid = EmployeeId,
                OldTaxRegime_Amount = oldTaxRegime_Amount,
                NewTaxRegime_Amount = newTaxRegime_Amount
            };
            return SelectResponse<TdsRegime>.CreateSuccessResponse("Success", tdsRegime, 1);
        }
        public async Task<SelectResponse<PayRun>> GetPayRunByIdAsync(SelectRequest srequest, long PayRunId)
        {
            // The id condition is ANDed onto any filter already on srequest, and srequest itself
            // is updated, so a caller reusing this request carries the PayRunId condition forward.
            var exp = srequest.Filter();
            exp &= Exp.Eq(PayRun.Property.PayRunId.ToString(), PayRunId);
            srequest.Filter(exp);
            return await GetSingleAsync<PayRun>(srequest);
        }
        [SelectMethod(ApiName = "getpayrunemployeesalarycomponentsbypayrunemployeeid", AppName = "hrms", Description = "getpayrunemployeesalarycomponentsbypayrunemployeeid", UniqueName = "galmelio_hrm_payroll_getpayrunemployeesalarycomponentsbypayrunemployeeid", MethodName = "getpayrunemployeesalarycomponentsbypayrunemployeeid", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "payrunemployeeid")]
        public async Task<SelectResponse<List<PayRunEmployeeSalaryComponents>>> GetPayRunEmployeeSalaryComponentsAsync(SelectRequest srequest, long PayRunEmployeeId)
        {
            // Same filter-and-fetch pattern, returning every salary component row for the pay-run
            // employee rather than a single record.
            var exp = srequest.Filter();
            exp &= Exp.Eq(PayRunEmployeeSalaryComponents.Property.PayRunEmployeeId.ToString(), PayRunEmployeeId);
            srequest.Filter(exp);
            return await GetListAsync<PayRunEmployeeSalaryComponents>(srequest);
        }
        [SelectMethod(ApiName = "getpayrunupdateemployeedetails", AppName = "hrms", Description = "getpayrunupdateemployeedetails", UniqueName = "galmelio_hrm_payroll_getpayrunupdateemployeedetails", MethodName = "getpayrunupdateemployeedetails", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "payrunemployeeid", ParamName2 = "isactive")]
        public async Task<SelectResponse<List<SalaryComponents>>> getUpdatePayrunEmployeeDetailsAsync(SelectRequest srequest, long payrunEmployeeId, bool isActive)
        {
            // Delegates entirely to GetEarningsAndDeductionsAsync, passing the id and active flag
            // through unchanged.
            return await GetEarningsAndDeductionsAsync(srequest, payrunEmployeeId, isActive);
        }
        [SelectMethod(ApiName = "getpayrunemployeedetails", AppName = "hrms", Description = "getpayrunemployeedetails", UniqueName = "galmelio_hrm_payroll_getpayrunemployeedetails", MethodName = "getpayrunemployeedetails", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "payrunemployeeid")]
        public async Task<SelectResponse<EmployeeSalaryDetails>> GetPayrunEmployeeDetailsAsync(SelectRequest srequest, long payrunemployeeid)
        {
            // The passed id is matched against the EmployeeId column.
            var exp = srequest.Filter();
            exp &= Exp.Eq(EmployeeSalaryDetails.Property.EmployeeId.ToString(), payrunemployeeid);
            srequest.Filter(exp);
            return await GetSingleAsync<EmployeeSalaryDetails>(srequest);
        }
        [SelectMethod(ApiName = "getpayrunemployee", AppName = "hrms", Description = "getpayrunemployee", UniqueName = "galmelio_hrm_payroll_getpayrunemployee", MethodName = "getpayrunemployee", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "payrunemployeeid")]
        public async Task<SelectResponse<PayRunEmployee>> GetPayrunEmployeeAsync(SelectRequest request, long payrunemployeeid)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(PayRunEmployee.Property.PayRunEmployeeId.ToString(), payrunemployeeid);
            request.Filter(exp);
            return await GetSingleAsync<PayRunEmployee>(request);
        }
        public async Task<SelectResponse<PayRunEmployee>> GetPayrunEmployeeByPayrunIdAsync(SelectRequest request, long payrunid)
        {
            // Looks up by pay run instead of by employee row, and returns a single record.
            var exp = request.Filter();
            exp &= Exp.Eq(PayRunEmployee.Property.PayRunId.ToString(), payrunid);
            request.Filter(exp);
            return await GetSingleAsync<PayRunEmployee>(request);
        }
        [ActionMethod(ApiName = "updatepayrunstatus", AppName = "hrms", Description = "updatepayrunstatus", UniqueName = "galmelio_hrm_payroll_updatepayrunstatus", MethodName = "updatepayrunstatus", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "payrunemployeeid", ParamName2 = "payrunstatusid", ParamName3 = "payrunid")]
        public async Task<ActionResponse> UpdatePayRunStatusAsync(ActionRequest request, long payrunemployeeid, int payrunstatusid, long payrunid)
        {
            // One SelectRequest built from the action request serves every lookup below, so
            // filters added by earlier calls stay on it for later ones.
            var srequest = SelectRequest.FromRequest(request);
            var connection = GetConnection(request);
            // If the pay run is not found, the stage change below goes ahead with old stage 0 and
            // an empty version guid.
            var oldStageId = 0L;
            var Versionguid = "";
            var payruninfo = await GetPayRunByIdAsync(srequest, payrunid);
            if (payruninfo.Result != null)
            {
                oldStageId = payruninfo.Result.StageId;
                Versionguid = payruninfo.Result.VersionGuid;
            }
            // A zero payrunemployeeid skips the row reset and only changes the pay run's stage.
            if (payrunemployeeid != 0)
            {
                // Sets the row's status to 1 and empties its reason, whatever payrunstatusid was
                // passed.
                string sql = "update galmeliopayroll_payrunemployees set payrunstatusid = 1,reason='' where payrunemployeeid = " + payrunemployeeid;
                var conn = await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text);
            }
            // Stage and app managers are resolved from the dependency container at call time
            // rather than injected.
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var appUniqueKey = "Galmelio_Extension_HRMs_PayRun_App_PayRun";
            // The pay-run app is located by its unique key, and only the first installed instance
            // is used; with no result the id stays 0.
            var installedAppInfoAsync = await appManager.GetInstalledAppsAsync(srequest, appUniqueKey);
            var installedAppInfo = installedAppInfoAsync.Result;
            long installedAppId = 0;
            if (installedAppInfo != null)
            {
                installedAppId = installedAppInfo.FirstOrDefault().InstalledAppId;
            }
            var stageStatusName = "approval";
            // The target stage is looked up by the status name "approval" within that installed
            // app, and its id becomes the new stage.
            var stage = await stageManager.GetStageByStageStatusAsync(srequest, installedAppId, stageStatusName);
            var NewStageId = stage.Result.StageId;
            // VersionGuid and OldStageId come from the pay run read at the start, so that read
            // must happen before this request is built.
            var stageChangeReq = new ChangeStage()
            {
                VersionGuid = Versionguid,
                StageId = NewStageId,
                InstalledAppId = installedAppId,
                OldStageId = oldStageId,
            };
            var changedStageInfo = await stageManager.ChangeStageAsync(request, stageChangeReq);

            // The success message is returned without inspecting the outcome of ChangeStageAsync.
            return ActionResponse.CreateSuccessResponse("Salary Hold Revert Sucessfully", null);
        }
    }
}
