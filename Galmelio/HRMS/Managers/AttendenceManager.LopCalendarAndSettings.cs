/*
 * Adds attendance reads and writes to the attendance manager. These cover changing the IsLop flag
 * on one day's attendance record, listing shifts for a branch, fetching check-in logs, settings
 * and biometric rows, and saving biometric rows. Two raw PostgreSQL queries cross a generated date
 * series with every contact and join holidays, shifts, attendance, leaves and leave-request
 * stages. One returns a per-day status calendar and the other returns per-employee status counts.
 * A regularization cutoff lookup goes from an employee's contact record to the branch settings
 * table, and two hiring queries return candidate details and the phase that follows a given one.
 * Most readers add conditions to the incoming request's filter, set a sort and hand off to the
 * inherited GetSingleAsync, GetListAsync or GetJsonAsync helpers.
 */
namespace Galmelio.HRMS.Managers
{
    using Galmelio.HRMS.Infos;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Linq;
    using System.Threading.Tasks;
    using Unibase.Core.Helpers;
    using Unibase.Data;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using Unibase.Data.Sorting;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;
    using Unibase.Platform.DataSources.Attributes;
    using Galmelio.CRM.Contacts.Infos;
    using Galmelio.CRM.Contacts.Managers;
    using Unibase.Dependency;

    internal partial class AttendenceManager
    {
        /// <summary>
        /// Writes Islop onto the employee's attendance record for Date inside a transaction, and
        /// reports "Attendance Updated" whenever no update fails.
        /// </summary>
        public async Task<ActionResponse> updateLop(ActionRequest request, long EmployeeId, DateTime Date, bool Islop)
        {
            // A fresh request carrying only the caller's Identity owns the transaction, so the
            // lookup and the update below share it.
            ActionRequest arequest = new ActionRequest { Identity = request.Identity };
            using (RequestTransaction requestTrans = await arequest.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(arequest);

                // An EmployeeId of 0 skips the lookup and the update entirely and falls through to
                // the success response.
                if (EmployeeId != 0)
                {
                    long _attendanceId = 0;
                    SelectResponse<Attendance> _attendance = await GetAttendanceAsync(srequest, EmployeeId, Date);

                    if (_attendance.Result != null)
                    {
                        // The update runs only when the stored record already has IsLop set. When
                        // the record is missing or IsLop is false, nothing is written and success
                        // is still returned.
                        if (_attendance.Result.IsLop)
                        {
                            _attendanceId = _attendance.Result.AttendanceId;
                            Update update = new Update("galmeliohrms_attendance")
                            .Value("islop", Islop)
                            .Where(Exp.Eq("attendanceid", _attendanceId));

                            ActionResponse uResult = await _repository.ExecuteAsync(arequest, update);

                            // A failed update returns an error coded "404" with the repository's
                            // message, which leaves before the commit below is reached.
                            if (uResult.Status == ResponseStatus.Failure)
                                return ActionResponse.CreateErrorResponse("404", uResult.Message);

                        }
                    }

                }
                // The commit happens only when this call began the transaction; a transaction
                // already open on the request is left for its owner to commit.
                if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Attendance Updated");
            }
        }

        /// <summary>
        /// Lists shifts whose branches column matches Branches and whose stage status has
        /// refstatusid 3, newest shiftid first.
        /// </summary>
        public async Task<SelectResponse<List<Dictionary<string, object>>>> getShiftsByBranchesAsync(SelectRequest request, string Branches)
        {
            Select select = new Select()
            .AllColumns()
            .From("galmeliohrms_shifts sh")
            .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "sh.stageid"))
            .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"));
            // The branch and status conditions are ANDed onto whatever filter the caller already
            // set, so the caller's conditions still apply.
            Exp _exp = request.Filter();
            _exp &= Exp.Like("branches", Branches);
            _exp &= Exp.Eq("refstatusid", 3);
            request.Filter(_exp);

            SelectOptions options = new SelectOptions { DefaultSort = "shiftid", Query = select.ToString() };
            SelectResponse<Json> data = await GetJsonAsync(request.SortBy(new SortList { new Sort("shiftid", Unibase.Data.Enums.SortOrder.Descending) }), "", options);
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            // When no JSON comes back, the caller gets an empty list, not null, with the total
            // record count as reported.
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = data.Result.Data.DeserializeJson<List<Dictionary<string, object>>>();

            return new SelectResponse<List<Dictionary<string, object>>> { Result = result, TotalRecords = data.TotalRecords };
        }


        /// <summary>
        /// Finds the check-in detail row that matches the attendance id, attendance type, and exact
        /// CheckIn and CheckOut values, on top of the caller's filter.
        /// </summary>
        public async Task<SelectResponse<AttendanceCheckinDetails>> GetAttendanceLogByTypeAsync(SelectRequest request, long AttendanceId, long AttendanceTypeId, DateTime CheckIn, DateTime CheckOut)

        {
            Exp _exp = request.Filter();
            _exp &= Exp.Eq(AttendanceCheckinDetails.Property.AttendanceId.ToString(), AttendanceId);
            _exp &= Exp.Eq(AttendanceCheckinDetails.Property.CheckIn.ToString(), CheckIn);
            _exp &= Exp.Eq(AttendanceCheckinDetails.Property.CheckOut.ToString(), CheckOut);
            _exp &= Exp.Eq(AttendanceCheckinDetails.Property.AttendanceTypeId.ToString(), AttendanceTypeId);
            request.Filter(_exp);
            // The sort key is taken from Attendance's CreatedDate property name, ascending.
            var _result = await GetSingleAsync<AttendanceCheckinDetails>(request.SortBy(new SortList { new Sort(Attendance.Property.CreatedDate.ToString(), Unibase.Data.Enums.SortOrder.Ascending) }));
            return _result;

        }

        /// <summary>
        /// Returns one row per generated day with a status label for the employee between FromDate
        /// and ToDate.
        /// </summary>
        [SelectMethod(ApiName = "getattendancecalendar", ParamName1 = "employeeid", ParamName2 = "fromdate", ParamName3 = "todate", AppName = "hrms", Description = "getattendancecalendar", UniqueName = "galmelio_hrms_attendance_getattendancecalendar", MethodName = "getattendancecalendar", ModuleName = "attendance", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetAttendanceCalendarAsync(SelectRequest srequest, long EmployeeId, DateTime FromDate, DateTime ToDate)
        {
                     
            // Inside the CASE, the first true branch decides the label. For example, a row with
            // both islatecheckin and ishalfday true reads 'Late Mark', and an approved leave on a
            // day with an attendance row marked present reads 'Present'. Days matching no branch
            // get a null status.
            string select = "Select " +
                    "  dc.date AS attendancedate, " +
                    "CASE " +
                    "    WHEN  a.islatecheckin = true THEN 'Late Mark'" +
                    "    WHEN a.ishalfday = true  and a.islatecheckin = false " +
                    "or lr.durationtype = 2 THEN 'Half Day' " +
                    "WHEN a.IsPresent = true THEN 'Present' " +
                    "WHEN a.IsPresent = false AND (lss.refstatusid IS NULL OR lss.refstatusid <> 3) THEN 'Absent' " +
                    "WHEN l.leavedate IS NOT NULL and lss.refstatusid =3 THEN 'On Leave' " +
                    "when isworkingday = false and isweekend = false then 'holiday' "+
                    "when isweekend = true then 'weekoff' "+
                    "END AS status " +
                    " from " +
                    " (select d.date, contactid from galmeliocrm_contacts c," +
                    "(select date_trunc('day', dd):: date as date" +
                    " from generate_series" +
                    " ('" + FromDate.ToString("yyyy-MM-dd") + "'::timestamp " +
                    " , '" + ToDate.ToString("yyyy-MM-dd") + "' ::timestamp"+
                    ", '1 day'::interval) dd) d )" +
                    " dc left join galmeliohrms_holidays h " +
                    "on dc.date = holidaydate :: date " +
                    " inner join galmeliohrms_shifts s " +
                    "on s.shiftid = h.shiftid "+
                    "inner join unibase_stages st on st.stageid = s.stageid inner join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid "+
                    "left join galmeliohrms_attendance a on a.employeeid = dc.contactid AND dc.date = a.checkin::date LEFT JOIN galmeliohrms_leaves l " +
                     "on dc.contactid = l.employeeid AND dc.date = l.leavedate::date left join galmeliohrms_leaverequests lr on lr.leaverequestid = l.leaverequestid left join unibase_stages ls on ls.stageid = lr.stageid left join unibase_stagestatus lss  on lss.stagestatusid = ls.stagestatusid "+ 

                    " where ss.refstatusid in (3) AND "+
                    " dc.contactid in ('" + EmployeeId.ToString() + "')";

            SelectOptions options = new SelectOptions { DefaultSort = "attendancedate", Query = select.ToString() };
            // The outer sort puts the latest attendancedate first.
            SelectResponse<Json> data = await GetJsonAsync(srequest.SortBy(new SortList { new Sort("attendancedate", Unibase.Data.Enums.SortOrder.Descending) }), "", options);
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            if (!string.IsNullOrEmpty(data.Result.Data))
                result = data.Result.Data.DeserializeJson<List<Dictionary<string, object>>>();

            return new SelectResponse<List<Dictionary<string, object>>> { Result = result, TotalRecords = data.TotalRecords };
        }

        /// <summary>
        /// Counts, for one employee over FromDate to ToDate, the days in each attendance category,
        /// returning one row per contact id.
        /// </summary>
        [SelectMethod(ApiName = "getattendancecalendarcount", ParamName1 = "employeeid", ParamName2 = "fromdate", ParamName3 = "todate", AppName = "hrms", Description = "getattendancecalendarcount", UniqueName = "galmelio_hrms_attendance_getattendancecalendarcount", MethodName = "getattendancecalendarcount", ModuleName = "attendance", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetAttendanceCalendarCountAsync(SelectRequest srequest, long EmployeeId, DateTime FromDate, DateTime ToDate)
        {
                  
            // Each COUNT(CASE … THEN 1 END) counts only rows where the condition holds, because
            // unmatched rows yield null. The categories can overlap: a day with an approved leave
            // whose request has durationtype 2 adds to both leavecount and halfdaycount.
            string select = "select * from" +
                "(select dc.contactid," +
                "count(case when a.ispresent = true and a.ishalfday = false" +
                " and a.islatecheckin = false then 1 end) as presentcount," +
                "count(case when a.ispresent = false and l.leavedate is null" +
                 " then 1 end) as absentcount, " +
                 "count(case when l.leavedate is not null and lss.refstatusid = 3" +
                 " then 1 end) as leavecount, " +

                "count(case when a.ishalfday = true and a.islatecheckin = false or lr.durationtype = 2" +
                " then 1 end) as halfdaycount,"+
                "count(case when a.ishalfday = false" +
                " and a.islatecheckin = true" +
                " then 1 end) as latemarkcount " +

                "from" +
                " (" +
                "select d.date, contactid" +
                " from galmeliocrm_contacts c," +
                "(select date_trunc('day', dd):: date as date" +
                " from generate_series" +
                " ('" + FromDate.ToString("yyyy-MM-dd") + "'::timestamp" +
                "  ,'" + ToDate.ToString("yyyy-MM-dd") + "'::timestamp," +
                " '1 day'::interval) dd) d )" +
                " dc left join galmeliohrms_holidays h " +
                "on dc.date = holidaydate :: date" +
                " left join galmeliohrms_shifts s " +
                "on s.shiftid = h.shiftid "+
                "inner join unibase_stages st on s.stageid = st.stageid inner join unibase_stagestatus ss on ss.stagestatusid = st.stagestatusid "+
                "left join galmeliohrms_attendance a on a.employeeid = dc.contactid" +
                " AND dc.date = a.checkin::date" +
                 " LEFT JOIN galmeliohrms_leaves l" +
                " on dc.contactid = l.employeeid AND dc.date = l.leavedate::date " +
                "left  join galmeliohrms_leaverequests lr on lr.leaverequestid = l.leaverequestid left join unibase_stages ls on ls.stageid = lr.stageid left join unibase_stagestatus lss  on lss.stagestatusid = ls.stagestatusid "+ 
                "  where ss.refstatusid = 3  and " +
                " dc.contactid in ('" + EmployeeId.ToString() + "')" +
                " group by dc.contactid)q";


            SelectOptions options = new SelectOptions { DefaultSort = "contactid", Query = select.ToString() };
            SelectResponse<Json> data = await GetJsonAsync(srequest.SortBy(new SortList { new Sort("contactid", Unibase.Data.Enums.SortOrder.Descending) }), "", options);
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            if (!string.IsNullOrEmpty(data.Result.Data))
                result = data.Result.Data.DeserializeJson<List<Dictionary<string, object>>>();

            return new SelectResponse<List<Dictionary<string, object>>> { Result = result, TotalRecords = data.TotalRecords };
        }


        /// <summary>
        /// Fetches the attendance settings row for ShiftId, adding this condition to the caller's
        /// filter.
        /// </summary>
        public async Task<SelectResponse<AttendanceSettings>> GetAttendanceSettingsAsync(SelectRequest request, long ShiftId)
        {
            Exp _exp = request.Filter();
            _exp &= Exp.Eq(AttendanceSettings.Property.ShiftId.ToString(), ShiftId);
            request.Filter(_exp);
            

            return await GetSingleAsync<AttendanceSettings>(request.SortBy(new SortList { new Sort("shiftid", Unibase.Data.Enums.SortOrder.Ascending) })); 
        }

        /// <summary>
        /// Returns biometric rows whose Date equals the given value exactly, including its time
        /// component, in ascending date order.
        /// </summary>
        public async Task<SelectResponse<List<BiometricAttendance>>> GetBiometericAttendanceAsync(SelectRequest request, DateTime Date)

        {
            Exp _exp = request.Filter();
            _exp &= Exp.Eq(BiometricAttendance.Property.Date.ToString(), Date);
            request.Filter(_exp);
            return await GetListAsync<BiometricAttendance>(request.SortBy(new SortList { new Sort("date", Unibase.Data.Enums.SortOrder.Ascending) }));
        }

        /// <summary>
        /// Saves one biometric row built from a loosely typed object posted to the API.
        /// </summary>
        [ActionMethod(ApiName = "biometeric attendance  ", AppName = "hrms", Description = " biometeric attendance   ", UniqueName = "galmelio_hrms_biometericattendance ", MethodName = "biometericattendance", ModuleName = "attendance", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveBiometericAttendanceAsync(ActionRequest request, ExpandoObject obj)
        {
            // The ExpandoObject is serialized to JSON and read back as BiometricAttendance, which
            // maps its members onto the entity's properties by name. Members the entity lacks are
            // ignored, and properties not supplied keep their defaults.
            return await SaveAsync<BiometricAttendance>(request.AddEntity<BiometricAttendance>(Newtonsoft.Json.JsonConvert.DeserializeObject<BiometricAttendance>(Newtonsoft.Json.JsonConvert.SerializeObject(obj))));
        }

        /// <summary>
        /// Looks up the regularization cutoff value from the settings of the employee's default
        /// branch, returning 0 when the contact is not found or the branch has no settings row.
        /// </summary>
        public async Task<short> getRegularizationCutoffDate(SelectRequest request, long EmployeeId)
        {
            // The contact manager is resolved from the dependency container, so this method relies
            // on an IContactManager registration.
            IContactManager ConManager = DependencyConfig.Resolve<IContactManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            SelectResponse<Contact> info = await ConManager.GetContactAsync(srequest, EmployeeId);
            short regularizationcutoffdate = 0;

            if (info.Result != null)
            {
                long DfBracchId = info.Result.DefaultBranchId;
                IDbContext dbcontext = DependencyConfig.Resolve<IDbContext>();
                Exp exp = Exp.Eq("branchid", DfBracchId);
                Select dselect = new Select()
                .Columns("regularizationcutoffdate")
                .From("galmeliohrms_settings")             
                .Where(exp);

                string dquery = dselect.ToString();
            
                // The query runs directly on the resolved IDbContext, with parameters rendered for
                // the default SQL dialect.
                DataTable regularizationcutoffdateinfo = await dbcontext.GetTableAsync(GetConnection(request), dquery, Unibase.Data.Enums.InstructionType.Text, dselect.GetParameters(SqlDialect.Default()));
                // When several settings rows share the branch id, each overwrites the previous
                // value, so the last row read wins.
                for (int i = 0; i < regularizationcutoffdateinfo.Rows.Count; i++)
                {
                    // The value goes through ToString before Convert.ToInt16. A database null
                    // becomes an empty string and throws FormatException, and a number outside the
                    // short range throws OverflowException.
                    regularizationcutoffdate = Convert.ToInt16(regularizationcutoffdateinfo.Rows[i]["regularizationcutoffdate"].ToString());
                }

            }

            return regularizationcutoffdate;

        }

        /// <summary>
        /// Returns the candidate with its name, contact details, job offer's designation and branch
        /// alias, and a gender label.
        /// </summary>
        [SelectMethod(ApiName = "getcandidatebyid", ParamName1 = "candidateid", AppName = "hrms", Description = "getcandidatebyid", UniqueName = "galmelio_hrms_hiring_getcandidatebyid", MethodName = "getcandidatebyid", ModuleName = "candidates", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetCandidateById(SelectRequest srequest, long CandidateId)
        {
            // Only candidates linked to a job offer are returned, because of the inner join, while
            // a missing designation or address leaves those columns null. Gender ids 1 and 2 map
            // to Male and Female, and any other id gives a null gender.
            string select = "select h.phaseid,d.designationid,j.branchid, firstname, lastname, email, contactnumber, candidateid, case when h.genderid =1 then initcap('Male') when h.genderid =2 then initcap('Female') end as gender, d.designationname, ca.aliasname as branchname,h.genderid from galmeliohrms_candidateinformation h inner join galmeliohrms_joboffers j on j.jobofferid =h.jobofferid  left outer join galmeliocrm_designations d on d.designationid =j.designationid left outer join GalmelioCrm_ContactAddress ca on ca.contactaddressid =j.branchid  where candidateid=" + CandidateId.ToString() + "";

            SelectOptions options = new SelectOptions { DefaultSort = "candidateid", Query = select.ToString() };
            SelectResponse<Json> data = await GetJsonAsync(srequest.SortBy(new SortList { new Sort("candidateid", Unibase.Data.Enums.SortOrder.Descending) }), "", options);
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            if (!string.IsNullOrEmpty(data.Result.Data))
                result = data.Result.Data.DeserializeJson<List<Dictionary<string, object>>>();

            return new SelectResponse<List<Dictionary<string, object>>> { Result = result, TotalRecords = data.TotalRecords };
        }


        /// <summary>
        /// Finds the hiring phase that comes right after PhaseId within the job offer, ordered by
        /// indexno.
        /// </summary>
        [SelectMethod(ApiName = "getnextphasebyjobofferidandphaseid", ParamName1 = "jobofferid", ParamName2 = "phaseid", AppName = "hrms", Description = "getnextphasebyjobofferidandphaseid", UniqueName = "galmelio_hrms_hiring_getnextphasebyjobofferidandphaseid", MethodName = "getnextphasebyjobofferidandphaseid", ModuleName = "candidates", PackageName = "galmelio")]
        public async Task<SelectResponse> GetNextPhaseByJobofferIdAndPhaseID(SelectRequest request, long jobOfferId, long PhaseId)
        {
            // The current phase is looked up first only to read its indexno.
            Select select = new Select()
               .Top(1)
              .AllColumns()
              .From("galmeliohrms_hiringphases")
              .Where(Exp.Eq("jobofferid", jobOfferId) & Exp.Eq("phaseid", PhaseId));

            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("jobofferid", jobOfferId));
            parameters.Add(new Parameter("phaseid", PhaseId));
            DataTable dt = await GetDataTableAsync(request, select, parameters);

            if (dt.Rows.Count > 0)
            {
                // For example, if the current phase has indexno 2, the second query fetches every
                // phase of the same offer with indexno 3.
                var _indexno = Convert.ToInt16(dt.Rows[0]["indexno"]);
                Select selectQ = new Select()
               .AllColumns()
              .From("galmeliohrms_hiringphases")
              .Where(Exp.Eq("jobofferid", jobOfferId) & Exp.Eq("indexno", _indexno + 1));
                // The parameter names match the column names used in the Where clause so the
                // values bind to them.
                List<Parameter> parameters1 = new List<Parameter>();
                parameters1.Add(new Parameter("jobofferid", jobOfferId));
                parameters1.Add(new Parameter("indexno", _indexno + 1));
                DataTable data = await GetDataTableAsync(request, selectQ, parameters1);

                // The table is converted with ToJson and then serialized again with
                // System.Text.Json, and that string becomes the Result. When no phase has the next
                // index, the table is empty but still serialized.
                var tabledata = data.ToJson();
                string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
                return new SelectResponse { Result = json };
                
            }
            else
            {
                // A null Result means the given phase was not found for this job offer.
                return new SelectResponse { Result = null };
            }
        }
    }
}
