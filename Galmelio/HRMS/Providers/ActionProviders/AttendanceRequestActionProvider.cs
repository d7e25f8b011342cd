/*
 * Validates and saves attendance regularization entries submitted with a form action. ExecuteAsync
 * reads the employee id from the request object and the regularization id from the matching
 * document parameter. It then checks each entry in the "attendance" JSON array against the
 * employee's cutoff day and its check-in and check-out times. Each entry that passes is converted
 * to UTC and saved through the attendance manager. Once every entry passes, the original request
 * object is returned in a success response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using System.Dynamic;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Requests;
using System;
using Galmelio.HRMS.Managers;
using Galmelio.HRMS.Leaves.Requests;
using Unibase.Core.Helpers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal class AttendanceRequestActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region pubic methods
        /// <summary>
        /// Resolves to the assembly-qualified name of the runtime type, so a subclass would report
        /// its own type rather than this one.
        /// </summary>
        public string ControllerClass
        {
            get
            {
                return GetType().AssemblyQualifiedName;
            }
        }
        public string FormActionName
        {
            get { return "AttendanceRequest"; }
        }
        public string Description
        {
            get { return "AttendanceRequest ActionProvider"; }
        }
        public UniqueKey UniqueId
        {
            get { return Resources.Actions.AttendanceRequest; }
        }

        public int ActionType
        {
            get { return 2; }
        }
        /// <summary>
        /// Entries are saved one at a time inside the loop, so an error return on a later entry
        /// leaves the earlier entries already saved.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            await Task.Delay(0);
            SelectRequest srequest = SelectRequest.FromRequest(request);
              
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>(); 
            IDictionary<string, dynamic> dictObj = obj as IDictionary<string, dynamic>; 

            // Requires "DocParameters" and "RequestObj" keys in the request object; a missing key
            // makes the dictionary indexer throw.
            List<DocParameter> docParameters = dictObj["DocParameters"];
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            // The employee id arrives as text and is parsed to Int64, so a missing or non-numeric
            // value throws here.
            object EmployeeId = Convert.ChangeType(requestObj["employeeid"].ToString(), System.Type.GetType("System.Int64"));
            // The document type is matched case-insensitively. If no parameter has that type, Info
            // is null and the next line throws.
            DocParameter Info = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_attendanceregularization");
            dynamic parameters = (IDictionary<string, object>)Info.Parameters;

            dynamic Regularizationid = Convert.ChangeType(parameters["regularizationid"].ToString(), System.Type.GetType("System.Int64"));


            long EmployeeIds = Convert.ToInt64(EmployeeId);
            long Refid = Convert.ToInt64(Regularizationid);
            IAttendenceManager _attendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
            // Without an "attendance" key, nothing is validated or saved and the method goes
            // straight to the success response.
            if (requestObj.ContainsKey("attendance"))
            {
                string AttendenceCheckinCheckout = Convert.ChangeType(requestObj["attendance"].ToString(), typeof(Object)).ToString();
                List<AttendanceRequest> AttendenceCheckinCheckoutReq = AttendenceCheckinCheckout.DeserializeJson<List<AttendanceRequest>>();
                foreach (AttendanceRequest Attendence in AttendenceCheckinCheckoutReq)
                {
                    DateTime Date = Attendence.Date;
                    DateTime _date = Convert.ToDateTime(Date);
                    // The cutoff is fetched again for each entry with the same request and
                    // employee.
                    var _cutOffDate = await _attendenceManager.getRegularizationCutoffDate(srequest, EmployeeIds);
                   
                    // A cutoff of 0 turns the check off. Otherwise only the day of the month is
                    // compared: with a cutoff of 25, an entry dated the 27th is rejected and one
                    // dated the 25th passes.
                    if (_cutOffDate != 0)
                    {
                        if (_date.Day > _cutOffDate)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Regularization Request less Then CutoffDate");
                        }
                    }
                    string TimeCheckin = Attendence.CheckIn?.ToString() ?? "";
                    string TimeCheckOut = Attendence.CheckOut?.ToString() ?? "";

                    // Both times must be present, because a null CheckIn or CheckOut becomes an
                    // empty string here.
                    if (TimeCheckin == "" || TimeCheckOut == "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", " Checkin and Checkout Timing  are Missing");
                    }

                    // Formatting to seconds and parsing back drops fractional seconds, so
                    // 09:15:30.500 becomes 09:15:30.
                    DateTime checkintime = Convert.ToDateTime(Attendence.CheckIn.ToString());
                    string date = checkintime.ToString("yyyy-MM-dd HH:mm:ss");
                    checkintime = Convert.ToDateTime(date);
                    DateTime CheckOuttime = Convert.ToDateTime(Attendence.CheckOut.ToString());
                    //Convert the Normal Date into UTC Time
                    TimeSpan inTime = checkintime.TimeOfDay;
                    TimeSpan outTime = CheckOuttime.TimeOfDay;
                    string errordate = Date.ToString("dd/MM/yyyy");
                    // Only times of day are compared: check-in 18:00 with check-out 09:00 is
                    // rejected, and the message carries the date formatted as dd/MM/yyyy.
                    if (outTime < inTime)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("Error", errordate + " Checkout time should be less then checkin time");
                    }


                    DateTime CheckIn = Date + inTime;
                    CheckIn = CheckIn.ToUniversalTime();
                    DateTime CheckOut = Date + outTime;
                    CheckOut = CheckOut.ToUniversalTime();
                    var _ncD = Date;
                    // Joins the entry's calendar date with the parsed time as local time, then
                    // converts to UTC using the server's time zone.
                    DateTime _newCheckInDateTime = new DateTime(_ncD.Year, _ncD.Month, _ncD.Day, checkintime.Hour, checkintime.Minute, checkintime.Second, checkintime.Millisecond, System.DateTimeKind.Local);
                    _newCheckInDateTime = _newCheckInDateTime.ToUniversalTime();
                    DateTime _newCheckOutDateTime = new DateTime(_ncD.Year, _ncD.Month, _ncD.Day, CheckOuttime.Hour, CheckOuttime.Minute, CheckOuttime.Second, checkintime.Millisecond, System.DateTimeKind.Local);
                    _newCheckOutDateTime = _newCheckOutDateTime.ToUniversalTime();

                    // Check-in and check-out are stored as strings of the UTC values, and the
                    // reference id links the entry to the regularization document.
                    var requestAttendence = new AttendanceRequest
                    {
                        AttendanceId = Attendence.AttendanceId,
                        CheckIn = Convert.ToString(_newCheckInDateTime),
                        CheckOut = Convert.ToString(_newCheckOutDateTime),
                        Description = Attendence.Description,
                        EmployeeId = EmployeeIds,
                        RefId = Refid,
                        RegularizationapprovalId = Attendence.RegularizationapprovalId,
                    };
                    await _attendenceManager.SaveRegularizationApprovalAsync(request, requestAttendence);
                }               
            }

          
            FormActionResponse formAction_res = new FormActionResponse();
            // The response carries back the incoming object unchanged, together with the default
            // primary key value.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }
        #endregion

        /// <summary>
        /// A new empty list is returned on each access.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>(); }
        }
    }
}
