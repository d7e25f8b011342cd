/*
 * Records an employee's check-out against an existing attendance row and its attendance-log row,
 * inside one transaction. For a live check-out (type 1) it stamps the current UTC time, verifies
 * the submitted face image, checks the image and location, and stores the image as a file. For a
 * manual check-out (type 2) it takes the supplied time. It then reads the user's shift and the
 * attendance settings to grade the check-out as early, on time or late, and decides presence and
 * half-day from the hours worked. Both tables are then updated, with a rollback on any early error
 * exit.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.Files.Requests;
using File = Unibase.Core.Helpers.Files.Requests.File;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager
    {
        public async Task<ActionResponse> SaveCheckOutDetailsAsync(dynamic obj, ActionRequest request)
        {
            // Rollback and commit run only when StartedLocal is set. When an outer caller already
            // opened the transaction, that caller owns the outcome.
            using (var transaction = await request.BeginTransactionAsync())
            {
                var SelectRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
                DateTime checkOut = DateTime.MinValue;
                // The ids come from the dynamic payload as strings. A missing or non-numeric value
                // throws before any database work is done.
                var Userid = Convert.ToInt64(obj["userid"].ToString());
                int AttendenceTypeid = Convert.ToInt16(obj["AttendanceTypeId"].ToString());
                var Attendenceid = Convert.ToInt64(obj["Attendenceid"].ToString());

                decimal lat = 0;
                decimal lng = 0;
                string checkoutImage = string.Empty;
                string checkoutLocation = string.Empty;
                string checkoutImageFormat = string.Empty;
                byte[] checkoutfiledata=null;
                string photourl=string.Empty;
                // Any type other than 1 or 2 leaves checkOut at DateTime.MinValue and the photo
                // and location fields empty.
                if (AttendenceTypeid == 1)
                {
                    checkOut = DateTime.UtcNow;
                    checkoutImage = obj["CheckoutImage"].ToString();
                    checkoutLocation = obj["CheckoutLocation"].ToString();
                    lat = Convert.ToDecimal(obj["Latitude"].ToString());
                    lng = Convert.ToDecimal(obj["Longitude"].ToString());
                    // Only a PNG data-URL prefix is stripped. Any other prefix stays in the string
                    // that is passed to recognition and base64 decoding.
                    checkoutImageFormat = checkoutImage.Replace("data:image/png;base64,", "");
                    // Face recognition runs before the empty-value checks below. Its error message
                    // goes back to the caller with code 417.
                    var result = await AttendanceFaceRecognizationAsync(request, Userid, checkoutImageFormat);
                    if (result.Status == ResponseStatus.Error)
                    {
                        if (transaction.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("417", result.Message);
                    }
                    else if (string.IsNullOrEmpty(Userid.ToString()) || string.IsNullOrEmpty(checkoutImage))
                    {
                        if (transaction.StartedLocal) await request.RollbackTransactionAsync(); 
                        return ActionResponse.CreateErrorResponse("417", "Problem With  Your image.Please checkin again");
                    }
                    else if (string.IsNullOrEmpty(checkoutLocation))
                    {
                        if (transaction.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("417", "Problem With  Your Location.Please checkin again");
                    }
                    else
                    {
                        // The stripped base64 is saved as a tenant-scoped file for the photo URL.
                        // It is also decoded into raw bytes, so the log row gets both forms.
                        IFileHelper fileservice = DependencyConfig.Resolve<IFileHelper>();
                        File file1 = new Unibase.Core.Helpers.Files.Requests.File(checkoutImageFormat, "EmployeeImage.png");
                        photourl =await fileservice.SaveFileAsync(file1, request.Identity.TenantId);
                        checkoutfiledata = Convert.FromBase64String (checkoutImageFormat) ;
                    }
                }
                else if (AttendenceTypeid == 2)
                {
                    // ToUniversalTime treats an unspecified-kind parsed value as local time. This
                    // puts manual times on the same UTC basis as type 1.
                    checkOut = Convert.ToDateTime(obj["CheckOut"].ToString());
                    checkOut = checkOut.ToUniversalTime();
                }

                var shifts = await getUserApplicableShiftsAsync(SelectRequest, Userid);
                // Only the first applicable shift is used, so the lookup must return at least one
                // row. The span from fromtime to totime is later the full-day threshold when
                // inputhours is 2.
                DateTime shiftToTime = Convert.ToDateTime(shifts.Result[0]["totime"].ToString());
                DateTime shiftFromTime = Convert.ToDateTime(shifts.Result[0]["fromtime"].ToString());
                TimeSpan SecondHalfShiftDuration = shiftToTime - shiftFromTime;
                var shiftid = Convert.ToInt64(shifts.Result[0]["shiftid"].ToString());

                var settings = await GetAttendanceSettingsAsync(SelectRequest, shiftid);
                bool MaxHoursRequried = false;
                int inputhours = 0;
                int MaxHoursPerDayRequired = 0;
                int MaxHoursPerHalfDayRequired = 0;
                int MinHoursRequried = 0;
                int MinHoursPerHalfDayRequired = 0;
                // Each setting stores a duration as the time-of-day of a DateTime, converted to
                // minutes with seconds dropped. For example, 08:30 becomes 8*60+30 = 510. With no
                // settings row, every threshold stays 0 and inputhours stays 0.
                if (settings.Result != null)
                {
                    MaxHoursRequried = settings.Result.MaxHoursRequried;
                    inputhours = settings.Result.InputHours;
                    DateTime maxPerday = settings.Result.MaxHoursPerDay;
                    var hour = maxPerday.TimeOfDay.Hours;
                    var minute = maxPerday.TimeOfDay.Minutes;
                    MaxHoursPerDayRequired = hour *60+ minute;
                    DateTime maxPerHalfday = settings.Result.MaxHoursPerHalfDay;
                    var maxHalfdayhours = maxPerHalfday.TimeOfDay.Hours;
                    var maxHalfdaymins = maxPerHalfday.TimeOfDay.Minutes;
                    MaxHoursPerHalfDayRequired = maxHalfdayhours *60+ maxHalfdaymins;
                    DateTime minPerday = settings.Result.MinHoursPerDay;
                    var minperDayhours = minPerday.TimeOfDay.Hours;
                    var minperdaymins = minPerday.TimeOfDay.Minutes;
                    MinHoursRequried = minperDayhours *60+ minperdaymins;
                    DateTime minPerHalfday = settings.Result.MinHoursPerHalfDay;
                    var minHalfdayhours = minPerHalfday.TimeOfDay.Hours;
                    var minhalfDaymins = minPerHalfday.TimeOfDay.Minutes;
                    MinHoursPerHalfDayRequired = minHalfdayhours * 60 + minhalfDaymins;
                }

                // Truncating to the minute makes a check-out anywhere within the shift's end
                // minute compare as equal. The differences below still use the untruncated time.
                DateTime checkOuts = new DateTime(checkOut.Year, checkOut.Month, checkOut.Day, checkOut.Hour, checkOut.Minute, 0);

                // Despite its name, checkinTime holds the shift's end time of day. It is the
                // reference point for early and late minutes.
                TimeSpan checkinTime = shiftToTime.TimeOfDay;
                TimeSpan chcekoutTime = checkOut.TimeOfDay;

                int earlyTimeBy = 0;
                int lateTime = 0;

                var islatecheckout = false;
                var isearlycheckout = false;
                var isontimecheckout = false;
                // Only times of day are compared, so the check-out's date has no effect on the
                // grading.
                var compare = TimeSpan.Compare(checkOuts.TimeOfDay, shiftToTime.TimeOfDay);
                if (compare == -1)
                {
                    // Example: shift end 18:00 and check-out 17:20:45 give a difference of
                    // 00:39:15, so earlyTimeBy is 39.
                    TimeSpan diff = checkinTime - chcekoutTime;
                    int hr = diff.Hours;
                    int mn = diff.Minutes;
                    earlyTimeBy = ((hr * 60) + mn);
                    isearlycheckout = true;

                }
                else if (compare == 0)
                {

                    // Within the end minute the difference is under one minute, such as 18:00
                    // minus 18:00:30. Both components are 0, so earlyTimeBy is 0.
                    TimeSpan diff = checkinTime - chcekoutTime;
                    int hr = diff.Hours;
                    int mn = diff.Minutes;
                    earlyTimeBy = ((hr * 60) + mn);
                    isontimecheckout = true;

                }
                else if (compare == 1)
                {
                    // Example: check-out 18:45:10 against an 18:00 end gives lateTime 45.
                    TimeSpan diff = chcekoutTime - checkinTime;
                    int hr = diff.Hours;
                    int mn = diff.Minutes;
                    lateTime = ((hr * 60) + mn);
                    islatecheckout = true;
                }
                var workedresult = await GetAttendanceByAttendanceIdAsync(SelectRequest, Attendenceid);
                DateTime outtimeofAttendance = workedresult.Result.CheckIn;
                // Worked time runs from the attendance row's CheckIn to checkOut. Only the Hours
                // and Minutes components are used, so whole days drop out. For example, 8h15m
                // gives 495, but 25h10m gives 70.
                TimeSpan OverallworkedHrs = checkOut - outtimeofAttendance;
                int totalDiffWorkedHr = OverallworkedHrs.Hours;
                int totalDiffWorkedmins = OverallworkedHrs.Minutes;
                int totalDifferenceMins = ((totalDiffWorkedHr * 60) + totalDiffWorkedmins);
                bool ishalfday = false;
                bool present = true;
                // With inputhours 1, 200 minutes against thresholds of 240 (half day) and 480
                // (full day) marks the day absent. 300 minutes marks it a half day, and 480 or
                // more is a full present day. With inputhours 2, only the shift span decides half
                // day. Any other value keeps the employee present and not on a half day.
                if (inputhours == 1)
                {

                    if (totalDifferenceMins < MinHoursPerHalfDayRequired)
                    {
                        present = false;
                    }
                    else
                    {
                        if (totalDifferenceMins < MinHoursRequried)
                        {
                            ishalfday = true;
                        }
                    }

                }
                else if (inputhours == 2)
                {
                    if (OverallworkedHrs < SecondHalfShiftDuration)
                    {
                        ishalfday = true;
                    }
                }

                /***Update Attendence Table ***/
                Dictionary<string, dynamic> d = new Dictionary<string, dynamic>();

                // The attendance row is matched by its id and receives the check-out time, worked
                // minutes, the early, on-time and late flags with their minute counts, and the
                // presence outcome.
                Update checkoutUpdate = new Update("Galmeliohrms_Attendance");
                d.Add("Checkout", checkOut);
                d.Add("totalminutes", totalDifferenceMins);
                d.Add("earlycheckout", earlyTimeBy);
                d.Add("isearlycheckout", isearlycheckout);
                d.Add("islatecheckout", islatecheckout);
                d.Add("latecheckout", lateTime);
                d.Add("isontimecheckout", isontimecheckout);
                d.Add("ispresent", present);
                d.Add("ishalfday", ishalfday);
                checkoutUpdate.Values(d).Where(Exp.Eq("attendanceid", Attendenceid));
                var Timesheetresult = await _repository.ExecuteAsync(request, checkoutUpdate);
                // On failure, the repository's own response is returned after the rollback.
                if (Timesheetresult.Status == ResponseStatus.Error)
                {
                    if (transaction.StartedLocal) await request.RollbackTransactionAsync();
                    return Timesheetresult;
                }

                /***Update AttendenceLog Table***/
                var Attendencelogid = Convert.ToInt64(obj["Attendencelogid"].ToString());
                // The log row's worked minutes are counted from the payload's Startdate, not from
                // the attendance CheckIn, with the same Hours and Minutes truncation.
                DateTime attendencelogstarttime = Convert.ToDateTime(obj["Startdate"].ToString());
                var attendlogcheckoutworked = checkOut - attendencelogstarttime;
                int hours = attendlogcheckoutworked.Hours;
                int minutes = attendlogcheckoutworked.Minutes;
                int AttenlogtotalDifferenceMins = ((hours * 60) + minutes);

                Dictionary<string, dynamic> dlog = new Dictionary<string, dynamic>();

                // For manual check-outs, this writes an empty photo URL and location, null file
                // data, and zero coordinates.
                Update updateAttendenceLog = new Update("galmeliohrms_attendancelogs");
                dlog.Add("Checkout", checkOut);
                dlog.Add("totalminutes", AttenlogtotalDifferenceMins);
                dlog.Add("checkoutphotourl", photourl);
                dlog.Add("checkoutfiledata", checkoutfiledata);
                dlog.Add("checkoutlocation", checkoutLocation);
                dlog.Add("Checkoutlocationlatid", lat);
                dlog.Add("Checkoutlocationlngid", lng);
                updateAttendenceLog.Values(dlog).Where(Exp.Eq("attendancelogid", Attendencelogid));
                // The commit below runs whatever status this returns, and its Result becomes the
                // payload of the success response.
                var logstimesheetresult = await _repository.ExecuteAsync(request, updateAttendenceLog);

                if (transaction.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Check-Out Successfully", logstimesheetresult.Result);
            }
        }
    }
}
