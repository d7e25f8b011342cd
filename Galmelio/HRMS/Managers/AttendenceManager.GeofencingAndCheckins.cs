/*
 * Tracks employee attendance for geofenced check-ins. The get-or-create method first looks up
 * today's record for an employee at a location through GetAttendanceAsync. When none is found, it
 * loads the employee and their applicable shifts through getUserApplicableShiftsAsync, works out
 * early or late check-in minutes and saves a new attendance row. Other read methods filter
 * attendance by id, employee or date range, fetch one attendance log row, and aggregate present,
 * loss-of-pay and working-day counts with raw SQL. Several methods write their added conditions
 * back into the caller's SelectRequest through request.Filter(exp).
 */
using Galmelio.HRMS.Infos;
using Galmelio.Transact.Providers;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using System.Reflection.PortableExecutable;
using System.Text.Json;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Ex = System.Exception;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Collections;
using System.Threading.Tasks;
using System.Data;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using System.Linq;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {
        /// <summary>
        /// Gets today's attendance for a contact at a specific geofencing location, creating it if it doesn't exist.
        /// </summary>
        /// <param name="sRequest">The settings for querying and filtering the data.</param>
        /// <param name="ContactId">Unique identifier for the contact (employee).</param>
        /// <param name="GeofencingId">geofencing identifier</param>
        /// <returns>The matching attendance details, or the newly created attendance if no records match.</returns>
        /// <exception cref="Ex"> An exception that occurs during database queries</exception>
        public async Task<SelectResponse<Attendance>> GetOrCreateAttendanceByContactAndGeofencingAsync(SelectRequest sRequest, long ContactId, long GeofencingId)
        {
            // Zero ids are rejected before any query runs, and the error response carries the code
            // "0".
            if (ContactId == 0 || GeofencingId == 0)
                return SelectResponse<Attendance>.CreateErrorResponse("0", "Invalid Contact or GeofencingId Id");

            // The location condition goes onto sRequest first, so the lookup below combines it
            // with the employee and date conditions that GetAttendanceAsync adds.
            sRequest.Filter(Exp.Eq("geofencingid", GeofencingId));
            var aInfo = new SelectResponse<Attendance>();

            // Get attendance data for the current day
            aInfo = await GetAttendanceAsync(sRequest, ContactId, DateTime.UtcNow);

            // The action request used for the save is derived from the same select request.
            var aRequest = ActionRequest.FromRequest(sRequest);

            // These defaults are what get saved when no applicable shift is found: zero early
            // minutes, zero late minutes and not late.
            int earlyChekInMinutes = 0;
            int lateCheckInMinutes = 0;
            bool isLateCheckIn = false;

            // Create new attendance data if it doesn't exist
            if (aInfo.Result == null || aInfo == null)
            {

                // The contact manager is resolved from the dependency container only on the create
                // path, when no attendance exists yet.
                var contactManager = DependencyConfig.Resolve<IContactManager>();

                var empInfo = await contactManager.GetEmployeeAsync(sRequest, ContactId);

                // A failed employee lookup stops creation and passes that lookup's message back in
                // a new error response.
                if (empInfo.Status == ResponseStatus.Error)
                    return SelectResponse<Attendance>.CreateErrorResponse("0", empInfo.Message);

                var userShifts = await getUserApplicableShiftsAsync(sRequest, ContactId);

                // Only the first returned shift sets the expected start time.
                // getUserApplicableShiftsAsync sorts by shiftid ascending, so this is the lowest
                // shiftid. An empty or failed shift lookup keeps the zero defaults.
                if (userShifts.Result != null && userShifts.Result.Count > 0 && userShifts.Status != ResponseStatus.Error)
                {
                    // Only the time of day of the shift's fromtime is used; its date part is
                    // discarded.
                    DateTime actualCheckIn = Convert.ToDateTime(userShifts.Result[0]["fromtime"].ToString());

                    TimeSpan actualCheckInTime = actualCheckIn.TimeOfDay;
                    
                    // The check-in moment is the current UTC time of day, compared directly with
                    // the shift start's time of day.
                    TimeSpan userCheckInTime = DateTime.UtcNow.TimeOfDay;

                    // Example: with a shift starting at 09:30, a check-in at 09:05 gives 25 early
                    // minutes. A check-in at 09:42 gives 12 late minutes and marks the record as
                    // late.
                    if (actualCheckInTime > userCheckInTime) //Early Check-In
                    {
                        TimeSpan earlyCheckIn = (actualCheckInTime - userCheckInTime);

                        // Whole hours times 60 plus the minutes component, with seconds dropped: a
                        // gap of 1:05:50 gives 65. Both values are times of day, so the gap stays
                        // under 24 hours and the days component is always zero.
                        earlyChekInMinutes = (earlyCheckIn.Hours * 60) + earlyCheckIn.Minutes;
                    }
                    else //Late Check-In
                    {
                        isLateCheckIn = true;
                        TimeSpan lateCheckIn = (userCheckInTime - actualCheckInTime);

                        lateCheckInMinutes = (lateCheckIn.Hours * 60) + lateCheckIn.Minutes;
                    }
                }

                // Describes a new row in the attendance table whose key column attendanceid is
                // generated by the database. Id 0 marks it as not yet saved, and the insert is not
                // excluded from auditing.
                EntityOptions options = new EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = "galmeliohrms_attendance",
                    PkColumn = "attendanceid",
                    IsExcludeFromAudit = false,
                    Id = 0
                };

                // Keys are the attendance column names. statusid 1 and ispresent true are fixed
                // for every row created here, and empcode comes from the employee's CIN.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("statusid", 1);
                parameters.Add("checkin", DateTime.UtcNow);
                parameters.Add("employeeid", ContactId);
                parameters.Add("geofencingid", GeofencingId);
                parameters.Add("createddate", DateTime.Now);
                parameters.Add("empcode", empInfo.Result.CIN);
                parameters.Add("ispresent", true);
                parameters.Add("earlycheckin", earlyChekInMinutes);
                parameters.Add("latecheckin", lateCheckInMinutes);
                parameters.Add("islatecheckin", isLateCheckIn);

                var result = await _repository.SaveAsync(aRequest, options, parameters);

                // The save result is read as a dictionary, and the generated key is taken from its
                // "_Id" entry. Converting through a string handles whatever numeric type the entry
                // holds.
                var saveRes = result.Result as IDictionary<string, object>;

                // The returned Attendance carries only the new id; every other property keeps its
                // default value.
                Attendance info = new Attendance
                {
                    AttendanceId = Convert.ToInt64(Convert.ToString(saveRes["_Id"]))
                };

                // The new id is placed into the response object from the earlier lookup, so its
                // status and message are the ones that lookup produced.
                aInfo.Result = info;
                return aInfo;
            }
            // An existing record for today at this location is returned unchanged, and nothing is
            // saved.
            return aInfo;

        }


        /// <summary>
        /// Get the attendance for the user for a specific date.
        /// </summary>
        /// <param name="request">The settings for querying and filtering the data.</param>
        /// <param name="EmployeeId">Unique identifier for the Emploee.</param>
        /// <param name="date">The date for which you need the attendance information.</param>
        /// <returns>The matching Saved attendace information that occurred during database queries</returns>
        public async Task<SelectResponse<Attendance>> GetAttendanceAsync(SelectRequest request, long EmployeeId, DateTime date)
        {
            // The date is reduced to its date part and matched for equality against the Date
            // property. The employee and date conditions are ANDed onto whatever filter the
            // request already has.
            var _checkinDate = DateTimeHelper.ToDate(date);

            var exp = request.Filter();
            exp &= Exp.Eq(Attendance.Property.EmployeeId.ToString(), EmployeeId);
            exp &= Exp.Eq(Attendance.Property.Date.ToString(), _checkinDate);

            request.Filter(exp);
            // Sorting newest-created first means that, when several records share the same date,
            // the most recently created one leads the results passed to GetSingleAsync.
            request.SortBy(new SortList { new Sort("CreatedDate", Unibase.Data.Enums.SortOrder.Desc) });

            return await GetSingleAsync<Attendance>(request);
        }

        /// <summary>
        /// Finding an attendance log using the provided attendance ID.
        /// </summary>
        /// <param name="request">The settings for querying and filtering the data.</param>
        /// <param name="AttendanceId">AttendanceId</param>
        /// <returns>The matching attendancelog,if any,or an empty object if no records match.</returns>
        public async Task<DataTable> GetSingleAttendanceLogByAttendanceIdAsync(SelectRequest request, long AttendanceId)
        {
            // The filter on the request is not read here. Only the attendance id narrows the rows,
            // ordered by createddate, and Top(1) keeps a single row.
            var select = new Select("galmeliohrms_attendancelogs al")
                .Columns("attendancelogid,checkin,checkout,createddate")
                .Where(Exp.Eq("attendanceid", AttendanceId))
                .OrderBy("createddate", false)
                .Top(1);

            return await GetDataTableAsync(request, select, select.GetParameters(SqlDialect.Default()));
        }

        /// <summary>
        /// Retrieves attendance for a given date range.
        /// </summary>
        /// <param name="sRequest">The settings for querying and filtering the data.</param>
        public async Task<SelectResponse<DataTable>> GetAttendanceForEmployeeAsync(SelectRequest sRequest, long EmployeeId, DateTime FromDate, DateTime ToDate)
        {

            // Counts per employee over the inclusive date window. Full present days count 1,
            // half-day presents count 0.5 (count divided by 2 as a float), and approved paid
            // leaves count 1 each. Loss-of-pay days add the full and half counts. Working days
            // count holiday rows flagged isworkingday for shifts assigned to the employee and
            // approved (refstatusid 3). Coalesce turns unmatched joins into 0. Example: 18 full
            // days, 3 half days and 1 paid leave give 18 + 1.5 + 1 = 20.5 present days.
            string select = $"select coalesce(fulldaypresentcount, 0) + coalesce(halfdaypresentcount, 0) + coalesce(PaidLeavescount, 0) as presentdays ,coalesce(fulldaylopcount, 0) + coalesce(halfdaylopcount, 0) as lopdays,workingdaycount as totalworkingdays,e.employeeid from galmeliocrm_employees e left join(select count(*) as fulldaypresentcount,employeeid from galmeliohrms_attendance where ispresent = true and ishalfday = false and islop = false and date(checkin) between '{FromDate:yyyy-MM-dd}' and'{ToDate:yyyy-MM-dd}' group by employeeid)fpc on e.employeeid = fpc.employeeid left join(select count(*)/ 2::float as halfdaypresentcount,employeeid from galmeliohrms_attendance where ispresent = true and ishalfday = true  and date(checkin) between '{FromDate:yyyy-MM-dd}' and'{ToDate:yyyy-MM-dd}' group by employeeid)hpc on e.employeeid = hpc.employeeid left join(select count(*) as fulldaylopcount,employeeid from galmeliohrms_attendance where ispresent = false and ishalfday = false and islop = true and date(checkin) between '{FromDate:yyyy-MM-dd}' and'{ToDate:yyyy-MM-dd}' group by employeeid) flc on e.employeeid = flc.employeeid left join(select count(*)/ 2::float as halfdaylopcount,employeeid from galmeliohrms_attendance where ispresent = true and ishalfday = true and islop = true and date(checkin) between '{FromDate:yyyy-MM-dd}' and'{ToDate:yyyy-MM-dd}' group by employeeid) hlc on hlc.employeeid = e.employeeid left join(select count(*) as workingdaycount,employeeid from Galmeliohrms_holidays h inner join galmeliohrms_employeeshifts es on h.shiftid = es.shiftid inner join galmeliohrms_shifts sh on sh.shiftid = es.shiftid inner join unibase_stages s on s.stageid = sh.stageid inner join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where ss.refstatusid in (3) and h.isworkingday = true and date(holidaydate) between '{FromDate:yyyy-MM-dd}' and'{ToDate:yyyy-MM-dd}' group by employeeid) wc on e.employeeid = wc.employeeid left join(select count(*) as PaidLeavescount,l.employeeid from galmeliohrms_leaverequests lq inner join galmeliohrms_leaves l on l.leaverequestid = lq.leaverequestid inner join galmeliohrms_leavetypes lt on lt.leavetypeid = lq.leavetypeid inner join unibase_stages s on s.stageid = lq.stageid inner join unibase_stagestatus ss on s.stagestatusid = ss.stagestatusid where lt.leaveapplytypeid in(1) and ss.refstatusid in (3) and date(leavedate) between '{FromDate:yyyy-MM-dd}' and'{ToDate:yyyy-MM-dd}' group by l.employeeid) plc on plc.employeeid = e.employeeid where e.employeeid = @employeeid";

            List<Parameter> parameters = new List<Parameter>();
            // The employee id is bound as a parameter, while the dates are formatted into the text
            // as yyyy-MM-dd, so only their date parts count.
            parameters.Add(new Parameter("@employeeid", EmployeeId));

            var dt = await GetDataTableAsync(sRequest, select, parameters);

            SelectResponse<DataTable> response = new SelectResponse<DataTable>();
            response.Result = dt;
            // Each joined subquery is grouped by employee, giving at most one row per employee.
            // TotalRecords is therefore 1 when the employee row exists and 0 otherwise.
            response.TotalRecords = dt.Rows.Count;

            return response;
        }

        #region Action Methods
        /// <summary>
        /// Delegates creation of the posted form object to FormActionProvider.CreateAsync. Only
        /// that call's status and message are copied back; the result is always null.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "add Geofencing User", AppName = "hrms", Description = "getuserapplicableshifts", UniqueName = "galmelio_hrms_attendance_addgeofencinguser", MethodName = "addgeofencinguser", ModuleName = "attendence", PackageName = "galmelio")]
        public async Task<Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> AddGeofencingUser(Unibase.Platform.Data.ActionRequest request, ExpandoObject obj)
        {
            var response = new Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>();
            FormActionProvider _provider = new FormActionProvider();
            var fResponse = await _provider.CreateAsync(request, obj);
            response.Status = fResponse.Status;
            response.Message = fResponse.Message;
            response.Result = null;
            return response;
        }

        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "Attendence checkin ", AppName = "Hrms", Description = "Attendence checkin ", UniqueName = "Galmelio_hrms_Attendence_checkin", MethodName = "SaveCheckInDetails", ModuleName = "Attendence", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveCheckInDetailsAsync(ActionRequest request, ExpandoObject obj)
        {
            return ActionResponse.CreateSuccessResponse("Attendence saved successfully", null);
        }

        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "Attendence checkOut", AppName = "Hrms", Description = "Attendence checkOut", UniqueName = "Galmelio_hrms_Attendence_checkOut", MethodName = "SaveCheckOutDetails", ModuleName = "Attendence", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveCheckOutDetailsAsync(ActionRequest request, ExpandoObject obj)
        {
            return ActionResponse.CreateSuccessResponse("Attendence saved successfully", null);
        }
        #endregion

        #region Select Methods
        /// <summary>
        /// Adds an attendance-id equality onto the caller's existing filter. Any conditions already
        /// on the request still apply, so they can exclude the requested record.
        /// </summary>
        public async Task<SelectResponse<Attendance>> GetAttendanceByAttendanceIdAsync(SelectRequest request, long AttendanceId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Attendance.Property.AttendanceId.ToString(), AttendanceId);

            request.Filter(exp);

            return await GetSingleAsync<Attendance>(request);

        }
        #endregion

        #region Delete Methods
        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "includedemployees Delete", AppName = "Hrms", ParamName1 = "id", Description = "Delete", UniqueName = "galmelio_hrms__Deleteincludedemployees", MethodName = "DeleteIncludedEmployees", ModuleName = "presentbydefault", PackageName = "galmelio")]
        public async Task<Unibase.Platform.Data.ActionResponse> DeleteIncludedEmployeesAsync(Unibase.Platform.Data.ActionRequest arequest, long Id)
        {
            var aresponse = new Unibase.Platform.Data.ActionResponse();
            // Removes the default-attendee row directly with a parameterized statement. The
            // success message is set after execution, whatever number of rows matched.
            var delete = "delete from galmeliohrms_defaultattendees where attendeeid=@attendeeid";
            var parameters = new List<Parameter> { new Parameter("@attendeeid", Id) };
            await _dbContext.ExecuteAsync(GetConnection(arequest), delete, InstructionType.Sql, parameters);
            aresponse.Message = "includedemployees  Deleted Successfully";
            aresponse.Status = Unibase.Platform.Data.ResponseStatus.Success;
            return aresponse;
        }

        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "includedemployeesshifts Delete", AppName = "Hrms", ParamName1 = "employeeshiftid", Description = "Delete", UniqueName = "galmelio_hrms__deleteincludedemployeesshifts", MethodName = "deleteincludedemployeeshift", ModuleName = "shifts", PackageName = "galmelio")]
        public async Task<Unibase.Platform.Data.ActionResponse> DeleteIncludedEmployeesShiftsAsync(Unibase.Platform.Data.ActionRequest request, long EmployeeShiftId)
        {
            // An id of zero skips the delete, but the same success response is still returned.
            if (EmployeeShiftId != 0)
            {
                var entityoptions = new Unibase.Platform.Data.EntityOptions
                {
                    TableName = "galmeliohrms_employeeshifts ",
                    PkColumn = "employeeshiftid",
                    Id = EmployeeShiftId
                };
                await _repository.DeleteAsync(request, entityoptions);
            }
            return ActionResponse.CreateSuccessResponse("Employee Shift Deleted Successfully", null);
        }
        #endregion


        [Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getemployeecheckincheckoutdetails", ParamName1 = "employeeid", ParamName2 = "checkin", ParamName3 = "checkout", AppName = "hrms", Description = "getemployeecheckincheckoutdetails", UniqueName = "galmelio_hrms_attendance_getemployeecheckincheckoutdetails", MethodName = "getemployeecheckincheckoutdetails", ModuleName = "attendence", PackageName = "galmelio")]

        public async Task<Unibase.Platform.Data.SelectResponse<List<Attendance>>> GetEmployeeCheckinCheckoutDetailsAsync(Unibase.Platform.Data.SelectRequest request, long EmployeeId, DateTime fromDate, DateTime ToDate)
        {
            // ToDate is moved one day forward and both bounds are reduced to dates. A range from
            // the 1st to the 3rd therefore covers check-ins from the start of the 1st up to the
            // start of the 4th, which includes all of the 3rd.
            var addDay = ToDate.AddDays(1);
            var _formDate = DateTimeHelper.ToDate(fromDate);
            var _toDate = DateTimeHelper.ToDate(addDay);

            var exp = request.Filter();

            exp &= Exp.Eq(Attendance.Property.EmployeeId.ToString(), EmployeeId);
            exp &= Exp.Between(Attendance.Property.CheckInUTC.ToString(), _formDate, _toDate);

            request.Filter(exp);

            // Results come newest-created first, and the employee and range conditions are
            // combined with the caller's filter.
            request.SortBy(new SortList { new Sort(Attendance.Property.CreatedDate.ToString(), Unibase.Data.Enums.SortOrder.Desc) });

            var infoList = await GetListAsync<Attendance>(request);

            return infoList;
        }

        /// <summary>
        /// Finds approved shifts matching the employee's department or default branch. The
        /// department is reached through the employee's designation row, and the branch through
        /// their contact row. Matching shifts are ordered by shiftid and returned as a list of
        /// column-name dictionaries parsed from the JSON result.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getuserapplicableshifts", ParamName1 = "employeeid", AppName = "hrms", Description = "getuserapplicableshifts", UniqueName = "galmelio_hrms_attendance_getuserapplicableshifts", MethodName = "getuserapplicableshifts", ModuleName = "attendence", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> getUserApplicableShiftsAsync(SelectRequest request, long EmployeeId)
        {
            // These stay empty strings when the designation or contact lookup finds no row, and
            // are then used as-is in the Like conditions below.
            var department = "";
            var branches = "";

            //Get User Department Id
            var contactmanager = DependencyConfig.Resolve<IContactManager>();
            var employeeinfo = await contactmanager.GetEmployeeAsync(request, EmployeeId);

            var dbcontext = DependencyConfig.Resolve<IDbContext>();
            // The department is not read from the employee record itself; it comes from the
            // departmentid of the employee's designation.
            var dexp = Exp.Eq("designationid", employeeinfo.Result.DesignationId);
            var dselect = new Select()
                .AllColumns()
                .From("galmeliocrm_designations")
                .Where(dexp);

            string dquery = dselect.ToString();
            // The query text and its parameters both come from the same Select object with the
            // default dialect, so the placeholders in the text line up with the bound values.
            var designationdata = await dbcontext.GetTableAsync(GetConnection(request), dquery, InstructionType.Sql, dselect.GetParameters(SqlDialect.Default()));

            if (designationdata.Rows.Count > 0)
            {
                department = designationdata.Rows[0]["departmentid"].ToString();
            }

            //Get the user's branch ID
            var ubexp = Exp.Eq("contactid", EmployeeId);
            var ubselect = new Select()
                .AllColumns()
                .From("galmeliocrm_contacts")
                .Where(ubexp);

            string ubquery = ubselect.ToString();
            var userbranchdata = await dbcontext.GetTableAsync(GetConnection(request), ubquery, InstructionType.Sql, ubselect.GetParameters(SqlDialect.Default()));

            if (userbranchdata.Rows.Count > 0)
            {
                // The branch is the defaultbranchid of the contact row whose contactid equals the
                // employee id.
                branches = userbranchdata.Rows[0]["defaultbranchid"].ToString();
            }

            Select select;

            // Shifts are joined to their stage and stage status so the approval status,
            // refstatusid, can be filtered on.
            select = new Select()
                .AllColumns()
                .From("galmeliohrms_shifts sh")
                .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "sh.stageid"))
                .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"));

            var exp = request.Filter();

            var dexpd = Exp.Like("departments", department);
            var dexpb = Exp.Like("branches", branches);

            // A shift qualifies when either its departments or its branches column matches; both
            // are not required. Only stage statuses with refstatusid 3 are kept.
            exp &= Exp.Or(dexpd, dexpb);
            exp &= Exp.Eq("refstatusid", 3);
            request.Filter(exp);

            // The join query carries no WHERE clause of its own. The department, branch and status
            // conditions travel on the request filter, and the query text is passed with null
            // parameters.
            var options = new SelectOptions
            {
                DefaultSort = "shiftid",
                Parameters = null,
                Query = select.ToString(),
                __TableName = ""
            };

            // Ascending shiftid order puts the lowest shiftid first, which is the shift whose
            // start time the get-or-create method uses.
            request.SortBy(new SortList { new Sort("shiftid", Unibase.Data.Enums.SortOrder.Asc) });

            var data = await GetJsonAsync(request, "", options);

            //deserialize the data
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            // Empty JSON leaves an empty list rather than null, so the get-or-create method's
            // Count check sees zero shifts. TotalRecords is copied from the JSON response.
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);

            var response = new SelectResponse<List<Dictionary<string, object>>>();
            response.Result = result;
            response.TotalRecords = data.TotalRecords;

            return response;
        }
    }
}
