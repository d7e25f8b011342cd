/*
 * Fills in and derives attendance fields on a form's request body before the form saves it.
 * ExecuteAsync resolves the employee id and code from each other, builds check-in and check-out
 * times, and links any existing attendance record. It then reads the employee's first applicable
 * shift, that shift's attendance settings and any approved leave. From these it sets the present,
 * half-day, loss-of-pay and early, on-time or late flags. All results are written back into the
 * same request dictionary, which is returned as the response object.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.HRMS.Managers;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Sql;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal class AttendanceActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Returns the assembly-qualified name of the runtime type, so a subclass would report its
        /// own name.
        /// </summary>
        public string ControllerClass { get => this.GetType().AssemblyQualifiedName; }
        public string FormActionName { get => "Attendance ActionProvider"; }
        public string Description { get => "AttendanceActionProvider"; }
        public UniqueKey UniqueId => Resources.Actions.Attendance;
        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // The dictionary taken from providerObject.RequestObject is both read and rewritten,
            // so every later write lands in the object that is returned at the end.
            var value = providerObject.IdValue;
            var reqBody = providerObject.RequestObject;
            List<DocParameter> docParameters = providerObject.DocParametersList;
            var defaultPK = providerObject.DefaultPKValue;
            SelectRequest selectRequest = SelectRequest.FromRequest((Unibase.Platform.Data.Request)request);
            IDictionary<string, dynamic> dynamicDict = reqBody;
            var leaveManager = DependencyConfig.Resolve<ILeaveManager>();
            int lateCheckInMinutes = 0;
            int earlyCheckOutMinutes = 0;
            int earlyCheckInMinutes = 0;
            int lateCheckOutMinutes = 0;

            // When employeeid is 0, the employee row is looked up by its code. If no row matches,
            // employeeid stays 0 and the later lookups run with 0.
            var employeeid = Convert.ToInt64(dynamicDict["employeeid"].ToString());
            var code = dynamicDict["empcode"].ToString();
            if (employeeid == 0)
            {
                var selectEmployee = new Select().AllColumns().From("galmeliocrm_employees").Where("code", code);
                var ListEmployee = new List<Parameter>();
                ListEmployee.Add(new Parameter("code", code));
                dynamic empResultSet = await GetDataTableAsync(selectRequest, selectEmployee, ListEmployee);
                if (empResultSet.Rows.Count > 0)
                {
                    // Writes the found id back so that the saved record carries the resolved
                    // employee.
                    employeeid = empResultSet.Rows[0]["employeeid"];
                    dynamicDict["employeeid"] = employeeid;
                }
            }

            // An empty code is filled from the employee record fetched by id, so either key alone
            // is enough to identify the employee.
            if (code == "")
            {
                var contactManager = DependencyConfig.Resolve<IContactManager>();
                var employee = await contactManager.GetEmployeeAsync(selectRequest, employeeid);
                var employeeCode = employee.Result.Code;
                dynamicDict["empcode"] = employeeCode;
            }

            DateTime checkIn = DateTime.MinValue;
            DateTime checkOut = DateTime.MinValue;
            // When remoteid is present, it carries a date string in dd-MM-yyyy form, and only the
            // time of day is taken from checkin and checkout. ParseExact throws a FormatException
            // for any other date format.
            if (dynamicDict.ContainsKey("remoteid"))
            {
                string date = dynamicDict["remoteid"];
                // remoteid is overwritten with 0 once its date has been read.
                dynamicDict["remoteid"] = 0;
                var formatstring = "dd-MM-yyyy";
                var datetoParse = DateTime.ParseExact(date, formatstring, System.Globalization.CultureInfo.InvariantCulture);
                DateTime time = Convert.ToDateTime(dynamicDict["checkin"]);
                DateTime timefield = Convert.ToDateTime(dynamicDict["checkout"]);

                // For example, remoteid "05-03-2024" with a checkin time of 09:10 gives a check-in
                // of 05-03-2024 09:10.
                checkIn = datetoParse.Date + time.TimeOfDay;
                checkOut = datetoParse.Date + timefield.TimeOfDay;
            }
            else
            {
                checkIn = Convert.ToDateTime(dynamicDict["checkin"].ToString());
                checkOut = Convert.ToDateTime(dynamicDict["checkout"].ToString());
            }

            var attendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
            // If an attendance record already exists for this employee at the check-in date, its
            // id is copied into attendanceid.
            dynamic result = await attendenceManager.GetAttendanceAsync(selectRequest, employeeid, checkIn);
            if (result.Result != null)
            {
                var attendanceId = result.Result.AttendanceId;
                dynamicDict["attendanceid"] = attendanceId;
            }

            // These are the defaults. The half-day rules below may later clear ispresent or set
            // islop.
            dynamicDict["ispresent"] = true;
            dynamicDict["islop"] = false;

            // The stored checkin value is the UTC form of the time, reparsed and written back as a
            // string. The later early and late comparisons also use this UTC value (checkInDate),
            // not the local checkIn.
            string serchecktime = checkIn.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            DateTime checkInDate = Convert.ToDateTime(serchecktime);
            dynamicDict["checkin"] = checkInDate.ToString();

            string seachecktime = checkOut.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            DateTime checkOutDate = Convert.ToDateTime(seachecktime);
            dynamicDict["checkout"] = checkOutDate.ToString();

            // Only the Hours and Minutes parts of the difference are counted. For example, 8h30m
            // gives 8*60+30 = 510 minutes.
            var totalSpan = checkOut - checkIn;
            var hours = totalSpan.Hours;
            var mins = totalSpan.Minutes;
            mins = hours * 60 + mins;
            dynamicDict["totalminutes"] = mins;

            var inTime = checkIn.TimeOfDay;
            var outTime = checkOut.TimeOfDay;

            //validate whether checkin and checkout no should be same
            if (checkIn >= checkOut)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "checkOut cannot be lesser than checkin and Equal");
            }

            var shiftAttendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
            var attendance = await shiftAttendenceManager.GetAttendanceAsync(selectRequest, employeeid, checkIn);
            var shiftResult = await shiftAttendenceManager.getUserApplicableShiftsAsync(selectRequest, employeeid);
            // Without any applicable shift, the remaining calculations cannot run, so an error is
            // returned. When several shifts apply, only the first row is used.
            if (shiftResult.Result.Count == 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Please Assign Shifts To Employee");
            }

            var shiftid = Convert.ToInt64(shiftResult.Result[0]["shiftid"].ToString());
            var settings = await attendenceManager.GetAttendanceSettingsAsync(selectRequest, shiftid);

            bool maxHoursRequired = false;
            int inputHours = 0;
            int maxHoursPerDayMinutes = 0;
            int maxHoursPerHalfDayMinutes = 0;
            int minHoursPerDayMinutes = 0;
            int minHoursPerHalfDayMinutes = 0;
            // If the shift has no settings, every threshold stays 0 and inputHours stays 0, so
            // neither half-day rule below applies.
            if (settings.Result != null)
            {
                maxHoursRequired = settings.Result.MaxHoursRequried;
                inputHours = settings.Result.InputHours;

                // Each duration setting is stored as a DateTime whose time of day is the length.
                // For example, 08:30 becomes 8*60+30 = 510 minutes.
                DateTime maxHoursPerDayDate = settings.Result.MaxHoursPerDay;
                maxHoursPerDayMinutes = maxHoursPerDayDate.TimeOfDay.Hours;
                maxHoursPerDayMinutes = maxHoursPerDayMinutes * 60 + maxHoursPerDayDate.TimeOfDay.Minutes;

                DateTime maxHoursPerHalfDayDate = settings.Result.MaxHoursPerHalfDay;
                maxHoursPerHalfDayMinutes = maxHoursPerHalfDayDate.TimeOfDay.Hours;
                maxHoursPerHalfDayMinutes = maxHoursPerHalfDayMinutes * 60 + maxHoursPerHalfDayDate.TimeOfDay.Minutes;

                DateTime minHoursPerDayDate = settings.Result.MinHoursPerDay;
                minHoursPerDayMinutes = minHoursPerDayDate.TimeOfDay.Hours;
                minHoursPerDayMinutes = minHoursPerDayMinutes * 60 + minHoursPerDayDate.TimeOfDay.Minutes;

                DateTime minHoursPerHalfDayDate = settings.Result.MinHoursPerHalfDay;
                minHoursPerHalfDayMinutes = minHoursPerHalfDayDate.TimeOfDay.Hours;
                minHoursPerHalfDayMinutes = minHoursPerHalfDayMinutes * 60 + minHoursPerHalfDayDate.TimeOfDay.Minutes;
            }

            //selecting shift if selected in attendance
            dynamicDict["shiftid"] = shiftid;

            DateTime fromTime = Convert.ToDateTime(shiftResult.Result[0]["fromtime"].ToString());
            DateTime toTime = Convert.ToDateTime(shiftResult.Result[0]["totime"].ToString());
            // This is the shift length used by rule 2. For example, a 09:00 to 18:00 shift gives
            // 540 minutes.
            var shiftDuration = toTime - fromTime;

            //Leave Related Logic
            var leaveResult = await leaveManager.GetApprovedLeaveByEmployeeidAndDateAsync(selectRequest, employeeid, checkIn.Date);
            //without an approved leave the shortfall is considered as loss of pay
            bool isLop = false;
            // islop is only written inside the absent and half-day branches below, so an employee
            // with no approved leave who meets the thresholds keeps islop false.
            if (leaveResult.Result.Count == 0)
            {
                isLop = true;
            }

            //Half day calculation 
            if (inputHours == 1)
            {
                // Rule 1 compares worked minutes with two thresholds. For example, with a half-day
                // minimum of 240 and a full-day minimum of 480, 200 minutes marks the employee
                // absent, 300 minutes marks a half day, and 500 minutes changes nothing.
                if (mins < minHoursPerHalfDayMinutes)
                {
                    dynamicDict["ispresent"] = false;
                    if (isLop)
                        dynamicDict["islop"] = isLop;
                }
                else if (mins < minHoursPerDayMinutes)
                {
                    dynamicDict["ishalfday"] = true;
                    if (isLop)
                        dynamicDict["islop"] = isLop;
                }
            }
            else if (inputHours == 2)
            {
                // Rule 2 marks a half day whenever the worked minutes fall short of the full shift
                // length, for example 500 worked against a 540-minute shift.
                if (mins < shiftDuration.TotalMinutes)
                {
                    dynamicDict["ishalfday"] = true;
                    if (isLop)
                        dynamicDict["islop"] = isLop;
                }
            }

            TimeSpan inTimeSpan = fromTime.TimeOfDay;
            TimeSpan outTimeSpan = toTime.TimeOfDay;

            // Seconds are dropped from both the shift times and the actual times, so a check-in at
            // 09:00:45 against a 09:00 shift start counts as on time.
            DateTime calCheckIn = new DateTime(fromTime.Year, fromTime.Month, fromTime.Day, fromTime.Hour, fromTime.Minute, 0);
            DateTime calCheckInDate = new DateTime(checkInDate.Year, checkInDate.Month, checkInDate.Day, checkInDate.Hour, checkInDate.Minute, 0);
            DateTime calCheckOut = new DateTime(toTime.Year, toTime.Month, toTime.Day, toTime.Hour, toTime.Minute, 0);
            DateTime calCheckOutDate = new DateTime(checkOutDate.Year, checkOutDate.Month, checkOutDate.Day, checkOutDate.Hour, checkOutDate.Minute, 0);

            // TimeSpan.Compare returns -1, 0 or 1, so exactly one of the three check-in branches
            // runs.
            if (TimeSpan.Compare(calCheckInDate.TimeOfDay, calCheckIn.TimeOfDay) < 0)
            {
                //earlyCheckIn
                var lateTime = inTimeSpan - checkInDate.TimeOfDay;
                var lateHours = lateTime.Hours;
                var lateMinutes = lateTime.Minutes;
                lateCheckInMinutes = lateHours * 60 + lateMinutes;

                dynamicDict["earlycheckin"] = lateCheckInMinutes;
                dynamicDict["isearlycheckin"] = true;
                dynamicDict["islatecheckin"] = false;
                dynamicDict["isontimecheckin"] = false;
                lateTime = default;
            }
            else if (TimeSpan.Compare(calCheckInDate.TimeOfDay, calCheckIn.TimeOfDay) == 0)
            {
                //onTimeCheckIn
                dynamicDict["isontimecheckin"] = true;
                dynamicDict["isearlycheckin"] = false;
                dynamicDict["islatecheckin"] = false;
            }
            else if (TimeSpan.Compare(calCheckInDate.TimeOfDay, calCheckIn.TimeOfDay) == 1)
            {
                //lateCheckIn
                var lateTime = checkInDate.TimeOfDay - inTimeSpan;
                var lateHours = lateTime.Hours;
                var lateMinutes = lateTime.Minutes;
                earlyCheckOutMinutes = lateHours * 60 + lateMinutes;
                dynamicDict["latecheckin"] = earlyCheckOutMinutes;
                dynamicDict["islatecheckin"] = true;
                dynamicDict["isearlycheckin"] = false;
                dynamicDict["isontimecheckin"] = false;
                lateTime = default;
            }

            // The check-out branches mirror the check-in ones, comparing the UTC check-out time
            // against the shift end time.
            if (TimeSpan.Compare(calCheckOutDate.TimeOfDay, calCheckOut.TimeOfDay) < 0)
            {
                //earlyCheckOut
                var earlyTime = outTimeSpan - checkOutDate.TimeOfDay;
                var earlyHours = earlyTime.Hours;
                var earlyMinutes = earlyTime.Minutes;
                earlyCheckInMinutes = earlyHours * 60 + earlyMinutes;

                dynamicDict["earlycheckout"] = earlyCheckInMinutes;
                dynamicDict["isearlycheckout"] = true;
                dynamicDict["islatecheckout"] = false;
                dynamicDict["isontimecheckout"] = false;
                earlyTime = default;
            }
            else if (TimeSpan.Compare(calCheckOutDate.TimeOfDay, calCheckOut.TimeOfDay) == 0)
            {
                //onTimeCheckOut
                dynamicDict["isontimecheckout"] = true;
                dynamicDict["isearlycheckout"] = false;
                dynamicDict["islatecheckout"] = false;
            }
            else if (TimeSpan.Compare(calCheckOutDate.TimeOfDay, calCheckOut.TimeOfDay) == 1)
            {
                //lateCheckOut
                var earlyTime = checkOutDate.TimeOfDay - outTimeSpan;
                var earlyHours = earlyTime.Hours;
                var earlyMinutes = earlyTime.Minutes;
                lateCheckOutMinutes = earlyHours * 60 + earlyMinutes;

                dynamicDict["latecheckout"] = lateCheckOutMinutes;
                dynamicDict["islatecheckout"] = true;
                dynamicDict["isearlycheckout"] = false;
                dynamicDict["isontimecheckout"] = false;
                earlyTime = default;
            }

            var item = new FormActionResponse();
            // The as cast gives null if the request body is not an ExpandoObject.
            item.Obj = dynamicDict as ExpandoObject;
            item.PkValue = defaultPK;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", item);
        }

        /// <summary>
        /// Returns a new empty list on every access.
        /// </summary>
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey>(); }
    }
}
