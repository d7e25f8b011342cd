/*
 * Exposes loan lookups and a loan stage change through methods whose select and action attributes
 * give their API names and parameter. The loan selects AND an equality on one Loan column into the
 * caller's filter, then hand the request to the base class's single or list fetch. The stage
 * update chains GetLoanAsync with container-resolved app and stage managers to move the loan to
 * the "Active" stage. Repayment rows come back as raw JSON turned into dictionaries.
 */
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.HRMS.Infos;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using static Galmelio.HRMS.Resources;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Apps.Requests;

namespace Galmelio.HRMS.Managers
{
    /// <summary>
    /// Implements ILoanManager
    /// </summary>
    class LoanManager : BaseManager, ILoanManager
    {

        [SelectMethod(
        ApiName = "get loans",
        ModuleName = "loans",
        PackageName = "galmelio",
        AppName = "hrms",
        MethodName = "getloan",
        UniqueName = "galmelio_getloans_hrms_disbursal",
        Description = "get loans disbursal",
        ParamName1 = "loanid")]
        public async Task<SelectResponse<Loan>> GetLoanAsync(SelectRequest request, long LoanId)
        {
            // The condition is joined to whatever filter the caller already set, and the result is
            // written back into the request. Loan.property.LoanId.ToString() gives "LoanId", which
            // is used as the column name.
            Exp exp =  request.Filter();
            exp &= Exp.Eq(Loan.property.LoanId.ToString(), LoanId);
            request.Filter(exp);
            return await this.GetSingleAsync<Loan>(request);
        }


        [ActionMethod(
        ApiName = "update loans stages",
        ModuleName = "loans",
        PackageName = "galmelio",
        AppName = "hrms",
        MethodName = "updateloanstage",
        UniqueName = "galmelio_hrms_update_update loans stages",
        Description = "update_loans stages",
        ParamName1 = "loanid")]
        public async Task<ActionResponse> UpdateLoanStageAsync(ActionRequest request, long LoanId)
        {
            // The select calls need a SelectRequest built from the action request. The original
            // request is still the one passed to ChangeStageAsync.
            SelectRequest srequest = SelectRequest.FromRequest(request);

            var appManager = DependencyConfig.Resolve<IAppManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();

            var loanInfo = await this.GetLoanAsync(srequest, LoanId);
            var loanAppInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_HRMs_Loans_App_Loans");
            // StageId stays 0 when either the installed app or its "Active" stage cannot be found,
            // and that 0 is then sent as the target stage.
            long StageId = 0;
            if (loanAppInfo.Result != null)
            {
                var stageInfo = await stageManager.GetStageAsync(srequest, loanAppInfo.Result.InstalledAppId, "Active");
                if (stageInfo.Result != null)
                {
                    StageId = stageInfo.Result.StageId;
                }
            }
            if (loanInfo.Result != null)
            {
                // OldStageId and VersionGuid come from the loaded loan. InstalledAppId drops to 0
                // when the app lookup returned nothing.
                var StageReq = new ChangeStage
                {
                    StageId = StageId,
                    InstalledAppId = loanAppInfo.Result?.InstalledAppId ?? 0,
                    OldStageId = loanInfo.Result.StageId,
                    VersionGuid = loanInfo.Result.VersionGuid
                };
                var stageresult = await stageManager.ChangeStageAsync(request, StageReq);
                // A failed stage change becomes an error response with code "417" and the stage
                // manager's message. When no loan was found, no change is attempted and the
                // success response below is still returned.
                if (stageresult.Status == ResponseStatus.Failure)
                {
                   return ActionResponse.CreateErrorResponse("417", stageresult.Message.ToString());
                }
            }
            return ActionResponse.CreateSuccessResponse("Stage Change Successfully.");
        }

         [SelectMethod(
        ApiName = "Disbursement Details",
        ModuleName = "loans",
        PackageName = "galmelio",
        AppName = "hrms",
        MethodName = "getdisbursementdetails",
        UniqueName = "galmelio_hrms_update_Disbursement_details",
        Description = "Disbursement_details",
        ParamName1 = "employeeid")]
        public async Task<SelectResponse<List<Loan>>> getdisbursementdetails(SelectRequest request, long EmployeeId)
        {
            // This uses the same narrowing as GetLoanAsync, but on EmployeeId and with a list
            // fetch, so every matching loan of that employee is returned.
            Exp exp =  request.Filter();
            exp &= Exp.Eq(Loan.property.EmployeeId.ToString(), EmployeeId);
            request.Filter(exp);
            return await this.GetListAsync<Loan>(request);
        }

        [SelectMethod(
        ApiName = "get repaymentdetail",
        ModuleName = "loans",
        PackageName = "galmelio",
        AppName = "hrms",
        MethodName = "GetRepaymentDetail",
        UniqueName = "galmelio_getloans_hrms_repaymentdetail",
        Description = "get loans repaymentdetail",
        ParamName1 = "loanid")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetRepaymentDetailAsync(SelectRequest request, long LoanId)
        {
            Exp exp = Exp.Eq("loanid", LoanId);

            // Here a null caller filter is checked, so with no filter the condition is just loanid
            // = LoanId.
            exp = request.Filter() == null ? exp : request.Filter() & exp;
            request.Filter(exp);

            // The table is read through a hand-built query string, so each row carries whatever
            // columns galmeliohrms_loanrepaymentdetails has.
            Unibase.Data.Sql.Select select = new Select().AllColumns().From("galmeliohrms_loanrepaymentdetails").Where(exp);
            SelectOptions options = new SelectOptions
            {
                DefaultSort = "repaymentdetailid",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };
            // Rows come back ascending by repaymentdetailid, lowest id first, which is the reverse
            // of the descending defaults used by the Info types.
            request.SortBy(new SortList { new Unibase.Data.Sorting.Sort("repaymentdetailid", SortOrder.Ascending) });
            var data = await this.GetJsonAsync(request, options: options);

            var result = new List<Dictionary<string, object>>();
            // Null or empty JSON yields an empty list rather than null. Otherwise each row becomes
            // a dictionary from column name to value, and TotalRecords is copied from the JSON
            // fetch.
            if (!string.IsNullOrEmpty(data.Result.Data)) result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
            return new SelectResponse<List<Dictionary<string, object>>>() { Result = result, TotalRecords = data.TotalRecords };
        }



    }
}
