/*
 * Marks an employee as loss of pay for one date. It reads the employee id, description and
 * check-in date from the submitted form object and looks up the employee's code. When the holiday
 * manager reports the date as a working day and the employee has an applicable shift, it checks
 * for approved leave on that date; without leave, the day counts as loss of pay. If no attendance
 * record exists, a new absent record carrying that flag is inserted. An existing half-day record
 * without leave gets its islop column set. Apart from a failed employee lookup, the result is a
 * success response with no object and a zero key.
 */
using Galmelio.HRMS.Managers;
using Galmelio.CRM.Contacts.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using static Galmelio.HRMS.Resources;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class LopPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "LOP Pre Action";

        public string Description => "LOP Pre Action";

        public UniqueKey UniqueId => Actions.LopPreAction;

         public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
           
            var DefaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = providerObject.RequestObject;

            if (dictObj != null)
            {

                // The request object must hold employeeid, description and checkin keys; a missing
                // key or unparsable value throws instead of producing an error response.
                long EmployeeId =  Convert.ToInt64(dictObj["employeeid"].ToString());
                var description = Convert.ToString(dictObj["description"].ToString());
                // This date, including any time part, becomes both Checkin and Checkout of a newly
                // inserted record.
                DateTime date = DateTime.Parse(dictObj["checkin"].ToString());
                var HolidayManager = DependencyConfig.Resolve<IHolidayManager>();
                var _contactmanager = DependencyConfig.Resolve<IContactManager>();


                // An error from the employee lookup is the only case returned as a failure, with
                // code "501" and the manager's message.
                var getEmp = await _contactmanager.GetEmployeeAsync(srequest, EmployeeId);
                if (getEmp.Status == ResponseStatus.Error)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("501", getEmp.Message);

                var empCode = getEmp.Result.Code;






                // A non-empty result is treated as a working day; an empty one skips all
                // attendance work and still returns success.
                var workingDay = await HolidayManager.GetWorkingDayAsync(srequest, date);// check is working day

                if (workingDay.Result.Count != 0)
                {
                    var AttendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
                    var Shifts = await AttendenceManager.getUserApplicableShiftsAsync(srequest, EmployeeId);


                    if (Shifts.Result.Count != 0)
                    {
                        // Only the first applicable shift row is used, so with several shifts the
                        // order returned by the attendance manager decides which shiftid is
                        // stored.
                        long shiftid = Convert.ToInt64((Shifts.Result[0]["shiftid"]).ToString());
                        var attendanceInf = await AttendenceManager.GetAttendanceAsync(srequest, EmployeeId, date);

                        var leaveManager = DependencyConfig.Resolve<ILeaveManager>();
                        var leaveInfo = await leaveManager.GetApprovedLeaveByEmployeeidAndDateAsync(srequest, EmployeeId, date);
                        // Starts false and turns true only when no approved leave covers the date.
                        var islop = false;

                        if (leaveInfo.Result.Count == 0)// if no leave for that date than mark as lop
                        {
                            islop = true;
                        }

                        if (attendanceInf.Result == null)// if employee dont have any attendence than.
                        {
                            // Id 0 with IsNewEntity and IsIdentity makes the repository insert a
                            // row and let the database assign Attendanceid.
                            EntityOptions options = new EntityOptions()
                            {
                                Id = 0,
                                IsNewEntity = true,
                                IsIdentity = true,
                                PkColumn = "Attendanceid",
                                TableName = "galmeliohrms_attendance"
                            };
                            // ispresent is false for the inserted row, while islop may be false
                            // when approved leave covers the day, so a record is created either
                            // way.
                            var dict = new Dictionary<string, object>
                                {
                                   {"__IsNewEntity",true},  { "__Id",0},
                                   { "statusid", 1 },{"Checkin",date}, {"Checkout",date }, {"Employeeid",EmployeeId },{"ispresent",false },
                                    {"islop",islop },
                                    {"shiftid",shiftid }
                                };
                            dict.Add("description", description);
                            dict.Add("empcode", empCode);
                            var Result = await BaseManager._repository.SaveAsync(request, options, dict);



                        }
                        else if (attendanceInf.Result.IsHalfDay & islop)// if employee has half day attendance without leave than mark as lop
                        {
                            // Reached only for an existing half-day record with no approved leave;
                            // full-day records and half days covered by leave are left unchanged.
                            Dictionary<string, object> 
                                parameters = new Dictionary<string, object>();
                            // The update touches only islop on the row matching the existing
                            // attendance id, and islop is always true at this point.
                            var Update = new Update("Galmeliohrms_Attendance");

                            parameters.Add("islop", islop);
                            Update.Values(parameters)
                                    .Where(Exp.Eq("attendanceid", attendanceInf.Result.AttendanceId));

                            var ds = await BaseManager._repository.ExecuteAsync(request, Update);





                        }
                    }


                }



            }
            // The caller gets no object back and a key of 0, whether or not anything was written.
            FormActionResponse formActionRes = new FormActionResponse();
            formActionRes.Obj = null;
            formActionRes.PkValue = 0;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionRes);

        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { };
    }
}
