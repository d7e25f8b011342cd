/*
 * Records employee attendance against the HRMS attendance and attendance-log tables, marks
 * absentees for a working day, and reads check-in, attendance and payable-day data for an
 * employee. Each save method opens a transaction through the request and commits only when that
 * call started it locally. New rows are built as column dictionaries with EntityOptions and passed
 * to _repository.SaveAsync. Changes to existing rows go through Update statements run by
 * _repository.ExecuteAsync. The select methods add their own conditions to the filter already on
 * the incoming SelectRequest and sort newest first, so they change the request they are given.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.HRMS.Infos;
using Galmelio.HRMS.Leaves.Requests;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager :BaseManager,IAttendenceManager
    {
        #region Save
        /// <summary>
        /// Creates an attendance row plus its first log row when obj.AttendanceId is 0. Otherwise
        /// it rewrites the times on that attendance row and appends a new log row. It uses the
        /// installed app, the employee record and the follower manager along the way.
        /// </summary>
        public async Task<ActionResponse> SavePresentbyDefaultAttendenceAsync(ActionRequest request, AttendanceRequest obj)
        {
            // Every commit below is guarded by requestTrans.StartedLocal, so a transaction begun
            // outside this call is not committed here.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var srequest = SelectRequest.FromRequest(request);
                long attendanceId = 0;
                var _appManager = DependencyConfig.Resolve<IAppManager>();
                // The installed app is looked up by its fixed unique name, and its id is stamped
                // on each attendance and log row written below.
                var _appInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_HRMs_Attendance_App_Attendance");
                var _installedAppId = _appInfo.Result.InstalledAppId;
                long Employeeid = obj.EmployeeId;
                long refid = obj.RefId;
                long Attendanceid = obj.AttendanceId;
                var EmpManager = DependencyConfig.Resolve<IContactManager>();
                var Response = await EmpManager.GetEmployeeAsync(srequest, Employeeid);
                // The employee's code is read once and stored on the new attendance row as
                // empcode.
                var Employeecode = Response.Result.Code;
                DateTime CheckIn = Convert.ToDateTime(obj.CheckIn);
                DateTime CheckOut = Convert.ToDateTime(obj.CheckOut);
                // Only the Hours and Minutes components of the span are used, so whole days are
                // dropped. For example, 09:00 to 17:30 gives 8*60+30 = 510, while a 25-hour span
                // gives 60. A checkout earlier than the check-in gives a negative total.
                TimeSpan Duration = (CheckOut - CheckIn);
                int TotalHours = Duration.Hours;
                int TotalMinutes = Duration.Minutes;
                TotalMinutes = (TotalHours * 60) + (TotalMinutes);
                // The attendance row and its log row in both paths are written with this same
                // status id.
                int statusId = 1; 
                var options = new EntityOptions();
                Dictionary<string, object> dict = new Dictionary<string, object>();
                // An AttendanceId of 0 means a new record. Any other value is treated as the id of
                // an existing attendance row to update.
                if ( Attendanceid == 0)
                {
                    options.Id = 0;
                    options.IsNewEntity = true;
                    dict.Add("__IsNewEntity", true);
                    dict.Add("__Id", 0);
                    options.IsIdentity = true;
                    options.PkColumn = "Attendanceid";
                    options.TableName = "galmeliohrms_attendance";
                    dict.Add("statusid", statusId);
                    dict.Add("Checkin", CheckIn);
                    dict.Add("Checkout", CheckOut);
                    dict.Add("Employeeid", obj.EmployeeId);
                    dict.Add("refid", obj.RefId);
                    dict.Add("empcode", Employeecode);
                    dict.Add("totalminutes", TotalMinutes);
                    dict.Add("description", obj.Description);
                    // New rows from this path are always marked present with on-time check-in and
                    // check-out, whatever the times are.
                    dict.Add("ispresent", true);
                    dict.Add("shiftid", obj.ShiftId);
                    dict.Add("isontimecheckout", true);
                    dict.Add("isontimecheckin", true);
                    dict.Add("installedappid", _installedAppId);
                    var Result = await _repository.SaveAsync(request, options, dict);
                    if (Result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();
                        return ActionResponse.CreateErrorResponse("417", "Attendance saved failed.");
                    }
                    var dictObjres = Result.Result as IDictionary<string, object>;
                    // The generated primary key is read back from the "_Id" entry of the
                    // dictionary that SaveAsync returns. It becomes the foreign key for the
                    // follower and the log row.
                    attendanceId = Convert.ToInt64(dictObjres["_Id"].ToString());
                    string id = obj.EmployeeId.ToString();
                    var followerManager = DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.IFollowerManager>();               
                    // The employee is registered as a follower of the new attendance record, using
                    // the record id as FollowId.
                    var requestFollower = new Unibase.Platform.Forms.Requests.Follower() { ContactIds = id, IsManager = false, IsSystemGenerated = false, FollowId = Convert.ToInt64(attendanceId) };
                    await followerManager.SaveFollowerAsync(request, requestFollower);
                    // When a non-zero id came back, a first log row is inserted with the same
                    // times and minutes, the transaction is committed, and the response carries no
                    // data.
                    if (attendanceId != 0)
                    {
                        var options1 = new EntityOptions();
                        Dictionary<string, object> dict1 = new Dictionary<string, object>();
                        options1.Id = 0;
                        options1.IsNewEntity = true;
                        dict1.Add("__IsNewEntity", true);
                        dict1.Add("__Id", 0);
                        options1.IsIdentity = true;
                        options1.PkColumn = "attendancelogid";
                        options1.TableName = "galmeliohrms_attendancelogs";
                        dict1.Add("statusid", statusId);
                        dict1.Add("Checkin", CheckIn);
                        dict1.Add("Checkout", CheckOut);
                        dict1.Add("Attendanceid", attendanceId);
                        dict1.Add("totalminutes", TotalMinutes);
                        dict1.Add("Attendancetypeid", obj.AttendanceTypeId);
                        dict1.Add("installedappid", _installedAppId);
                        var Result1 = await _repository.SaveAsync(request, options1, dict1);
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();
                        return ActionResponse.CreateSuccessResponse(" saved successfully", null);
                    }
                    // This is reached only when the generated id read back as 0. No log row is
                    // written on this path and no commit happens before it returns.
                    return ActionResponse.CreateSuccessResponse(" saved successfully", Result.Result);
                }
               
                else
                {
                    // Only the check-in, check-out, total minutes and refid of the existing row
                    // change. Shift, description and presence flags keep their stored values.
                    Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                    var Update = new Update("Galmeliohrms_Attendance");
                    parameters.Add("Checkin", CheckIn);
                    parameters.Add("Checkout", CheckOut);
                    parameters.Add("totalminutes", TotalMinutes);
                    parameters.Add("refid", obj.RefId);
                    Update.Values(parameters).Where(Exp.Eq("attendanceid", Attendanceid));
                    {
                        var Result = await _repository.ExecuteAsync(request, Update);
                        if (Result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                            return ActionResponse.CreateErrorResponse("417", "Attendance update failed.");
                        // Log rows of this attendance whose Checkout equals 1900-01-01 00:00:00
                        // are looked up next.
                        DateTime CheckOutTime = Convert.ToDateTime("1900-01-01 00:00:00");
                        Exp exp1 = Exp.Eq("Attendanceid", Attendanceid);
                        exp1 &= Exp.Eq("Checkout", CheckOutTime);
                        var query = new Select().AllColumns().From("galmeliohrms_attendancelogs").Where(exp1);
                        List<Parameter> parameters1 = new List<Parameter>();
                        parameters1.Add(new Parameter("Attendanceid", Attendanceid));
                        parameters1.Add(new Parameter("Checkout", CheckOutTime));
                        var dt = await GetDataTableAsync(srequest, query, parameters1);
                        // If such a row exists, only the first one returned has its CheckOut
                        // rewritten to 0001-01-01 00:00:00 (DateTime.MinValue). The result of that
                        // update is not checked.
                        if (dt.Rows.Count != 0)
                        {
                            DateTime date = Convert.ToDateTime("0001-01-01 00:00:00");
                            long attendancelogid = (string.IsNullOrEmpty(dt.Rows[0]["attendancelogid"].ToString()) ? 0 : Convert.ToInt64(dt.Rows[0]["attendancelogid"]));
                            Dictionary<string, Object> parameter = new Dictionary<string, Object>();
                            var update2 = new Update("galmeliohrms_attendancelogs");
                            parameter.Add("CheckOut", date);
                            update2.Values(parameter).Where(Exp.Eq("attendancelogid", attendancelogid));
                            var updatedata = await _repository.ExecuteAsync(request, update2);
                        }
                        {
                            // A new log row with the submitted times is always appended in the
                            // update path, so each update adds one more log entry.
                            var options1 = new EntityOptions();
                            Dictionary<string, object> dict1 = new Dictionary<string, object>();
                            options1.Id = 0;
                            options1.IsNewEntity = true;
                            dict1.Add("__IsNewEntity", true);
                            dict1.Add("__Id", 0);
                            options1.IsIdentity = true;
                            options1.PkColumn = "attendancelogid";
                            options1.TableName = "galmeliohrms_attendancelogs";
                            dict1.Add("statusid", statusId);
                            dict1.Add("Checkin", CheckIn);
                            dict1.Add("Checkout", CheckOut);
                            dict1.Add("Attendanceid", Attendanceid);
                            dict1.Add("totalminutes", TotalMinutes);
                            dict1.Add("Attendancetypeid", obj.AttendanceTypeId);
                            dict1.Add("installedappid", _installedAppId);
                            var Result1 = await _repository.SaveAsync(request, options1, dict1);
                            if (Result1.Status == Unibase.Platform.Data.ResponseStatus.Error)
                                return ActionResponse.CreateErrorResponse("417", "Attendance update failed.");
                        }
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();
                        // The success response carries the result of the attendance Update, not
                        // the new log row.
                        return ActionResponse.CreateSuccessResponse(" Updated successfully", Result.Result);
                    }
                }
            }
        }
        #endregion

        #region  Select method



        /// <summary>
        /// Narrows the caller's existing filter to one employee and returns that employee's
        /// attendance records, newest CreatedDate first.
        /// </summary>
        public async Task<SelectResponse<List<Infos.Attendance>>> GetAttendanceByEmployeeIdAsync(SelectRequest request, long EmployeeId)
        {
            var filter = request.Filter();
            filter = filter & Exp.Eq(Attendance.Property.EmployeeId.ToString(), EmployeeId);
            request.Filter(filter);
            request.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort(Attendance.Property.CreatedDate.ToString(), Unibase.Data.Enums.SortOrder.Descending) });
            var infoList = await GetListAsync<Infos.Attendance>(request);
            return infoList;
        }
        #endregion


        #region Save absence
        [ActionMethod(ApiName = "api to save default attendence", Description = "api to save default attendence", AppName = "hrms", PackageName = "galmelio", ModuleName = "attendence", MethodName = "savedefaultattendance", ParamName1 = "attendancedate", UniqueName = "Galmelio_hrms_save_defaultattendance")]
        public async Task<ActionResponse> SaveDefaultAttendanceAsync(ActionRequest request, DateTime AttendanceDate)
        {         
            return ActionResponse.CreateSuccessResponse(" Updated successfully", null);
        }
        #endregion
        #region Save absences
        /// <summary>
        /// Marks absences for one day across all employees whose stage status has refstatusid 3 or
        /// 4, for days the holiday manager reports as working days.
        /// </summary>
        [ActionMethod(ApiName = "saveAbsentees Employees", Description = "saveAbsentees Employees", AppName = "hrms", PackageName = "galmelio", ModuleName = "Attendance", MethodName = "saveAbsentees", ParamName1 = "Date", UniqueName = "Galmelio_hrms__saveAbsenteesEmployees")]
        public async Task<ActionResponse> saveAbsenteesAsync(ActionRequest request, DateTime Date)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                // Only the date part of the input is used, so any time of day passed in is
                // ignored.
                DateTime Date1 = Date.Date;
                var srequest = SelectRequest.FromRequest(request);
                var HolidayManager = DependencyConfig.Resolve<IHolidayManager>();
                    var workingDay = await HolidayManager.GetWorkingDayAsync(srequest,Date1);
                    // When no working day is returned for that date, nothing is written, no commit
                    // happens, and a success response is still returned.
                    if (workingDay.Result.Count != 0)
                    {
                    var select = new Select().AllColumns().From("galmeliocrm_employees e")
                                            .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
                                            .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"));
                    var exp = srequest.Filter();
                    // The stage-status condition is ANDed onto any filter already on the request
                    // and also stored back on srequest.
                    exp &= Exp.In("ss.refstatusid", new int[] { 3, 4 });
                    srequest.Filter(exp);
                    var selectquery = select.Where(exp).ToString();
                   
                    var dbcontext = DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                    var dt = await dbcontext.GetTableAsync(GetConnectionAsync(srequest), selectquery, Unibase.Data.Enums.InstructionType.Select, select.GetParameters(SqlDialect.Default()));
                    IAttendenceManager AttendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each employee gets a fresh SelectRequest, so the employee-status filter
                        // stored on srequest is not carried into the shift, attendance and leave
                        // lookups.
                        var ssrequest = SelectRequest.FromRequest(request);
                        // An empty employeeid cell becomes 0 instead of failing conversion.
                        long EmployeeId = (string.IsNullOrEmpty(dt.Rows[i]["employeeid"].ToString()) ? 0 : Convert.ToInt64(dt.Rows[i]["employeeid"]));
                        string EmployeeCode = dt.Rows[i]["code"].ToString();
                        var Shifts = await AttendenceManager.getUserApplicableShiftsAsync(ssrequest, EmployeeId);
                        // Employees with no applicable shift are skipped. Otherwise the first
                        // shift returned supplies the shiftid.
                        if (Shifts.Result.Count != 0)
                        {
                            long shiftid = Convert.ToInt64(Shifts.Result[0]["shiftid"].ToString());
                            var attendanceInf = await GetAttendanceAsync(ssrequest, EmployeeId, Date1);
                            ILeaveManager leaveManager = DependencyConfig.Resolve<ILeaveManager>();
                            var leaveInfo = await leaveManager.GetApprovedLeaveByEmployeeidAndDateAsync(ssrequest, EmployeeId, Date1);
                            // The day counts as loss of pay only when no approved leave exists for
                            // the employee on that date.
                            bool islop = false;
                            if (leaveInfo.Result.Count == 0)
                            {
                                islop = true;
                            }
                            // With no attendance for the date, an absent row is inserted with
                            // check-in and check-out both set to midnight of that date and islop
                            // as computed above.
                            if (attendanceInf.Result == null)
                            {
                                var options = new EntityOptions();
                                Dictionary<string, object> dict = new Dictionary<string, object>();
                                options.Id = 0;
                                options.IsNewEntity = true;
                                dict.Add("__IsNewEntity", true);
                                dict.Add("__Id", 0);
                                options.IsIdentity = true;
                                options.PkColumn = "Attendanceid";
                                options.TableName = "galmeliohrms_attendance";
                                dict.Add("statusid", 1);
                                dict.Add("Checkin", Date1);
                                dict.Add("Checkout", Date1);
                                dict.Add("Employeeid", EmployeeId);
                                dict.Add("empcode", EmployeeCode);
                                dict.Add("ispresent", false);
                                dict.Add("islop", islop);
                                dict.Add("shiftid", shiftid);
                                var Result = await _repository.SaveAsync(request, options, dict);
                            }
                            else if (attendanceInf.Result.IsHalfDay & islop)
                            {
                                Dictionary<string, Object> parameters = new Dictionary<string, Object>();
                                var Update = new Update("Galmeliohrms_Attendance");
                                parameters.Add("islop", islop);
                                Update.Values(parameters).Where(Exp.Eq("attendanceid", attendanceInf.Result.AttendanceId));
                                var ds = await _repository.ExecuteAsync(request, Update);
                            }
                        }
                    }                    
                    // The commit covers all inserts and updates made in the loop, and only when
                    // this call started the transaction.
                    if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();
                    }              
                return ActionResponse.CreateSuccessResponse(" Updated successfully", null);
            }
        }
        #endregion
        /// <summary>
        /// Returns an employee's open check-ins for a given day. These are records whose
        /// CheckOutDate equals DateTimeHelper.GetMinDate() and whose CheckInDate is the date part
        /// of Date, newest CreatedDate first.
        /// </summary>
        public async Task<SelectResponse<List<AttendanceCheckinDetails>>> getLoginDetailsAsync(SelectRequest request, long EmployeeId,DateTime Date)
        {
            DateOnly _checkOutDate = DateTimeHelper.GetMinDate();
            DateOnly _checkInDate = DateTimeHelper.ToDate(Date);
            var filter = request.Filter();
            filter = filter & Exp.Eq(AttendanceCheckinDetails.Property.EmployeeId.ToString(), EmployeeId);
            filter = filter & Exp.Eq(AttendanceCheckinDetails.Property.CheckOutDate.ToString(), _checkOutDate);
            filter=filter & Exp.Eq(AttendanceCheckinDetails.Property.CheckInDate.ToString(), _checkInDate);
            request.Filter(filter);
            request.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort(Attendance.Property.CreatedDate.ToString(), Unibase.Data.Enums.SortOrder.Descending) });
            var infoList = await GetListAsync<AttendanceCheckinDetails>(request);
            return infoList;
        }
        #region  getLoginData Select method


        /// <summary>
        /// Returns the same open check-in query as getLoginDetailsAsync, with the check-in date
        /// fixed to the current UTC date rather than a caller-supplied day.
        /// </summary>
        [SelectMethod(ApiName = " getLog in data  ", AppName = "Hrms", PackageName = "galmelio", ModuleName = "attendence", MethodName = "getLogindata", Description = " getLogindata ", ParamName1 = "employeeid", UniqueName = "Galmelio_hrms_Attendence_ getLogindata")]
        public async Task<SelectResponse<List<AttendanceCheckinDetails>>> getLogindataAsync(SelectRequest request, long EmployeeId)
        {
            DateOnly _checkOutDate = DateTimeHelper.GetMinDate();
            DateOnly _checkInDate = DateTimeHelper.ToDate(DateTime.UtcNow);
            var filter = request.Filter();
            filter = filter & Exp.Eq(AttendanceCheckinDetails.Property.EmployeeId.ToString(), EmployeeId);
            filter = filter & Exp.Eq(AttendanceCheckinDetails.Property.CheckOutDate.ToString(), _checkOutDate);
            filter = filter & Exp.Eq(AttendanceCheckinDetails.Property.CheckInDate.ToString(), _checkInDate);
            request.Filter(filter);
            request.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort(Attendance.Property.CreatedDate.ToString(), Unibase.Data.Enums.SortOrder.Descending) });
            var infoList = await GetListAsync<AttendanceCheckinDetails>(request);
            return infoList;
        }
        #endregion



        #region getAttendancebyUserSelect method


        /// <summary>
        /// Returns one employee's payable days, loss-of-pay days and their difference, computed
        /// from holidays, shift assignments and attendance.
        /// </summary>
        [SelectMethod(ApiName = " get Attendance By User  ", AppName = "Hrms", PackageName = "galmelio", ModuleName = "attendence", MethodName = "getAttendanceByUser", Description = " getAttendanceByUser ", ParamName1 = "employeeid", UniqueName = "Galmelio_hrms_Attendence_getAttendanceByUser")]
        public async Task<SelectResponse<List<System.Collections.Generic.Dictionary<string, object>>>> getAttendanceByUserAsync(Unibase.Platform.Data.SelectRequest request,long Employeeid)
        {

            // payabledays counts holiday rows with issytemgenerated true for each employee's
            // shift. lopdays counts attendance rows with islop true, grouped per employee, and
            // defaults to 0. For example, 22 payable and 2 lop days give actualdays 20. The
            // employee id is appended to the SQL text as its number.
            string select = "select employeeid,payabledays,lopdays,(payabledays-lopdays) as actualdays from(select es.employeeid, es.shiftid, count(case when issytemgenerated = true then 0 end) as payabledays," +
                "coalesce(max(a.lopdays), 0) as lopdays from galmeliohrms_holidays h left join galmeliohrms_employeeshifts es on es.shiftid = h.shiftid left join (select employeeid, count(case when islop = true then 0 end) as lopdays from galmeliohrms_attendance group by employeeid) a on " +
                "a.employeeid = es.employeeid left join galmeliocrm_employees emp on emp.employeeid =  a.employeeid group by es.employeeid, es.shiftid)q where employeeid = "+ Employeeid.ToString();
            // The raw query is passed as SelectOptions.Query with no parameters and an empty table
            // name, so GetJsonAsync runs this text.
            var options = new Unibase.Platform.Data.SelectOptions() { DefaultSort = "employeeid" ,__TableName = "",Query= select.ToString(),Parameters = null };
            request.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort("employeeid", Unibase.Data.Enums.SortOrder.Ascending) });
            var data = await GetJsonAsync(request,"",options);
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            // When no JSON comes back, the response holds an empty list instead of null.
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = data.Result.Data.DeserializeJson<List<Dictionary<string, object>>>();
            var dict = new Unibase.Platform.Data.SelectResponse<List<System.Collections.Generic.Dictionary<string, object>>>();
            dict.Result = result;
            // TotalRecords is copied from the JSON result so paging information is kept in the
            // returned response.
            dict.TotalRecords = data.TotalRecords;
            return dict;
        }
        #endregion
    }

}
