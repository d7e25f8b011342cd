/*
 * Saves an approved attendance regularization as attendance data. It measures the worked span and
 * compares it with the employee's first applicable shift and that shift's attendance settings to
 * get present, half-day and early, late and on-time flags with their minute counts. It then
 * inserts or updates the attendance row, appends an attendance log row and, when asked, marks the
 * regularization approval as approved, all inside one request transaction. The partial class also
 * reads one regularization row by id and hands a geofencing-user action to the template manager.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.HRMS.Infos;
using Galmelio.HRMS.Managers;
using Unibase;
using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Data;

using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;

using System.Data.Common;

using System.Net.Mail;

using System.Security.Cryptography;

using Galmelio.CRM.Contacts.Managers;

using System.IO.Compression;
using Galmelio.Transact;

using Galmelio.HRMS.Leaves.Requests;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {



        /// <summary>
        /// Runs the whole save in a fixed order: look up the installed app and employee, derive
        /// minutes and flags, write the attendance row, write a log row, then update the approval.
        /// Any write that reports an error returns a 417 error response before the commit call, and
        /// the later writes do not run.
        /// </summary>
        public async Task<ActionResponse> SaveRegularizationApprovalAttendanceAsync(ActionRequest request, AttendanceRequest obj)
        {
            // The transaction is named after this method, and the same name is passed to the
            // commit at the end. It only commits when it was started here.
            using (RequestTransaction requestTrans = await ((Request)request).BeginTransactionAsync("SaveRegularizationApprovalAttendanceAsync"))
            {

                SelectRequest srequest = SelectRequest.FromRequest(request);

                var _appManager = DependencyConfig.Resolve<IAppManager>();

                // The installed app id is stored on new attendance rows and on every log row,
                // which ties them to this attendance app.
                var _appInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_HRMs_Attendance_App_Attendance");

                var _installedAppId = _appInfo.Result.InstalledAppId;

                var EmployeeId = obj.EmployeeId;
                var AttendanceId = obj.AttendanceId;

                var EmpManager = DependencyConfig.Resolve<IContactManager>();
                // The employee's code is copied onto new attendance rows as EmpCode. The edit
                // branch does not change it.
                SelectResponse<Employee> Response = await EmpManager.GetEmployeeAsync(srequest, EmployeeId);
                var EmployeeCode = Response.Result.Code;

                // Convert each Date to DateTime via Convert helper
                DateTime CheckIn = Convert.ToDateTime(obj.CheckIn);
                DateTime CheckOut = Convert.ToDateTime(obj.CheckOut);
                long _attendaceTypeId = obj.AttendanceTypeId;

                // Get the difference
                TimeSpan Duration = CheckOut.Subtract(CheckIn);

                // Difference in minutes.  
                int TotalHours = Duration.Hours;
                int TotalMinutes = Duration.Minutes;

                // Only the first shift row returned for the employee is used. An empty result
                // makes the index below throw before anything is written.
                SelectResponse<List<Dictionary<string, object>>> Shifts = await getUserApplicableShiftsAsync(srequest, EmployeeId);

                var shiftid = Convert.ToInt64(Shifts.Result[0]["shiftid"].ToString());
                DateTime ShiftcheckinTime = Convert.ToDateTime(Shifts.Result[0]["fromtime"].ToString());
                DateTime ShiftcheckoutTime = Convert.ToDateTime(Shifts.Result[0]["totime"].ToString());
                // Only the time of day of the shift bounds is used for the punctuality checks
                // below. The full DateTime values are still used for the shift length when
                // InputHours is 2.
                TimeSpan ShiftStartTime = ShiftcheckinTime.TimeOfDay;
                TimeSpan ShiftendTime = ShiftcheckoutTime.TimeOfDay;

                TimeSpan EndDateoutTime = CheckOut.TimeOfDay;
                TimeSpan StartDateinTime = CheckIn.TimeOfDay;


                // Duration.Hours and Duration.Minutes are components, so whole days and seconds in
                // the span are not counted. For example, 09:00 to 17:45:30 gives 8 and 45, so
                // TotalMinutes is 525.
                TotalMinutes = TotalHours * 60 + TotalMinutes;

                // The settings are looked up by the shift id from the first shift row. When no
                // settings exist, every threshold stays 0 and inputHr stays 0, so the day is saved
                // as a full present day.
                SelectResponse<AttendanceSettings> _attendanceSettings = await GetAttendanceSettingsAsync(srequest, shiftid);
                bool _maxHrReq = false;
                int inputHr = 0;
                int _maxHrpDayMins = 0;
                int _maxHrpHalfDayMins = 0;
                int _minHrpDayMins = 0;
                int _minHrpHalfDayMins = 0;
                if (_attendanceSettings.Result != null)
                {
                    _maxHrReq = _attendanceSettings.Result.MaxHoursRequried;
                    inputHr = _attendanceSettings.Result.InputHours;

                    DateTime _maxHrpDay = _attendanceSettings.Result.MaxHoursPerDay;
                    int _maxHrpDayHrs = _maxHrpDay.TimeOfDay.Hours;
                    _maxHrpDayMins = _maxHrpDay.TimeOfDay.Minutes;
                    // Each limit is stored as a DateTime whose time of day encodes a length. For
                    // example, a MaxHoursPerDay time of 09:30 becomes 9 * 60 + 30 = 570 minutes.
                    _maxHrpDayMins = _maxHrpDayHrs * 60 + _maxHrpDayMins;


                    DateTime _maxHrHalfDay = _attendanceSettings.Result.MaxHoursPerHalfDay;
                    int _maxHralfpHDayHrs = _maxHrHalfDay.TimeOfDay.Hours;
                    _maxHrpHalfDayMins = _maxHrHalfDay.TimeOfDay.Minutes;
                    _maxHrpHalfDayMins = _maxHralfpHDayHrs * 60 + _maxHrpHalfDayMins;

                    DateTime _minHrDay = _attendanceSettings.Result.MinHoursPerDay;
                    int _minHrpDayHrs = _minHrDay.TimeOfDay.Hours;
                    _minHrpDayMins = _minHrDay.TimeOfDay.Minutes;
                    _minHrpDayMins = _minHrpDayHrs * 60 + _minHrpDayMins;

                    DateTime _minHrHalfDay = _attendanceSettings.Result.MinHoursPerHalfDay;
                    int _minHrpHalfDayHrs = _minHrHalfDay.TimeOfDay.Hours;
                    _minHrpHalfDayMins = _minHrHalfDay.TimeOfDay.Minutes;
                    _minHrpHalfDayMins = _minHrpHalfDayHrs * 60 + _minHrpHalfDayMins;
                }

                bool IshalfDay = false;
                bool IsPresent = true;

                // With InputHours 1, the minute thresholds decide the day. With a 240-minute
                // half-day minimum and a 480-minute day minimum, 200 minutes is absent, 300 is a
                // half day, and 500 stays a full present day.
                if (inputHr == 1)
                {
                    if (TotalMinutes < _minHrpHalfDayMins)
                    {
                        //absent
                        IsPresent = false;
                    }
                    else if (TotalMinutes < _minHrpDayMins)
                    {
                        //half day
                        IshalfDay = true;
                    }
                }
                else if (inputHr == 2)
                {
                    // With InputHours 2, any worked span shorter than the full shift span marks a
                    // half day. This mode never marks absence.
                    if (Duration < (ShiftcheckoutTime - ShiftcheckinTime))
                    {
                        //half day
                        IshalfDay = true;
                    }
                }


                #region ShiftCheckInandOut
                int EarlycheckinactualTotalMinutes = 0;
                int LatecheckinactualTotalMinutes = 0;
                int EarlyCheckOutactualTotalMinutes = 0;
                int LateCheckoutactualTotalMinutess = 0;
                int OnTimecheckoutactualTotalMinutes = 0;
                bool IsLateCheckIn = false;
                bool IsEarlyCheckIn = false;
                bool IsEarlycheckOut = false;
                bool IsLatecheckout = false;
                bool IsCheckOutOnTime = false;
                bool IsCheckInOnTime = false;
                // Seconds are dropped from all four times so that the comparisons below work at
                // whole-minute precision. Check-out at 18:00:40 against a shift end of 18:00:00
                // counts as on time.
                var compareshiftintime = new DateTime(ShiftcheckinTime.Year, ShiftcheckinTime.Month, ShiftcheckinTime.Day, ShiftcheckinTime.Hour, ShiftcheckinTime.Minute, 0);
                var comparecheckintime = new DateTime(CheckIn.Year, CheckIn.Month, CheckIn.Day, CheckIn.Hour, CheckIn.Minute, 0);
                var compareshiftouttime = new DateTime(ShiftcheckoutTime.Year, ShiftcheckoutTime.Month, ShiftcheckoutTime.Day, ShiftcheckoutTime.Hour, ShiftcheckoutTime.Minute, 0);
                var comparecheckouttime = new DateTime(CheckOut.Year, CheckOut.Month, CheckOut.Day, CheckOut.Hour, CheckOut.Minute, 0);
                // Only the time of day is compared, and TimeSpan.Compare returns -1, 0 or 1. A
                // check-out just after midnight is therefore earlier than an evening shift end.
                var dif = TimeSpan.Compare(comparecheckouttime.TimeOfDay, compareshiftouttime.TimeOfDay);
                if (dif < 0) //checkout is less than shift checkout
                {
                    // The early minutes use the untruncated times. For example, a shift end of
                    // 18:00 and check-out at 17:30 gives 30.
                    TimeSpan EarlyCheckOutactualDurations = ShiftendTime.Subtract(EndDateoutTime);

                    int actualTotalHourss = EarlyCheckOutactualDurations.Hours;
                    int actualTotalMinutess = EarlyCheckOutactualDurations.Minutes;
                    EarlyCheckOutactualTotalMinutes = actualTotalHourss * 60 + actualTotalMinutess;
                    IsEarlycheckOut = true;
                }
                else if (dif == 0)//checkout== shiftchekout
                {
                    // Here both times fall in the same minute, so the difference is under 60
                    // seconds and the stored early-checkout minutes come out as 0.
                    TimeSpan EarlyCheckOutactualDurations = ShiftendTime.Subtract(EndDateoutTime);

                    int actualTotalHourss = EarlyCheckOutactualDurations.Hours;
                    int actualTotalMinutess = EarlyCheckOutactualDurations.Minutes;
                    EarlyCheckOutactualTotalMinutes = actualTotalHourss * 60 + actualTotalMinutess;
                    IsCheckOutOnTime = true;
                }
                else if (dif == 1) //checkout is greater thanshift checkout
                {
                    // For example, a shift end of 18:00 and check-out at 19:15 gives 1 * 60 + 15 =
                    // 75 late minutes.
                    TimeSpan LateCheckout = EndDateoutTime.Subtract(ShiftendTime);
                    int actualTotalHourss = LateCheckout.Hours;
                    int actualTotalMinutess = LateCheckout.Minutes;
                    LateCheckoutactualTotalMinutess = actualTotalHourss * 60 + actualTotalMinutess;
                    IsLatecheckout = true;
                }
                // Check-in uses the same minute-truncated, time-of-day comparison as check-out.
                // For example, a 09:00 shift start and check-in at 08:50 gives 10 early minutes,
                // while 09:20 gives 20 late minutes.
                var difs = TimeSpan.Compare(comparecheckintime.TimeOfDay, compareshiftintime.TimeOfDay);
                if (difs < 0) //checkin is less than shift checkin
                {
                    TimeSpan EarlyactualDurations = ShiftStartTime.Subtract(StartDateinTime);

                    int actualTotalHours = EarlyactualDurations.Hours;
                    int actualTotalMinutess = EarlyactualDurations.Minutes;
                    EarlycheckinactualTotalMinutes = actualTotalHours * 60 + actualTotalMinutess;
                    IsEarlyCheckIn = true;
                }
                else if (difs == 0)//checkin == shiftcheckin 
                {
                    TimeSpan EarlyactualDurations = ShiftStartTime.Subtract(StartDateinTime);
                    int actualTotalHours = EarlyactualDurations.Hours;
                    int actualTotalMinutess = EarlyactualDurations.Minutes;
                    OnTimecheckoutactualTotalMinutes = actualTotalHours * 60 + actualTotalMinutess;
                    IsCheckInOnTime = true;
                }

                else if (difs == 1)//checkin is greater than shift checkin
                {
                    TimeSpan LateCheckIn = StartDateinTime.Subtract(ShiftStartTime);
                    int actualTotalHours = LateCheckIn.Hours;
                    int actualTotalMinutess = LateCheckIn.Minutes;
                    LatecheckinactualTotalMinutes = actualTotalHours * 60 + actualTotalMinutess;
                    IsLateCheckIn = true;
                }
                #endregion



                // Status 1 is written to the new or updated attendance row and to the log row
                // inserted below.
                int statusId = 1;


                // A zero AttendanceId means no attendance row exists yet, so one is inserted. Any
                // other value updates that row in place.
                if (AttendanceId == 0) //new
                {
                    EntityOptions options = new EntityOptions();
                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    // The options and the __IsNewEntity and __Id entries both describe an identity
                    // insert. The repository returns the generated key.
                    options.Id = 0;
                    options.IsNewEntity = true;
                    dict.Add("__IsNewEntity", true);
                    dict.Add("__Id", 0);
                    options.IsIdentity = true;
                    options.PkColumn = "AttendanceId";
                    options.TableName = "Galmeliohrms_Attendance";


                    dict.Add("statusid", statusId);
                    dict.Add("CheckIn", CheckIn);
                    dict.Add("CheckOut", CheckOut);
                    dict.Add("TotalMinutes", TotalMinutes);
                    dict.Add("EmpCode", EmployeeCode);
                    dict.Add("EmployeeId", EmployeeId);
                    dict.Add("RefId", obj.RefId);
                    dict.Add("IsEarlyCheckIn", IsEarlyCheckIn);
                    dict.Add("IsEarlycheckOut", IsEarlycheckOut);
                    dict.Add("IsLatecheckout", IsLatecheckout);
                    dict.Add("IsLateCheckIn", IsLateCheckIn);
                    dict.Add("EarlyCheckIn", EarlycheckinactualTotalMinutes);
                    dict.Add("EarlyCheckOut", EarlyCheckOutactualTotalMinutes);
                    dict.Add("LateCheckIn", LatecheckinactualTotalMinutes);
                    dict.Add("LateCheckOut", LateCheckoutactualTotalMinutess);
                    dict.Add("isontimecheckin", IsCheckInOnTime);
                    dict.Add("isontimecheckout", IsCheckOutOnTime);
                    dict.Add("Description", obj.Description);
                    dict.Add("Ispresent", IsPresent);
                    dict.Add("shiftid", shiftid);
                    dict.Add("installedappid", _installedAppId);
                    dict.Add("ishalfday", IshalfDay);



                    // The insert also stores EmpCode, EmployeeId, shiftid and installedappid,
                    // which the edit branch leaves unchanged.
                    ActionResponse Result = await _repository.SaveAsync(request, options, dict);

                    if (Result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Attendance Saved Failed.");
                    }
                    var dictObjres = Result.Result as IDictionary<string, dynamic>;
                    // The generated key is read from the "_Id" entry of the save result. It
                    // replaces the zero so that the follower and the log row below refer to the
                    // new row.
                    AttendanceId = Convert.ToInt64(dictObjres["_Id"].ToString());
                    var followerManager = DependencyConfig.Resolve<IFollowerManager>();

                    // The employee becomes a non-manager follower of the new attendance record.
                    // The follower save's response is not inspected, so its outcome does not
                    // affect the return value.
                    Follower requestFollower = new Follower
                    {
                        ContactIds = obj.EmployeeId.ToString(),
                        IsManager = false,
                        IsSystemGenerated = false,
                        FollowId = Convert.ToInt64(AttendanceId)
                    };
                    await followerManager.SaveFollowerAsync(request, requestFollower);
                }
                else //edit
                {
                    // The update sets the derived fields and also resets islop to false. The
                    // insert branch does not write islop.
                    Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>();
                    var Update = new Update("Galmeliohrms_Attendance");


                    parameters.Add("CheckIn", CheckIn);
                    parameters.Add("CheckOut", CheckOut);
                    parameters.Add("TotalMinutes", TotalMinutes);
                    parameters.Add("StatusId", statusId);
                    parameters.Add("IsEarlyCheckIn", IsEarlyCheckIn);
                    parameters.Add("IsEarlycheckOut", IsEarlycheckOut);
                    parameters.Add("IsLatecheckout", IsLatecheckout);
                    parameters.Add("IsLateCheckIn", IsLateCheckIn);
                    parameters.Add("EarlyCheckIn", EarlycheckinactualTotalMinutes);
                    parameters.Add("EarlyCheckOut", EarlyCheckOutactualTotalMinutes);
                    parameters.Add("LateCheckIn", LatecheckinactualTotalMinutes);
                    parameters.Add("isontimecheckout", IsCheckOutOnTime);
                    parameters.Add("isontimecheckin", IsCheckInOnTime);
                    parameters.Add("LateCheckOut", LateCheckoutactualTotalMinutess);
                    parameters.Add("Description", obj.Description);
                    parameters.Add("RefId", obj.RefId);
                    parameters.Add("Ispresent", IsPresent);
                    parameters.Add("islop", false);
                    parameters.Add("ishalfday", IshalfDay);
                    Update.Values(parameters).Where(Exp.Eq("AttendanceId", AttendanceId));

                    var ds = await _repository.ExecuteAsync(request, Update);
                    if (ds.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Attendance Saved Failed.");
                    }

                    // Existing logs for this attendance are set to status 2 before the new log is
                    // inserted. Reversing the order would also move the new status-1 log to 2.
                    var Updatelog = new Update("Galmeliohrms_AttendanceLogs").Value("StatusId", 2).Where(Exp.Eq("AttendanceId", AttendanceId));
                    ActionResponse resobj = await _repository.ExecuteAsync(request, Updatelog);
                    if (resobj.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Attendance Saved Failed.");
                    }
                }

                // After either branch AttendanceId holds the row's key, so a log row with status 1
                // and the submitted attendance type is added for this save.
                if (AttendanceId != 0)
                {
                    EntityOptions options = new EntityOptions();
                    Dictionary<string, object> dict = new Dictionary<string, object>();


                    options.Id = 0;
                    options.IsNewEntity = true;
                    dict.Add("__IsNewEntity", true);
                    dict.Add("__Id", 0);
                    options.IsIdentity = true;
                    options.PkColumn = "AttendancelogId";
                    options.TableName = "Galmeliohrms_Attendancelogs";


                    dict.Add("statusid", statusId);
                    dict.Add("CheckIn", CheckIn);
                    dict.Add("CheckOut", CheckOut);
                    dict.Add("AttendanceId", AttendanceId);
                    dict.Add("TotalMinutes", TotalMinutes);
                    dict.Add("AttendancetypeId", _attendaceTypeId);
                    dict.Add("installedappid", _installedAppId);

                    ActionResponse Result = await _repository.SaveAsync(request, options, dict);
                    if (Result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Attendance Saved Failed.");
                    }
                }

                // The approval row is marked approved only when the request says so. Otherwise the
                // attendance is saved and the approval is left unchanged.
                if (obj.IsApproved == true)
                {
                    var update = new Update("Galmeliohrms_regularizationapproval").Value("IsApproved", true).Where(Exp.Eq("RegularizationApprovalId", obj.RegularizationapprovalId));
                    ActionResponse dsobj = await _repository.ExecuteAsync(request, update);
                    if (dsobj.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Attendance Saved Failed.");
                    }
                }
                // When an outer caller started the transaction, commit is left to that caller.
                if (requestTrans.StartedLocal)
                    await ((Request)request).CommitTransactionAsync("SaveRegularizationApprovalAttendanceAsync");

                return ActionResponse.CreateSuccessResponse(" saved successfully", null);
            }

        }
               /// <summary>
               /// Returns every column of the attendance regularization rows whose regularizationid
               /// matches, as a DataTable. TotalRecords is the number of rows found.
               /// </summary>
               [SelectMethod(ApiName = "getregularizationbyid", ParamName1 = "regularizationid", AppName = "hrms", Description = "getregularizationbyid", UniqueName = "galmelio_hrms_regularization_getregularizationbyid", MethodName = "getregularizationbyid", ModuleName = "regularization", PackageName = "galmelio")]
        public async Task<SelectResponse<DataTable>> GetRegularizationByIdAsync(SelectRequest sRequest, long RegularizationId)
        {

            var dbcontext = DependencyConfig.Resolve<IDbContext>();
            Exp exp1 = Exp.Eq("regularizationid", RegularizationId);
            // The id is passed through the expression, and its parameters are given to the query
            // separately from the SQL text.
            var dselect = new Select()
               .AllColumns().From("galmeliohrms_attendanceregularization").Where(exp1);
            string dquery = dselect.ToString();
            // The connection comes from GetConnection for the incoming request. The query text and
            // its parameters are built for the default SQL dialect.
            var dt = await dbcontext.GetTableAsync(GetConnection(sRequest), dquery, InstructionType.Sql, dselect.GetParameters(SqlDialect.Default()));
            return new SelectResponse<DataTable>
            {
                Result = dt,
                TotalRecords = dt.Rows.Count
            };
        }

        /// <summary>
        /// The expression body resolves the template manager again on every access instead of
        /// keeping a field.
        /// </summary>
        private Unibase.Platform.Templates.Managers.ITemplateManager templateManager => DependencyConfig.Resolve<Unibase.Platform.Templates.Managers.ITemplateManager>();

               [ActionMethod(ApiName = "add Geofencing User", AppName = "hrms", Description = "getuserapplicableshifts", UniqueName = "galmelio_hrms_attendance_addgeofencinguser", MethodName = "addgeofencinguser", ModuleName = "attendence", PackageName = "galmelio")]
        public async Task<ActionResponse<FormActionResponse>> AddGeofencingUserAsync(ActionRequest request, ExpandoObject obj)
        {
            // Passes its own MethodInfo, found by name through reflection, to the template manager
            // together with the request and the dynamic payload. The template manager's action
            // response is returned unchanged.
            return await templateManager.ExceuteActionAsync(request, obj, this.GetType().GetMethod("AddGeofencingUserAsync"));
        }


    }



}
