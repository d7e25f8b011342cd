/*
 * Handles approval of an attendance regularization form. It reads the employee id and
 * regularization id from the submitted form data. If at least one submitted attendance row is
 * approved, it moves the regularization record to the "Approved" stage of its installed app. It
 * then saves each approved row as a regularization attendance entry, with check-in and check-out
 * converted to UTC. Managers are resolved through DependencyConfig on every call, so calls share
 * no state. A failed stage change or an empty check-in or check-out time ends the call with an
 * error response; otherwise the received request object is returned as a success.
 */
using Galmelio.HRMS.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Galmelio.HRMS.Leaves.Requests;
using Galmelio.HRMS.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Apps.Requests;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Provides actions to be performed on Attendance Regularization approval
    /// </summary>
    internal class AttendanceApprovalActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Uses the runtime type, so a derived class would report its own assembly-qualified name
        /// rather than this one.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;


        #region Properties
        /// <summary>
        /// Name of the action
        /// </summary>
        public string FormActionName => "AttendanceApproval";

        /// <summary>
        /// Description of the action
        /// </summary>
        public string Description => "Attendance Approval ActionProvider";

        /// <summary>
        /// Unique identity of the provider
        /// </summary>
        public UniqueKey UniqueId => Resources.Actions.AttendanceApproval;

        /// <summary>
        /// Action type
        /// </summary>
        public int ActionType => (int)DocActionType.ResourceRequest;
        #endregion

        #region Public Methods
        /// <summary>
        /// Execute the ActionProvider
        /// </summary>
        /// <param name="request"></param>
        /// <param name="providerObject"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            // Passed back unchanged as PkValue in the success response.
            long defaultPKValue = providerObject.DefaultPKValue;

            await System.Threading.Tasks.Task.Delay(0);
            var srequest = SelectRequest.FromRequest(request);
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            var _attendenceManager = DependencyConfig.Resolve<IAttendenceManager>();

            // The expando is read as a dictionary so its "DocParameters" and "RequestObj" members
            // can be fetched by key; if either key is absent, the indexer throws.
            var dictObj = (IDictionary<string, dynamic>)obj;

            List<DocParameter> docParameters = dictObj["DocParameters"];
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;


            //Employee ID
            object EmployeeId = Convert.ChangeType(requestObj["employeeid"].ToString(), Type.GetType("System.Int64"));
            // The id is parsed from its string form, so both "42" and 42 give 42L; a non-numeric
            // value throws a FormatException.
            long EmployeeIds = Convert.ToInt64(EmployeeId);

            //Regularization

            DocParameter Info = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_attendanceregularization");
            // Find returns null when no doc parameter has the type
            // galmeliohrms_attendanceregularization (compared in lower case), and reading
            // Parameters would then throw.
            dynamic parameters = (IDictionary<string, object>)Info.Parameters;
            dynamic Regularizationid = Convert.ChangeType(parameters["regularizationid"].ToString(), Type.GetType("System.Int64"));
            // Used to load the regularization record and stored as RefId on every saved attendance
            // row.
            long Refid = Convert.ToInt64(Regularizationid);


           
            #region Attendence Regularization

            //GetStage
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var AppInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_HRMs_Regularization_App_Regularization");

            // StageId stays 0 when either the installed app or its "Approved" stage is not found,
            // and that 0 is still sent as the target stage below.
            long StageId = 0;
            if (AppInfo.Result != null)
            {
                var stageInfo = await stageManager.GetStageAsync(srequest, AppInfo.Result.InstalledAppId, "Approved");
                if (stageInfo.Result != null)
                {
                    StageId = stageInfo.Result.StageId;
                }

            }

            var regularizationInfo  = await _attendenceManager.GetRegularizationByIdAsync(srequest, Refid);
           

            // Set to true if any single row is approved; one approved row is enough to advance the
            // whole regularization to the approved stage.
            var IsApproved = false;
            if (requestObj.ContainsKey("attendance"))
            {
                // The "attendance" value holds a JSON array that is deserialized into
                // AttendanceRequest rows.
                string AttendenceCheckinCheckout = Convert.ChangeType(requestObj["attendance"].ToString(), typeof(string)).ToString();

                List<AttendanceRequest> AttendenceCheckinCheckoutReq = JsonHelper.DeserializeJson<List<AttendanceRequest>>(AttendenceCheckinCheckout);
                foreach (AttendanceRequest Attendence in AttendenceCheckinCheckoutReq)
                {
                    if (Attendence.IsApproved) IsApproved = true;
                }

                if (IsApproved)
                {
                    if (regularizationInfo.Result != null)
                    {
                        var OldStageIds = Convert.ToInt64(regularizationInfo.Result.Rows[0]["stageid"]);
                        // Built from the first row of the regularization result, taking its
                        // installed app id, current stage and version guid.
                        var StageReq = new ChangeStage()
                        {
                            StageId = StageId,
                            InstalledAppId = Convert.ToInt64(regularizationInfo.Result.Rows[0]["installedappId"]),
                            OldStageId = Convert.ToInt64(regularizationInfo.Result.Rows[0]["stageid"]),
                            VersionGuid = Convert.ToString(regularizationInfo.Result.Rows[0]["versionguid"])
                        };
                        var stageresult = await stageManager.ChangeStageAsync(request, StageReq);
                        if (stageresult.Status == ResponseStatus.Failure)
                        {
                           
                            // Returns code "417" with the manager's message before any attendance
                            // row is saved.
                            return  ActionResponse<FormActionResponse>.CreateErrorResponse("417",stageresult.Message.ToString());
                        }
                    }
                }

                // This second pass saves only the approved rows; unapproved rows are skipped.
                foreach (AttendanceRequest Attendence in AttendenceCheckinCheckoutReq)
                {
                    if (Attendence.IsApproved)
                    {
                        DateTime Date = Attendence.Date;

                        string TimeCheckin = Convert.ToString(Attendence.CheckIn);
                        string TimeCheckOut = Convert.ToString(Attendence.CheckOut);

                        // Rows saved earlier in this loop remain saved when a later row hits this
                        // error.
                        if (TimeCheckin == "" || TimeCheckOut == "")
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("", " Checkin and Checkout Timing  are Missing");
                        }


                        DateTime checkintime = Convert.ToDateTime(Attendence.CheckIn.ToString());
                        string date = checkintime.ToString("yyyy-MM-dd HH:mm:ss");
                        // Formatting to whole seconds and parsing back drops the milliseconds, so
                        // 09:15:30.250 becomes 09:15:30 and the Millisecond used below is 0.
                        checkintime = Convert.ToDateTime(date);

                        DateTime CheckOuttime = Convert.ToDateTime(Attendence.CheckOut.ToString());

                        // Only the clock time is kept, so any date part in the check-in or
                        // check-out value is replaced by the row's Date.
                        TimeSpan inTime = checkintime.TimeOfDay;
                        TimeSpan outTime = CheckOuttime.TimeOfDay;

                        DateTime CheckIn = Date + inTime;
                        CheckIn = CheckIn.ToUniversalTime();

                        DateTime CheckOut = Date + outTime;
                        CheckOut = CheckOut.ToUniversalTime();

                        var _ncD = Date;
                        // Marking the value Local makes ToUniversalTime shift it by the server's
                        // offset; for example, a 09:00 check-in on a server at UTC+05:30 becomes
                        // 03:30 UTC on the same day.
                        var _newCheckInDateTime = new DateTime(_ncD.Year, _ncD.Month, _ncD.Day, checkintime.Hour, checkintime.Minute, checkintime.Second, checkintime.Millisecond, DateTimeKind.Local);
                        _newCheckInDateTime = _newCheckInDateTime.ToUniversalTime();

                        // Check-out is built on the same row date as check-in.
                        var _newCheckOutDateTime = new DateTime(_ncD.Year, _ncD.Month, _ncD.Day, CheckOuttime.Hour, CheckOuttime.Minute, CheckOuttime.Second, checkintime.Millisecond, DateTimeKind.Local);
                        _newCheckOutDateTime = _newCheckOutDateTime.ToUniversalTime();

                        // Every saved row is tagged with the Regularization attendance type,
                        // whatever type the incoming row carried.
                        int _attendanceType = (int)AttendanceTypes.Regularization;

                        // The UTC times are stored as strings through Convert.ToString, which
                        // formats them with the current culture.
                        var requestAttendence = new AttendanceRequest()
                        {
                            AttendanceId = Attendence.AttendanceId,
                            CheckIn = Convert.ToString(_newCheckInDateTime),
                            CheckOut =Convert.ToString(_newCheckOutDateTime),
                            Description = Attendence.Description,
                            EmployeeId = EmployeeIds,
                            IsApproved = Attendence.IsApproved,
                            RefId = Refid,
                            RegularizationapprovalId = Attendence.RegularizationapprovalId,
                            AttendanceTypeId = _attendanceType,//Regularization
                        };

                        // Each approved row is saved on its own call. The row carries the employee
                        // id from the form and RefId linking it to the regularization.
                        await _attendenceManager.SaveRegularizationApprovalAttendanceAsync(request, requestAttendence);
                    }
                }

                

            }
            #endregion

            // Success is returned even when the request has no "attendance" key. The response
            // holds the same expando that was received.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);

        }

        /// <summary>
        /// List of applied apps 
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { };
      #endregion
    }
}
