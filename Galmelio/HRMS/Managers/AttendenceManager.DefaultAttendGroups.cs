using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Galmelio.HRMS.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.HRMS.Leaves.Requests;

namespace Galmelio.HRMS.Managers
{

    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {
        public async Task<ActionResponse> SavePresentbyDefaultAttendence(ActionRequest request, DateTime AttendanceDate)
        {
            List<string> messages = new List<string>();
            SelectRequest attendancerequest = SelectRequest.FromRequest(request);
            // Only the date part is kept, so check-in and check-out below are built from midnight
            // of the attendance day plus the shift's time of day.
            DateTime attendanceDay = AttendanceDate.Date;
            var manager = DependencyConfig.Resolve<IHolidayManager>();
            var HolidayHold = await manager.GetWorkingDayAsync(attendancerequest, attendanceDay);

            // An empty result from GetWorkingDayAsync is treated as a non-working day: nothing is
            // read or written and the method reports success.
            if (HolidayHold.Result.Count != 0)
            {
                // Only groups whose effective range covers the day and whose status is 1 are
                // selected; the retirement step below sets status 2, which removes a group from
                // later runs.
                string Defaultsettings = "select * from galmeliohrms_defaultattendgroups where '" + attendanceDay.ToString() + "' BETWEEN effectivefrom AND effectiveto AND statusid =1";
                SelectOptions Selectoption = new SelectOptions()
                {
                    DefaultSort = "attendgroupid",
                    Parameters = null,
                    Query = Defaultsettings.ToString(),
                    __TableName = "",

                };

                // Groups are processed in ascending attendgroupid order, matching DefaultSort.
                attendancerequest.SortBy(new Unibase.Data.Sorting.SortList
                {
                    new Unibase.Data.Sorting.Sort("attendgroupid", Unibase.Data.Enums.SortOrder.Ascending)
                });

                var result = await this.GetJsonAsync(attendancerequest, "", Selectoption);


                List<Dictionary<string, object>> Defaultsetting = new List<Dictionary<string, object>>();
                // An empty payload leaves the list empty, which falls through to the "not present"
                // message.
                if (!string.IsNullOrEmpty(result.Result.Data)) Defaultsetting = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(result.Result.Data);
                long attendgroupId = 0;

                if (Defaultsetting.Count > 0)
                {
                    for (int i = 0; i < Defaultsetting.Count; i++)
                    {
                        attendgroupId = Convert.ToInt64(Defaultsetting[i]["attendgroupid"].ToString());
                        DateTime EffectiveTo = Convert.ToDateTime(Defaultsetting[i]["effectiveto"].ToString());
                        long installedappId = Convert.ToInt64(Defaultsetting[i]["installedappid"].ToString());
                        long stageId = Convert.ToInt64(Defaultsetting[i]["stageid"].ToString());

                        var Where = Exp.Eq("attendgroupid", attendgroupId);
                        var Attendee = new Select().AllColumns().From("galmeliohrms_defaultattendees").Where(Where);
                        List<Parameter> Parameter = new List<Parameter>();
                        Parameter.Add(new Parameter("attendgroupid", attendgroupId));

                        var Attendeeresult = await this.GetDataTableAsync(attendancerequest, Attendee, Parameter);

                        if (Attendeeresult.Rows.Count > 0)
                        {
                            for (int atten = 0; atten < Attendeeresult.Rows.Count; atten++)
                            {
                                // An empty employee id becomes 0 and is still passed through the
                                // leave, contact and shift lookups.
                                long employeeid = string.IsNullOrEmpty(Attendeeresult.Rows[atten]["employeeid"].ToString()) ? 0 : Convert.ToInt64(Attendeeresult.Rows[atten]["employeeid"]);

                                var categoryResponse = await DependencyConfig.Resolve<ILeaveManager>().GetLeaveRequestByEmployeeidAndDateAsync(attendancerequest, employeeid, attendanceDay);

                                var managerEmployee = DependencyConfig.Resolve<IContactManager>();
                                var employeeresponse = await managerEmployee.GetEmployeeAsync(attendancerequest, employeeid);
                                // Any leave request found for the day skips the employee silently,
                                // with no message added.
                                if (categoryResponse.Result.Count == 0)
                                {
                                    var categoryShift = await this.getUserApplicableShiftsAsync(attendancerequest, employeeid);
                                    if (categoryShift.Result.Count > 0)
                                    {
                                        // Only the first applicable shift is used when an employee
                                        // has several.
                                        DateTime sht_fromtime = Convert.ToDateTime(categoryShift.Result[0]["fromtime"].ToString());
                                        DateTime sht_totime = Convert.ToDateTime(categoryShift.Result[0]["totime"].ToString());
                                        long shiftid = Convert.ToInt64(categoryShift.Result[0]["shiftid"].ToString());
                                        TimeSpan from_tim = sht_fromtime.TimeOfDay;
                                        TimeSpan to_tim = sht_totime.TimeOfDay;

                                        DateTime CheckInTime = attendanceDay + from_tim;
                                        // For a shift crossing midnight, e.g. 22:00 to 06:00,
                                        // check-out lands on the same day and comes before
                                        // check-in.
                                        DateTime Checkouttime = attendanceDay + to_tim;
                                        long AttendanceID = 0;
                                        // An existing record for the employee and day supplies its
                                        // id, so the save reuses that attendance; with none the id
                                        // stays 0.
                                        var Attendanceresult = await this.GetAttendanceAsync(attendancerequest, employeeid, attendanceDay);
                                        if (Attendanceresult.Result != null)
                                        {
                                            AttendanceID = Attendanceresult.Result.AttendanceId;
                                        }
                                        // Type 5 and the description mark the row as created by
                                        // default, and RefId links it back to its group.
                                        int AttendanceType = 5;
                                        AttendanceRequest request1 = new AttendanceRequest()
                                        {
                                            CheckIn = Convert.ToString(CheckInTime),
                                            CheckOut = Convert.ToString(Checkouttime),
                                            Description = "present by default",
                                            EmployeeId = employeeid,
                                            RefId = attendgroupId,
                                            StatusId = 1,
                                            AttendanceId = AttendanceID,
                                            AttendanceTypeId = AttendanceType,
                                            ShiftId = shiftid
                                        };
                                        var attendanceResultresult = await this.SavePresentbyDefaultAttendenceAsync(ActionRequest.FromRequest(attendancerequest), request1);
                                        if (attendanceResultresult.Status == ResponseStatus.Error)
                                        {
                                            messages.Add(attendanceResultresult.Message + " For this Employee " + employeeresponse.Result.EmployeeName);
                                        }
                                    }
                                    else
                                    {
                                        messages.Add("Shift doesn't Exist For this Employee " + employeeresponse.Result.EmployeeName);
                                    }
                                }
                            }
                        }

                        // The group is retired only when this runs on the day its validity ends,
                        // compared against the server clock rather than attendanceDay, so running
                        // for a past date never retires it.
                        if (DateTime.Now.Date == EffectiveTo)
                        {
                            var stagemanager = DependencyConfig.Resolve<IStageManager>();
                            var stageresponse = await stagemanager.GetStageAsync(attendancerequest, installedappId, "InActive");
                            // If no "InActive" stage is found for the installed app, the group's
                            // current stage id is written back unchanged while its status still
                            // moves to 2.
                            if (stageresponse.Result != null) stageId = stageresponse.Result.StageId;

                            dynamic dic1 = new Dictionary<string, object>();
                            dic1.Add("statusid", 2);
                            dic1.Add("stageid", stageId);
                            dynamic groupUpdate = new Update("galmeliohrms_defaultattendgroups").Values(dic1).Where(Exp.Eq("attendgroupid", attendgroupId));
                            await _repository.ExecuteAsync(request, groupUpdate);
                        }
                    }
                }
                else
                {
                    messages.Add("Default Attendance  not Present In This Date.");
                }

                // Problems from every group and employee are collected first and returned as one
                // error, so a failure for one employee does not stop the rest; saves already made
                // are kept even when the response is an error.
                if (messages.Count > 0)
                {
                    string mess = String.Join("; \n", messages);
                    return ActionResponse.CreateErrorResponse("417", mess);
                }
            }
            return ActionResponse.CreateSuccessResponse("attendance configured.");
        }

    }
}
