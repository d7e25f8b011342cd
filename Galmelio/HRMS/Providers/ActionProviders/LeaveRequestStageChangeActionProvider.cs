using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.HRMS.Managers;
using static Galmelio.HRMS.Resources;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;


namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Responds after a leave request moves between workflow stages: a move into the stage whose
    /// status matches rejectedStatusId or CancelStatusId returns the booked days to the employee's
    /// yearly leave balance and may release compensatory-off credits, while a move into a stage
    /// matching leaveRequestStage stamps the approver and reruns the loss-of-pay calculation for
    /// each elapsed day of the leave.
    /// </summary>
    internal class LeaveRequestStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            // Uses the runtime type rather than a fixed literal, so a derived class reports its
            // own assembly-qualified name.
            get { return GetType().AssemblyQualifiedName; }
        }
        public string FormActionName
        {
            get { return "LeaveRequset Stage Change"; }
        }

        public string Description
        {
            get { return "booked leaves removeing when leave is rejected"; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.LeaveRequsetStageChange; }
        }


        /// <summary>
        /// Reads the new stage, the old stage and the leave request, then runs at most one of the
        /// two branches, because the status values they test (4 and 5, or 3) never overlap; each
        /// write goes through _repository with the original request.
        /// </summary>
        async Task<ActionResponse> IDocPropertyActionProvider.OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await Task.Delay(0);
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
            var _leaveManager = DependencyConfig.Resolve<ILeaveManager>();
            var selectRequest = SelectRequest.FromRequest(request);
            // These ids are compared with the new stage's RefStatusId and are not read from the
            // database.
            int rejectedStatusId = 4,leaveRequestStage = 3, CancelStatusId = 5;
            var newstageinfo = await _stageManager.GetStageAsync(selectRequest, obj.NewId);
            var oldstageinfo = await _stageManager.GetStageAsync(selectRequest, obj.OldId);
            // The request is found by its version guid, and the code below reads row zero of the
            // result, so it relies on the lookup returning at least one row.
            var leaveRequestinfo = await _leaveManager.GetLeaveRequestByGuidAsync(selectRequest, obj.Versionguid.ToString());
            if (newstageinfo.Result != null && (newstageinfo.Result.RefStatusId == rejectedStatusId || newstageinfo.Result.RefStatusId == CancelStatusId))
            {
                // Only cancellation is limited by date; a rejection restores the balance whatever
                // the leave dates are.
                if(newstageinfo.Result.RefStatusId == CancelStatusId)
                {
                    DateTime todate = Convert.ToDateTime(leaveRequestinfo.Result[0]["todate"].ToString());
                    // A leave that ends today or earlier cannot be cancelled: if todate is today,
                    // the error response with code "1" is returned before any balance or comp-off
                    // row is touched.
                    if ( todate <= DateTime.Today)
                    {
                       return ActionResponse.CreateErrorResponse("1", "you can't cancelled this leave request.");
                    }
                }
                long employeeid = Convert.ToInt64(leaveRequestinfo.Result[0]["employeeid"].ToString());
                long leavetypeid = Convert.ToInt64(leaveRequestinfo.Result[0]["leavetypeid"].ToString());
                dynamic leaveUpdatevalues = new Dictionary<string, object>();
                double noofdays = Convert.ToDouble(leaveRequestinfo.Result[0]["noofdays"].ToString());
                // The balance row is chosen by the current calendar year from DateTime.Now, not by
                // the year of the leave dates.
                var selectQuery = new Select("galmeliohrms_userleaves").Columns("usedleaves", "availableleaves", "balanceleaves").Where("leavetypeid", leavetypeid)
                                  .Where("userid", employeeid).Where("applicableyear", DateTime.Now.Year);

                var dt = await GetDataTableAsync(selectRequest, selectQuery, selectQuery.GetParameters(SqlDialect.Default()));
                // If no balance row exists, nothing is restored, but the leave type lookup and the
                // comp-off release below still run.
                if (dt.Rows.Count > 0)
                {
                    dynamic usedleaves = Convert.ToDouble(dt.Rows[0]["usedleaves"].ToString());
                    dynamic availableleaves = Convert.ToDouble(dt.Rows[0]["availableleaves"].ToString());
                    dynamic balanceleaves = Convert.ToDouble(dt.Rows[0]["balanceleaves"].ToString());
                    // The booked days are reversed across all three counters; for example used 5,
                    // available 3, balance 3 with noofdays 2 become used 3, available 5, balance
                    // 5.
                    usedleaves -= noofdays;
                    availableleaves += noofdays;
                    balanceleaves += noofdays;
                    leaveUpdatevalues.Add("usedleaves", usedleaves);
                    leaveUpdatevalues.Add("availableleaves", availableleaves);
                    leaveUpdatevalues.Add("balanceleaves", balanceleaves);

                    // This condition repeats the select filter, so the update writes to the same
                    // row(s) whose values were just read.
                    Exp leaveusercondition = Exp.Eq("userid", employeeid);
                    leaveusercondition &= Exp.Eq("leavetypeid", leavetypeid);
                    leaveusercondition &= Exp.Eq("applicableyear", DateTime.Now.Year);

                    var leavequery = new Update("galmeliohrms_userleaves").Values(leaveUpdatevalues).Where(leaveusercondition);
                    await _repository.ExecuteAsync(request, leavequery);

                    usedleaves = null; availableleaves = null; balanceleaves = null; leaveusercondition = null; leavequery = null;
                }
                string leaveTypeName = "";
                Exp LeaveTypeEqual = Exp.Eq("leavetypeid", leavetypeid);

                Select LeaveTypesquery = new Select().AllColumns().From("galmeliohrms_leavetypes").Where(LeaveTypeEqual);
                var LeaveTypesqueryToString = LeaveTypesquery.ToString();
                var LeaveTypesparameters = LeaveTypesquery.GetParameters(SqlDialect.Default());
                var LeavetypesDataTable = await GetDataTableAsync(selectRequest, LeaveTypesqueryToString, LeaveTypesparameters);
                if (LeavetypesDataTable.Rows.Count > 0)
                {
                    leaveTypeName = LeavetypesDataTable.Rows[0]["leavetypename"].ToString();
                    
                    // The leave type is matched by an exact, case-sensitive comparison of its
                    // name, so any other spelling skips the comp-off release.
                    if (leaveTypeName == "Compensatory Off")
                    {
                        Exp CompoffEqual = Exp.Eq("leavetypeid", leavetypeid);
                        CompoffEqual &= Exp.Eq("userid", employeeid);
                        // Only logs that are still valid and already marked as used are eligible
                        // to be given back.
                        CompoffEqual &= Exp.Eq("isexpired", false);
                        CompoffEqual &= Exp.Eq("isutilized", true);
                        // Convert.ToInt32 rounds half to even, so 1.5 days frees 2 logs, 2.5 frees
                        // 2 and 0.5 frees none; Top(limit) caps how many logs are selected.
                        var limit = Convert.ToInt32(noofdays);
                        List<long> compOffLogIds = new List<long>();
                        string[] Columns = new[] {
                            "compensatoryofflogid"
                        };

                        // Grouping on the id itself gives one row per log, and ordering by its
                        // minimum selects the lowest ids first.
                        Select selectquery = new Select().From("galmeliohrms_compensatoryofflogs").Where(CompoffEqual).Columns(Columns).Top(limit).GroupBy("compensatoryofflogid").OrderBy("Min(compensatoryofflogid)");
                        var query = selectquery.ToString();
                        var parameters = selectquery.GetParameters(SqlDialect.Default());
                        var dataTable = await GetDataTableAsync(selectRequest, query, parameters);
                        if (dataTable.Rows.Count > 0)
                        {
                            // The selected ids are reset in a single IN update that sets
                            // isutilized to false, so they can be used again for later requests.
                            compOffLogIds = compOffLogIds.Concat(dataTable.AsEnumerable().Select(row => Convert.ToInt64(row["compensatoryofflogid"]))).ToList();

                            var compOffLogvalues = new Dictionary<string, object>();
                            compOffLogvalues.Add("isutilized", false);
                            Exp compOffLogstatement = Exp.In("compensatoryofflogid", compOffLogIds);
                            var compofflogsquery = new Update("galmeliohrms_compensatoryofflogs").Values(compOffLogvalues).Where(compOffLogstatement);
                            await _repository.ExecuteAsync(request, compofflogsquery);
                            
                            compOffLogvalues = null; compofflogsquery = null;
                        }
                        CompoffEqual = null; compOffLogIds = null; Columns = null; selectquery = null; query = null; parameters = null; dataTable = null;
                    }
                    
                }
                leaveUpdatevalues = null; selectQuery = null; dt = null; leaveTypeName = null; LeaveTypeEqual = null; LeaveTypesquery = null; LeaveTypesqueryToString = null; LeaveTypesparameters = null; LeavetypesDataTable = null;
            }
            // This is a separate check rather than an else; it runs only when the new stage's
            // RefStatusId equals leaveRequestStage.
            if ((newstageinfo.Result != null && newstageinfo.Result.RefStatusId == leaveRequestStage))
            {
                long leaveRequestId = Convert.ToInt64(leaveRequestinfo.Result[0]["leaverequestid"].ToString());

                dynamic leaveRequestvalues = new Dictionary<string, object>();
                // The approver is the user making this request, and the approval time is the
                // server's local clock.
                leaveRequestvalues.Add("Approvedby", selectRequest.Identity.UserId);
                leaveRequestvalues.Add("Approveddate", DateTime.Now);
                Exp leaveRequstStatement = Exp.Eq("leaverequestid", leaveRequestId);
                var leaveRequestquery = new Update("galmeliohrms_leaverequests").Values(leaveRequestvalues).Where(leaveRequstStatement);
                await _repository.ExecuteAsync(request, leaveRequestquery);

                
                var _attendanceManager = DependencyConfig.Resolve<IAttendenceManager>();
                long employeeid = Convert.ToInt64(leaveRequestinfo.Result[0]["employeeid"].ToString());
                DateTime fromdate = Convert.ToDateTime(leaveRequestinfo.Result[0]["fromdate"].ToString());
                DateTime todate = Convert.ToDateTime(leaveRequestinfo.Result[0]["todate"].ToString());
                // The range includes both fromdate and todate, but only days up to today are
                // processed; a leave from yesterday to tomorrow recalculates yesterday and today
                // and skips tomorrow.
                for (var date = fromdate; date <= todate; date = date.AddDays(1))
                {
                    if(date <= DateTime.Today)
                    {
                        bool edit = false;
                        // updateLop is called synchronously with edit set to false, and its return
                        // value is discarded.
                        var dt = _attendanceManager.updateLop(request, employeeid, date, edit);
                        dt = null;
                    }
                }
               leaveRequestvalues = null;leaveRequstStatement = null;leaveRequestquery = null;_attendanceManager = null;

            }
            // The same success response is returned when the new stage matches neither branch.
            return ActionResponse.CreateSuccessResponse("Success");
        }


        async Task<ActionResponse> IDocPropertyActionProvider.OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // No check runs before the change: the method finishes at once and returns null
            // instead of an ActionResponse.
            await Task.Delay(0);
            return null;
        }

    }
}
