/*
 * Runs the pay-run approval steps of the payroll manager. Two count queries report how many
 * employee rows a pay run has, paired with the run's version guid. A stage-change action moves
 * that version into the app's "approval" stage. A batch routine sets employee rows with status id
 * 2 back to status id 1. These last two steps connect: rows set to status id 1 are the ones the
 * first count query later counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Requests;

using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;

using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.Hrms.Payroll.Managers
{
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        [SelectMethod(PackageName = "galmelio", AppName = "hrms", UniqueName = "galmelio_hrm_payroll_getemployeecount", ApiName = "getemployeecount", Description = "getemployeecount", MethodName = "getemployeecount", ModuleName = "payroll", ParamName1 = "payrunid")]
        public async Task<SelectResponse<List<string>>> GetEmployeeCountByPayrunIdOnStatusIdAsync(SelectRequest srequest, long payrunid)
        {
            // Counts only employee rows with payrunstatusid 1 and ispayment false for the one pay
            // run, grouping by the run's versionguid.
            string sql = "select count(pre.payrunid) as employeecount,pr.versionguid from galmeliopayroll_payrun pr inner join galmeliopayroll_payrunemployees pre on pr.payrunid=pre.payrunid where pre.payrunstatusid in (1) and ispayment = false and pre.payrunid=" + payrunid + " group by pr.versionguid";
            DataTable dt = await GetDataTableAsync(srequest, sql);

            List<string> empData = new List<string>();
            // Only the first row is read. For example, five matching employees yield ["5",
            // versionguid]; with no match the list stays empty.
            if (dt.Rows.Count > 0)
            {
                string count = dt.Rows[0]["employeecount"].ToString();
                string versionguid = Convert.ToString(dt.Rows[0]["versionguid"]);
                empData.Add(count);
                empData.Add(versionguid);
                return new SelectResponse<List<string>>()
                {
                    Result = empData
                };
            }
            // With no matching rows this returns a response holding an empty list, not null.
            return new SelectResponse<List<string>>()
            {
                Result = empData
            };
        }

        [SelectMethod(PackageName = "galmelio", AppName = "hrms", UniqueName = "galmelio_hrm_payroll_getallemployeecount", ApiName = "getallemployeecount", Description = "getallemployeecount", MethodName = "getallemployeecount", ModuleName = "payroll", ParamName1 = "payrunid")]
        public async Task<SelectResponse<List<string>>> GetAllEmployeeCountByPayrunIdAsync(SelectRequest srequest, long payrunid)
        {
            // Same join and grouping as the status-filtered count, but every employee row of the
            // pay run is counted, whatever its status or payment flag.
            string sql = "select count(pre.payrunid) as employeecount,pr.versionguid from galmeliopayroll_payrun pr inner join galmeliopayroll_payrunemployees pre on pr.payrunid=pre.payrunid where pre.payrunid=" + payrunid + " group by pr.versionguid";
            DataTable dt = await GetDataTableAsync(srequest, sql);
            List<string> abc = new List<string>();
            if (dt.Rows.Count > 0)
            {
                string count = Convert.ToString(dt.Rows[0]["employeecount"]);
                string versionguid = Convert.ToString(dt.Rows[0]["versionguid"]);
                abc.Add(count);
                abc.Add(versionguid);
               
                return new SelectResponse<List<string>>()
                {
                    Result = abc
                };
            }
            // With no rows for the pay run, the caller gets null instead of a response object.
            return null;
        }
        [ActionMethod(PackageName = "galmelio", AppName = "hrms", UniqueName = "galmelio_hrm_payroll_approvalstagechange", ApiName = "approvalstagechange", Description = "approvalstagechange", MethodName = "stagechange", ModuleName = "payroll", ParamName1 = "installedappid", ParamName2 = "versionguid", ParamName3 = "stageid")]
        public async Task<ActionResponse> ApprovalStageChangeAsync(ActionRequest arequest, long installedAppId, string versionguid, long stageId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            // The target stage is not passed in. It is looked up by the status name "approval" for
            // the installed app, and the caller's stageId only travels as OldStageId.
            string stageStatusName = "approval";
            var stage = await stageManager.GetStageByStageStatusAsync(srequest, installedAppId, stageStatusName);
            long NewStageId = stage.Result.StageId;
            ChangeStage stageChangeReq = new ChangeStage()
            {
                VersionGuid = versionguid,
                StageId = NewStageId,
                InstalledAppId = installedAppId,
                OldStageId = stageId
            };
            var changedStageInfo = await stageManager.ChangeStageAsync(arequest, stageChangeReq);
            // A failure reported by the stage manager becomes an error response carrying its
            // message. On success, the whole stage-change response is returned as the data.
            if (changedStageInfo.Status == ResponseStatus.Failure)
            {
                return ActionResponse.CreateErrorResponse("error", changedStageInfo.Message);
            }
            return ActionResponse.CreateSuccessResponse("Stage Change Successfully", changedStageInfo);
        }

        public async Task<SelectResponse<List<PayRunEmployees>>> GetWithHoldEmployeeByPayRunIdAsync(SelectRequest srequest, long payrunId)
        {
            // The new conditions are ANDed onto whatever filter the request already holds and then
            // stored back into the same request. Later calls with that request therefore see them.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(PayRunEmployees.Property.PayRunId.ToString(), payrunId);
            exp &= Exp.Eq(PayRunEmployees.Property.PayRunStatusId.ToString(), 2);
            srequest.Filter(exp);
            // Returns only the employee rows of this pay run whose status id is 2.
            return await this.GetListAsync<PayRunEmployees>(srequest);
        }
        [SelectMethod(PackageName = "galmelio", AppName = "hrms", UniqueName = "galmelio_hrm_payroll_calculateempsal", ApiName = "calculateempsal", Description = "calculateempsal", MethodName = "calculateempsal", ModuleName = "payroll")]
        public async Task<SelectResponse> CalculateEmpSalaryAsync(SelectRequest srequest)
        {
            ActionRequest arequest = ActionRequest.FromRequest(srequest);
            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            // The pay runs come from GetPayRunDetailsAsync using the incoming request, before any
            // filter is added here.
            var payRunEmpData = await payrollManager.GetPayRunDetailsAsync(srequest);
            if (payRunEmpData.Result != null)
            {

                // For each pay run, its status-2 employee rows are loaded and then updated one row
                // at a time.
                for (var i = 0; i < payRunEmpData.Result.Count; i++)
                {
                    var payrunId = payRunEmpData.Result[i].PayRunId;
                    var payrunEmpData = await payrollManager.GetWithHoldEmployeeByPayRunIdAsync(srequest, payrunId);
                    if (payrunEmpData.Result != null)
                    {
                        for (int j = 0; j < payrunEmpData.Result.Count; j++)
                        {
                            decimal netPay = payrunEmpData.Result[j].NetPay;
                            long payrunEmployeeId = payrunEmpData.Result[j].PayRunEmployeeId;
                            // Net pay is written back with the same value that was read. The
                            // effective change is payrunstatusid moving from 2 to 1, keyed by
                            // payrunemployeeid.
                            Update updateNetPay = new Update("public.galmeliopayroll_payrunemployees").Value("netpay", netPay).Value("payrunstatusid", 1).Where(Exp.Eq("payrunemployeeid", payrunEmployeeId));
                            var result = await _repository.ExecuteAsync(arequest, updateNetPay);
                        }
                    }
                }
            }
            // The response never carries data, whether or not any rows were updated.
            return new SelectResponse { Result = null };
        }
    }
}
