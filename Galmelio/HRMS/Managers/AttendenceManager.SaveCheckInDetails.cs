/*
 * Records an employee's check-in or check-out inside one request transaction. A check-in is
 * refused if the employee has a full-day leave today or fails face matching; otherwise its PNG
 * photo is stored and its coordinates are kept. The time is compared with the employee's first
 * applicable shift, widened by any grace minutes from the attendance rules, to classify it as
 * early, on time or late. One attendance row per employee and date is created on first use,
 * together with a follower entry, and a log row is added only when none exists yet for that user
 * and time.
 */
using Galmelio.CRM.Contacts.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Galmelio.HRMS.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.Files.Requests;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Managers;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {
        /// <summary>
        /// Expects obj to carry AttendanceTypeId and Userid, plus Latitude, Longitude, imageurl and
        /// Address for a check-in or CheckIn for a check-out; a missing key throws
        /// KeyNotFoundException and unparsable text throws FormatException.
        /// </summary>
        private async Task<ActionResponse> SaveCheckInDetailsAsync(ActionRequest request, Dictionary<string, dynamic> obj)
        {
            // Rollback and commit below run only when this call started the transaction
            // (StartedLocal), so an enclosing caller that owns the transaction keeps control of
            // it.
            using (RequestTransaction rx = await request.BeginTransactionAsync())
            {
                var contactRequest = new SelectRequest(request.Transaction);
                contactRequest.Identity = request.Identity;
                Dictionary<string, dynamic> dictId = obj;

                // Stays DateTime.MinValue when the type is neither check-in nor check-out, and
                // that value then flows into the shift comparison and the lookups by date.
                DateTime fromTime = DateTime.MinValue;
                int attendanceType = Convert.ToInt16(dictId["AttendanceTypeId"].ToString());
                var UserId = Convert.ToInt64(dictId["Userid"].ToString());
                decimal Latitude = 0;
                decimal Longitude = 0;
                string image = string.Empty;
                string Location = string.Empty;
                string Image = string.Empty;
                byte[] CheckInFileData = null;
                string downloadPath = string.Empty;

                if (attendanceType == (int)AttendanceTypes.CheckIn)
                {
                    fromTime = DateTime.UtcNow;
                    Latitude = Convert.ToDecimal(dictId["Latitude"].ToString());
                    Longitude = Convert.ToDecimal(dictId["Longitude"].ToString());
                    image = dictId["imageurl"].ToString();
                    Location = dictId["Address"].ToString();

                    // Strips the PNG data-URL prefix so the remaining base64 text can be used for
                    // face matching, file saving and byte decoding alike.
                    Image = image.Replace("data:image/png;base64,", "");
                    var leaveManager = DependencyConfig.Resolve<ILeaveManager>();
                    var isAnyApprovedLeaveToday = await leaveManager.GetApprovedLeaveByEmployeeidAndDateAsync(contactRequest, UserId, fromTime.Date);
                    // Only the first leave row is inspected; if its durationtype is 1, the
                    // check-in is rejected before face matching runs.
                    if (isAnyApprovedLeaveToday.Result.Count != 0 && Convert.ToInt16(isAnyApprovedLeaveToday.Result[0]["durationtype"].ToString()) == 1)
                    {
                        return ActionResponse.CreateErrorResponse("417", "Already has a full-day leave.");
                    }
                    else
                    {
                        // Face matching runs before the image and location checks, so a failed
                        // match is reported even when the image or location is also missing.
                        var resultFace = await AttendanceFaceRecognizationAsync(request, UserId, Image);
                        if (resultFace.Status == ResponseStatus.Error)
                        {
                            if (rx.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            return ActionResponse.CreateErrorResponse("417", resultFace.Message);
                        }
                        if (string.IsNullOrEmpty(UserId.ToString()) || string.IsNullOrEmpty(image))
                        {
                            if (rx.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            return ActionResponse.CreateErrorResponse("417", "Problem With  Your image.Please checkin again");
                        }
                        if (string.IsNullOrEmpty(Latitude.ToString()) || string.IsNullOrEmpty(Longitude.ToString()) || string.IsNullOrEmpty(Location))
                        {
                            if (rx.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            return ActionResponse.CreateErrorResponse("417", "Problem With  Your Location.Please checkin again");
                        }

                        attendanceType = (int)AttendanceTypes.CheckIn;

                        var fileHelper = DependencyConfig.Resolve<IFileHelper>();
                        var file = new Unibase.Core.Helpers.Files.Requests.File(Image, "EmployeeImage.png");
                        downloadPath = await fileHelper.SaveFileAsync(file, request.Identity.TenantId);
                        // FromBase64String throws FormatException if the stripped text is not
                        // valid base64, and this happens after the file has already been saved.
                        CheckInFileData = System.Convert.FromBase64String(Image);
                    }
                }
                else if (attendanceType == (int)AttendanceTypes.CheckOut)
                {
                    // For a check-out, fromTime is the supplied check-in time converted to UTC, so
                    // the attendance and log lookups below are keyed by that time rather than by
                    // now; location, photo and bytes keep their empty defaults.
                    fromTime = Convert.ToDateTime(dictId["CheckIn"].ToString());
                    fromTime = fromTime.ToUniversalTime();
                }
                var installApp = DependencyConfig.Resolve<IAppManager>();
                // The installed app id is written onto both the attendance row and the log row.
                var result1 = await installApp.GetInstalledAppAsync(contactRequest, "Galmelio_Extension_HRMs_Attendance_App_Attendance");
                var installedappid = result1.Result.InstalledAppId;

                var employeeObj = SelectRequest.FromRequest(request);
                var contactManager = DependencyConfig.Resolve<IContactManager>();
                var employeeRes = await contactManager.GetEmployeeAsync(employeeObj, UserId);
                var empcode = employeeRes.Result.Code;

                // Only the first applicable shift is used; an empty result throws on index 0.
                var shifts = await getUserApplicableShiftsAsync(employeeObj, UserId);

                // Both times start as the shift start; graceCheckin moves later only if a matching
                // rule enables a grace period.
                DateTime earlycheckin = Convert.ToDateTime(shifts.Result[0]["fromtime"].ToString());
                DateTime graceCheckin = earlycheckin;
                var shiftid = Convert.ToInt64(shifts.Result[0]["shiftid"].ToString());

                var dbContext = DependencyConfig.Resolve<IDbContext>();
                var exp1 = Exp.Eq("statusid", 1);
                var query1 = new Select().AllColumns().From("galmeliohrms_attendancerules").Where(exp1);
                string selectSql = query1.ToString();
                var rulesData = await dbContext.GetTableAsync(GetConnection(request), selectSql, InstructionType.Sql, query1.GetParameters());
                // Each rule's shifts column is a pipe-separated list of shift ids, and an empty or
                // "0" list is skipped. Every matching rule with the flag set overwrites
                // graceCheckin, so the last matching row wins. Example: shift 09:00 with
                // fcilatebytime 15 gives a grace limit of 09:15.
                for (int i = 0; i < rulesData.Rows.Count; i++)
                {
                    var EnableFlcilateBy = Convert.ToBoolean(rulesData.Rows[i]["enablefcilateby"]);
                    var ShiftsList = rulesData.Rows[i]["shifts"].ToString();
                    if (!string.IsNullOrEmpty(ShiftsList) && ShiftsList != "0")
                    {
                        var ShiftsListId = ShiftsList.ToLower().Split('|');
                        if (ShiftsListId.Length > 0)
                        {
                            foreach (var item in ShiftsListId)
                            {
                                var ShiftId = Convert.ToInt64(item);
                                if (ShiftId == shiftid)
                                {
                                    if (EnableFlcilateBy == true)
                                    {
                                        var fcilatebytime = Convert.ToInt64(rulesData.Rows[i]["fcilatebytime"]);
                                        graceCheckin = earlycheckin.AddMinutes(fcilatebytime);
                                    }
                                }
                            }
                        }

                    }
                }

                // Seconds are dropped from all three times so that a check-in within the grace
                // minute still counts. Example: grace 09:15 and check-in 09:15:40 truncate to
                // equal times, compareResult is 0 and the check-in is on time.
                DateTime TimeToCompare = new DateTime(earlycheckin.Year, earlycheckin.Month, earlycheckin.Day, earlycheckin.Hour, earlycheckin.Minute, 0);
                DateTime TimeToCompare1 = new DateTime(graceCheckin.Year, graceCheckin.Month, graceCheckin.Day, graceCheckin.Hour, graceCheckin.Minute, 0);
                DateTime TimeToCompare3 = new DateTime(fromTime.Year, fromTime.Month, fromTime.Day, fromTime.Hour, fromTime.Minute, 0);

                TimeSpan std = earlycheckin.TimeOfDay;
                TimeSpan chcin = fromTime.TimeOfDay;

                int earlychin = 0;
                int latchin = 0;
                bool isEarlyCheckin = false;
                bool isLateCheckIn = false;
                bool isOnTimeChecki = false;
                // Only the time of day is compared, so the dates of the shift value and the
                // check-in do not matter.
                int compareResult1 = TimeSpan.Compare(TimeToCompare3.TimeOfDay, TimeToCompare.TimeOfDay);
                var compareResult = TimeSpan.Compare(TimeToCompare3.TimeOfDay, TimeToCompare1.TimeOfDay);
                // Early case example: shift 09:00 and check-in 08:45 give std - chcin = 00:15, so
                // earlychin is 15.
                if (compareResult1 < 0)
                {
                    var result11 = std - chcin;
                    earlychin = result11.Hours * 60 + result11.Minutes;
                    isEarlyCheckin = true;
                }
                else if (compareResult1 == 0 || (compareResult1 > 0 && compareResult <= 0))
                {
                    var result11 = std - chcin;
                    latchin = result11.Hours * 60 + result11.Minutes;
                    isOnTimeChecki = true;
                }
                else if (compareResult1 > 0 && compareResult > 0)
                {
                    // Late case example: shift 09:00, grace 09:15 and check-in 09:20:30 give chcin
                    // - std = 00:20:30, so latchin is 20; seconds are ignored because only Hours
                    // and Minutes are read.
                    var result11 = chcin - std;
                    latchin = result11.Hours * 60 + result11.Minutes;
                    isLateCheckIn = true;
                }
                long attendanceId = 0;

                // The attendance row is looked up by employee and date, so only the first call of
                // a day creates it and later calls reuse its id.
                var attendance = await GetAttendanceAsync(contactRequest, UserId, fromTime.Date);
                if (attendance.Result == null)
                {
                    var entityOpt = new EntityOptions();
                    Dictionary<string, object> dictSave = new Dictionary<string, object>();

                    entityOpt.Id = 0;
                    entityOpt.IsNewEntity = true;

                    // The __IsNewEntity and __Id entries mirror the EntityOptions values and are
                    // saved alongside the data columns.
                    dictSave.Add("__IsNewEntity", true);
                    dictSave.Add("__Id", 0);
                    entityOpt.IsIdentity = true;
                    entityOpt.PkColumn = "Attendanceid";
                    entityOpt.TableName = "galmeliohrms_attendance";

                    dictSave.Add("statusid", 1);
                    dictSave.Add("Checkin", fromTime);
                    // DateTime.MinValue marks a check-out that has not been recorded yet.
                    dictSave.Add("Checkout", DateTime.MinValue);
                    dictSave.Add("Employeeid", UserId);
                    dictSave.Add("empcode", empcode);
                    dictSave.Add("ispresent", true);
                    dictSave.Add("earlycheckin", earlychin);
                    dictSave.Add("latecheckin", latchin);
                    dictSave.Add("isearlycheckin", isEarlyCheckin);
                    dictSave.Add("islatecheckin", isLateCheckIn);
                    dictSave.Add("isontimecheckin", isOnTimeChecki);
                    dictSave.Add("shiftid", shiftid);
                    dictSave.Add("installedappid", installedappid);

                    var op = await _repository.SaveAsync(request, entityOpt, dictSave);
                    var opResult = op.Result as IDictionary<string, dynamic>;

                    // The repository result returns the new identity under the key "_Id", which
                    // becomes the attendance id used by the follower and the log row.
                    attendanceId = Convert.ToInt64(opResult["_Id"].ToString());
                    var contactIds = dictId["Userid"].ToString();

                    // The employee who checked in becomes a follower of the new attendance record,
                    // keyed by its id.
                    var followerManager = DependencyConfig.Resolve<IFollowerManager>();
                    var follower = new Follower();
                    follower.ContactIds = contactIds;
                    follower.IsManager = false;
                    follower.IsSystemGenerated = false;
                    follower.FollowId = Convert.ToInt64(attendanceId);
                    await followerManager.SaveFollowerAsync(request, follower);
                }

                if (attendance.Result != null)
                {
                    attendanceId = attendance.Result.AttendanceId;
                }

                // A log row is written only when no login details exist for this user at fromTime.
                // Otherwise the method returns the generic success message with an empty payload
                // and saves no log.
                var loginDetails = await getLoginDetailsAsync(contactRequest, UserId, fromTime);

                if (loginDetails.Result.Count == 0)
                {
                    var entityOpt1 = new EntityOptions();
                    Dictionary<string, object> dictSave1 = new Dictionary<string, object>();

                    entityOpt1.Id = 0;
                    entityOpt1.IsNewEntity = true;

                    dictSave1.Add("__IsNewEntity", true);
                    dictSave1.Add("__Id", 0);
                    entityOpt1.IsIdentity = true;
                    entityOpt1.PkColumn = "attendancelogid";
                    entityOpt1.TableName = "galmeliohrms_attendancelogs";

                    dictSave1.Add("statusid", 1);
                    dictSave1.Add("Checkin", fromTime);
                    dictSave1.Add("Checkout", DateTime.MinValue);
                    dictSave1.Add("Attendanceid", attendanceId);
                    dictSave1.Add("Photourl", downloadPath);
                    // The raw image bytes are stored together with the saved file path; for a
                    // check-out both stay empty.
                    dictSave1.Add("checkinfiledata", CheckInFileData);
                    dictSave1.Add("Location", Location);
                    dictSave1.Add("Loctaionlatid", Latitude);
                    dictSave1.Add("Locationlngid", Longitude);
                    dictSave1.Add("Attendancetypeid", attendanceType);
                    dictSave1.Add("installedappid", installedappid);

                    var logResponse = await _repository.SaveAsync(request, entityOpt1, dictSave1);
                    // Committing here publishes the attendance row, the follower entry and the log
                    // row together, but only when the transaction was opened by this call.
                    if (rx.StartedLocal)
                    {
                        await request.CommitTransactionAsync();
                    }
                    return ActionResponse.CreateSuccessResponse("Check-In Successfully", logResponse.Result);
                }

                return ActionResponse.CreateSuccessResponse("Save Successfully", "");
            }
        }
    }
}
