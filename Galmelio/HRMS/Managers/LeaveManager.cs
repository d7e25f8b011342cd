/*
 * Reads and updates the employees' leave data by writing Select and Update statements against the
 * leave tables. RowsAsync turns each result table into a list of case-insensitive column
 * dictionaries, and ToDecimal reads missing or null numbers as zero. Balances are kept per user,
 * leave type and applicable year. CarryForwardLeavesAsync is the only method here that inserts
 * balance rows; compensatory off and policy refresh only update rows that already exist, so a
 * year's rows must be carried forward before those two can change them.
 * UpdateExpiryDateLeavesAsync decides which compensatory-off days still count, so running it
 * before SaveCompensatoryOffLeavesAsync keeps expired days out of the balance.
 */
namespace Galmelio.HRMS.Managers
{
    using Galmelio.HRMS.Infos;
    using Galmelio.HRMS.Leaves.Requests;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;

    /// <summary>
    /// Manager for Leave: the employees' leave balances (galmeliohrms_userleaves), the leave requests
    /// and the leave days booked under them (galmeliohrms_leaves), the leave types and policies.
    /// </summary>
    internal class LeaveManager : BaseManager, ILeaveManager
    {
        // The refstatusid of an approved leave request's stage (LeaveRequestStageChangeActionProvider).
        private const int ApprovedStatusId = 3;
        /// <summary>
        /// This name is matched exactly against leavetypename.
        /// </summary>
        private const string CompensatoryOff = "Compensatory Off";

        /// <summary>
        /// All years of the employee's balance for the leave type are returned.
        /// LeaveDeductedFromAttendenceAsync uses only the first row.
        /// </summary>
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetEmployeeLeavesAsync(SelectRequest request, long EmployeeId, long LeaveTypeId)
        {
            // The latest year's balance comes first.
            var select = new Select().AllColumns().From("galmeliohrms_userleaves")
                .Where(Exp.Eq("userid", EmployeeId) & Exp.Eq("leavetypeid", LeaveTypeId))
                .OrderBy("applicableyear", false);
            return await RowsAsync(request, select);
        }

        public async Task<ActionResponse> SaveEmployeeLeavesAsync(ActionRequest request, EmployeeLeaves obj)
        {
            var update = new Update("galmeliohrms_userleaves")
                .Value("availableleaves", obj.AvailableLeaves)
                .Value("currentlybooked", obj.CurrentlyBooked)
                .Value("balanceleaves", obj.BalanceLeaves)
                .Value("usedleaves", obj.UsedLeaves)
                .Where("userleaveid", obj.UserLeaveId);
            return await _repository.ExecuteAsync(request, update);
        }

        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveTypesAsync(SelectRequest request)
        {
            // Only leave types whose statusid is 1 are returned.
            var select = new Select().AllColumns().From("galmeliohrms_leavetypes").Where(Exp.Eq("statusid", 1));
            return await RowsAsync(request, select);
        }

        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveRequestAsync(SelectRequest request, long LeaveRequestId)
        {
            var select = new Select().AllColumns().From("galmeliohrms_leaverequests").Where(Exp.Eq("leaverequestid", LeaveRequestId));
            return await RowsAsync(request, select);
        }

        /// <summary>
        /// The leave requests of the employee, in any stage, whose dates cover the given day.
        /// </summary>
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveRequestByEmployeeidAndDateAsync(SelectRequest request, long Employeeid, DateTime Date)
        {
            // This is an overlap test. fromdate may fall at any time up to the last tick of the
            // day, and todate must be on or after the day's start. So a request from day D to day
            // D+2 matches each of those three days, even when its fromdate carries a time.
            var select = new Select().AllColumns().From("galmeliohrms_leaverequests")
                .Where(Exp.Eq("employeeid", Employeeid) & Exp.Le("fromdate", Date.Date.AddDays(1).AddTicks(-1)) & Exp.Ge("todate", Date.Date));
            return await RowsAsync(request, select);
        }

        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetLeaveRequestByGuidAsync(SelectRequest request, string Versionguid)
        {
            var select = new Select().AllColumns().From("galmeliohrms_leaverequests").Where(Exp.Eq("versionguid", Versionguid));
            return await RowsAsync(request, select);
        }

        public async Task<ActionResponse> LeaveDeductedFromAttendenceAsync(ActionRequest request, long EmployeeId, long LeaveTypeId, decimal NoofDays)
        {
            var leaves = await GetEmployeeLeavesAsync(SelectRequest.FromRequest(request), EmployeeId, LeaveTypeId);
            // With no balance row nothing is changed, and the caller gets code 417.
            if (leaves.Result.Count == 0)
                return ActionResponse.CreateErrorResponse("417", "No leave balance for this employee and leave type");
            // The deduction goes against the latest year's row only.
            var row = leaves.Result[0];
            // Available and balance go down by NoofDays and used goes up, with nothing stopping
            // them from going below zero. For example, 10, 6 and 4 with 1.5 days become 8.5, 4.5
            // and 5.5.
            var update = new Update("galmeliohrms_userleaves")
                .Value("availableleaves", ToDecimal(row, "availableleaves") - NoofDays)
                .Value("balanceleaves", ToDecimal(row, "balanceleaves") - NoofDays)
                .Value("usedleaves", ToDecimal(row, "usedleaves") + NoofDays)
                .Where("userleaveid", Convert.ToInt64(row["userleaveid"]));
            return await _repository.ExecuteAsync(request, update);
        }

        /// <summary>
        /// The approved leave requests of the employee whose dates cover the given day.
        /// </summary>
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetApprovedLeaveByEmployeeidAndDateAsync(SelectRequest request, long Employeeid, DateTime Date)
        {
            // The request's stage is joined to its stage status, and only rows whose refstatusid
            // is ApprovedStatusId are kept. The date overlap is the same as in
            // GetLeaveRequestByEmployeeidAndDateAsync.
            var select = new Select("galmeliohrms_leaverequests lr")
                .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "lr.stageid"))
                .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                .Columns("lr.*")
                .Where(Exp.Eq("lr.employeeid", Employeeid) & Exp.Eq("ss.refstatusid", ApprovedStatusId)
                    & Exp.Le("lr.fromdate", Date.Date.AddDays(1).AddTicks(-1)) & Exp.Ge("lr.todate", Date.Date));
            return await RowsAsync(request, select);
        }

        /// <summary>
        /// The active leave policies that apply to the employee: those for all employees and those
        /// the employee already holds a balance under.
        /// </summary>
        public async Task<SelectResponse<List<Dictionary<string, object>>>> getUserApplicableLeavePolicyAsync(SelectRequest request, long EmployeeId)
        {
            // These are the policies the employee holds a balance under in any year; rows with no
            // policy are skipped below.
            var held = new Select("galmeliohrms_userleaves").Columns("leavepolicyid").Where(Exp.Eq("userid", EmployeeId));
            var heldPolicies = (await RowsAsync(request, held)).Result
                .Where(r => r["leavepolicyid"] != null && r["leavepolicyid"] != DBNull.Value)
                .Select(r => Convert.ToInt64(r["leavepolicyid"])).Distinct().ToArray();
            var applies = Exp.Eq("allemployees", true);
            // The IN condition is added only when policies were found, so an empty list is never
            // sent, and the all-employees policies still apply either way.
            if (heldPolicies.Length > 0)
                applies |= Exp.In("leavepolicyid", heldPolicies);
            // Both kinds of policy must also have statusid 1.
            var select = new Select().AllColumns().From("galmeliohrms_leavepolicies").Where(Exp.Eq("statusid", 1) & applies);
            return await RowsAsync(request, select);
        }

        /// <summary>
        /// Sets each employee's Compensatory Off balance of the current year to the number of
        /// compensatory-off days earned that are neither used nor expired.
        /// </summary>
        public async Task<ActionResponse> SaveCompensatoryOffLeavesAsync(ActionRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            // When the type is missing the method reports success and changes nothing.
            var type = new Select().AllColumns().From("galmeliohrms_leavetypes").Where(Exp.Eq("leavetypename", CompensatoryOff));
            var types = (await RowsAsync(srequest, type)).Result;
            if (types.Count == 0)
                return ActionResponse.CreateSuccessResponse("No Compensatory Off leave type", null);
            long leaveTypeId = Convert.ToInt64(types[0]["leavetypeid"]);
            // Each open log row counts as one day, grouped per user; rows that are expired or
            // utilized are left out.
            var open = new Select("galmeliohrms_compensatoryofflogs").Columns("userid", "count(compensatoryofflogid) as days")
                .Where(Exp.Eq("leavetypeid", leaveTypeId) & Exp.Eq("isexpired", false) & Exp.Eq("isutilized", false))
                .GroupBy("userid");
            foreach (var row in (await RowsAsync(srequest, open)).Result)
            {
                decimal days = Convert.ToDecimal(row["days"]);
                // The day count replaces the available and balance values instead of being added
                // to them, and only on the user's current-year row of this type. A user with no
                // such row gets nothing, and a user with no open days is not in the result, so
                // their balance is left as it was.
                var update = new Update("galmeliohrms_userleaves")
                    .Value("availableleaves", days)
                    .Value("balanceleaves", days)
                    .Where(Exp.Eq("userid", Convert.ToInt64(row["userid"])) & Exp.Eq("leavetypeid", leaveTypeId) & Exp.Eq("applicableyear", DateTime.Now.Year));
                var result = await _repository.ExecuteAsync(request, update);
                // The loop stops at the first failed update, and updates already made for earlier
                // users are not undone here.
                if (result.Status == ResponseStatus.Error) return result;
            }
            return ActionResponse.CreateSuccessResponse("Compensatory off leaves saved", null);
        }

        /// <summary>
        /// Marks the compensatory-off days whose expiry date has passed, and that were not used, as
        /// expired.
        /// </summary>
        public async Task<ActionResponse> UpdateExpiryDateLeavesAsync(ActionRequest request)
        {
            // Only days whose expiry date is strictly before today are marked, so days that expire
            // today still count. Used days are never marked.
            var update = new Update("galmeliohrms_compensatoryofflogs")
                .Value("isexpired", true)
                .Where(Exp.Lt("expirydate", DateTime.Today) & Exp.Eq("isutilized", false) & Exp.Eq("isexpired", false));
            return await _repository.ExecuteAsync(request, update);
        }

        public async Task<SelectResponse<List<Leave>>> GetLeavesAsync(SelectRequest request, long LeaveRequestId)
        {
            request.Filter(Exp.Eq("galmeliohrms_leaves.leaverequestid", LeaveRequestId));
            return await GetListAsync<Leave>(request);
        }

        public async Task<ActionResponse<Leave>> DeleteLeaveAsync(ActionRequest request, long LeaveId)
        {
            var result = await _repository.DeleteAsync(request, new EntityOptions { TableName = "galmeliohrms_leaves", PkColumn = "leaveid", Id = LeaveId });
            return result.Status == ResponseStatus.Error
                ? ActionResponse<Leave>.CreateErrorResponse(result.Code, result.Message)
                : ActionResponse<Leave>.CreateSuccessResponse("Leave deleted", null);
        }

        public async Task<SelectResponse<Leave>> GetLeaveAsync(SelectRequest request, long leaveRequestId, DateTime LeaveDate)
        {
            // The range from the start of the day up to the next day's start matches a leave
            // stored at any time on LeaveDate.
            request.Filter(Exp.Eq("galmeliohrms_leaves.leaverequestid", leaveRequestId)
                & Exp.Ge("galmeliohrms_leaves.leavedate", LeaveDate.Date) & Exp.Lt("galmeliohrms_leaves.leavedate", LeaveDate.Date.AddDays(1)));
            return await GetSingleAsync<Leave>(request);
        }

        /// <summary>
        /// Opens the current year's balance of every employee and leave type that had one last year
        /// and has none yet this year, starting from last year's remaining balance.
        /// </summary>
        public async Task<ActionResponse> CarryForwardLeavesAsync(ActionRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            // The current year is taken from the server's local clock.
            int year = DateTime.Now.Year;
            // These are the user and leave type pairs that already have a row this year, so
            // running the method again inserts no duplicates for them.
            var current = (await RowsAsync(srequest, new Select("galmeliohrms_userleaves").Columns("userid", "leavetypeid").Where(Exp.Eq("applicableyear", year)))).Result
                .Select(r => (Convert.ToInt64(r["userid"]), Convert.ToInt64(r["leavetypeid"]))).ToHashSet();
            var previous = (await RowsAsync(srequest, new Select().AllColumns().From("galmeliohrms_userleaves").Where(Exp.Eq("applicableyear", year - 1)))).Result;
            foreach (var row in previous.Where(r => !current.Contains((Convert.ToInt64(r["userid"]), Convert.ToInt64(r["leavetypeid"])))))
            {
                // The new year starts from last year's balance, with a null balance read as 0. For
                // example, a balance of 4.5 opens at 4.5 available and 4.5 balance, with 0 used
                // and 0 booked.
                decimal balance = ToDecimal(row, "balanceleaves");
                var values = new Dictionary<string, object>
                {
                    ["userid"] = row["userid"],
                    ["leavetypeid"] = row["leavetypeid"],
                    ["leavepolicyid"] = row["leavepolicyid"],
                    ["applicableyear"] = year,
                    ["availableleaves"] = balance,
                    ["balanceleaves"] = balance,
                    ["usedleaves"] = 0m,
                    ["currentlybooked"] = 0m
                };
                var result = await _repository.SaveAsync(request, new EntityOptions { TableName = "galmeliohrms_userleaves", PkColumn = "userleaveid", IsNewEntity = true, IsIdentity = true }, values);
                // Rows inserted before a failure stay, and a later run skips them because their
                // pairs are then in the current set.
                if (result.Status == ResponseStatus.Error) return result;
            }
            return ActionResponse.CreateSuccessResponse("Leaves carried forward", null);
        }

        public async Task<ActionResponse> DeletePolicyLeaveTypeAsync(ActionRequest request, long PolicyTypeId, long LeavePolicyId, long LeaveTypeId)
        {
            var srequest = SelectRequest.FromRequest(request);
            var select = new Select().AllColumns().From("galmeliohrms_policyleavetypes")
                .Where(Exp.Eq("policytypeid", PolicyTypeId) & Exp.Eq("leavepolicyid", LeavePolicyId) & Exp.Eq("leavetypeid", LeaveTypeId));
            // Nothing is deleted unless a row with all three ids exists, which ties PolicyTypeId
            // to this policy and leave type.
            if ((await RowsAsync(srequest, select)).Result.Count == 0)
                return ActionResponse.CreateErrorResponse("417", "The leave type is not in this leave policy");
            // The delete itself goes by policytypeid alone, the key the check above confirmed.
            return await _repository.DeleteAsync(request, new EntityOptions { TableName = "galmeliohrms_policyleavetypes", PkColumn = "policytypeid", Id = PolicyTypeId });
        }

        /// <summary>
        /// Recomputes the current year's balances held under the policy from the days the policy now
        /// grants for each leave type, less the days used and booked.
        /// </summary>
        public async Task<ActionResponse> RefreshPolicySettingsAsync(ActionRequest request, long leavepolicyid)
        {
            var srequest = SelectRequest.FromRequest(request);
            // These are the days the policy now grants for each of its leave types.
            var types = new Select("galmeliohrms_policyleavetypes").Columns("leavetypeid", "days").Where(Exp.Eq("leavepolicyid", leavepolicyid));
            foreach (var type in (await RowsAsync(srequest, types)).Result)
            {
                decimal days = ToDecimal(type, "days");
                // Only the current year's balances held under this policy and leave type are
                // recomputed.
                var held = new Select().AllColumns().From("galmeliohrms_userleaves")
                    .Where(Exp.Eq("leavepolicyid", leavepolicyid) & Exp.Eq("leavetypeid", Convert.ToInt64(type["leavetypeid"])) & Exp.Eq("applicableyear", DateTime.Now.Year));
                foreach (var row in (await RowsAsync(srequest, held)).Result)
                {
                    // For example, 12 granted days with 3 used and 2 booked give 7. The result
                    // replaces any earlier value, including a carried-forward balance, and it can
                    // be negative.
                    decimal balance = days - ToDecimal(row, "usedleaves") - ToDecimal(row, "currentlybooked");
                    var update = new Update("galmeliohrms_userleaves")
                        .Value("availableleaves", balance)
                        .Value("balanceleaves", balance)
                        .Where("userleaveid", Convert.ToInt64(row["userleaveid"]));
                    var result = await _repository.ExecuteAsync(request, update);
                    if (result.Status == ResponseStatus.Error) return result;
                }
            }
            return ActionResponse.CreateSuccessResponse("Policy settings refreshed", null);
        }

        private async Task<SelectResponse<List<Dictionary<string, object>>>> RowsAsync(SelectRequest request, Select select)
        {
            // The statement's parameters are produced for the default SQL dialect and passed in
            // with it.
            DataTable dt = await GetDataTableAsync(request, select, select.GetParameters(SqlDialect.Default()));
            // DBNull becomes null, and the keys ignore case, so row["UserId"] and row["userid"]
            // read the same column.
            var rows = dt.AsEnumerable()
                .Select(r => dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c], StringComparer.OrdinalIgnoreCase))
                .ToList();
            return new SelectResponse<List<Dictionary<string, object>>> { Result = rows, TotalRecords = rows.Count };
        }

        /// <summary>
        /// A missing column or a null value gives 0; a value that Convert.ToDecimal cannot convert
        /// throws.
        /// </summary>
        private static decimal ToDecimal(Dictionary<string, object> row, string column) =>
            row.TryGetValue(column, out var value) && value != null ? Convert.ToDecimal(value) : 0m;
    }
}
