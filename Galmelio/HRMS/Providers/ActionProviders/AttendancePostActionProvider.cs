/*
 * Runs after an attendance form is posted. It reads the attendance id, check-in, check-out and
 * total minutes from the request's "galmeliohrms_attendance" doc parameters. It then asks the
 * attendance manager for an existing log of type 6 for that attendance and check-in, and inserts a
 * new attendance log row through the shared repository only when none is found. A failed save
 * returns an error response. Otherwise the posted request object is returned with the provider's
 * default primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;


namespace Galmelio.HRMS.Providers.ActionProviders
{
    class AttendancePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // The assembly-qualified name includes the assembly, so this value changes if the
                // class is renamed, moved to another namespace or built into another assembly.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "AttendancePostActionProvide";
            }
        }

        public string Description
        {
            get
            {
                return "AttendancePostActionProvide";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.AttendancePostActionProvide;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            dynamic IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            
            await Task.Delay(0);

            SelectRequest srequest = SelectRequest.FromRequest(request);
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
            Galmelio.HRMS.Managers.IAttendenceManager _attendenceManager = DependencyConfig.Resolve<Galmelio.HRMS.Managers.IAttendenceManager>();
            // ExpandoObject implements IDictionary<string, object>, so keys can be read by name. A
            // missing "DocParameters" or "RequestObj" key makes the indexer throw
            // KeyNotFoundException.
            var dictObj = (IDictionary<string, object>)obj;
            var docParameters = (List<DocParameter>)dictObj["DocParameters"];
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

            // The match ignores case through ToLower. Find returns null when no doc parameter has
            // this type, and the next line would then throw.
            var AttendanceInfo = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_attendance");
            dynamic parameters = (IDictionary<string, object>)AttendanceInfo.Parameters;
            // ChangeType returns the parsed Int64 boxed as object. Text that is not an integer
            // throws FormatException.
            var AttendanceId = Convert.ChangeType(parameters["attendanceid"].ToString(), Type.GetType("System.Int64"));
            var checkIn = parameters["checkin"].ToString();
            // Convert.ToDateTime parses with the current culture, so the same text can give
            // different dates on machines with different settings.
            DateTime CheckInTime = Convert.ToDateTime(checkIn);
            var checkOut = parameters["checkout"];
            DateTime CheckOutTime = Convert.ToDateTime(checkOut);
            long totalMinutes = Convert.ToInt64(parameters["totalminutes"].ToString());
            var _attendanceTypeId = 6;
            // Whether anything is written depends only on this lookup. If a matching log already
            // exists, the method skips the insert and still reports success.
            var _attendanceLog = _attendenceManager.GetAttendanceLogByTypeAsync(srequest, AttendanceId, _attendanceTypeId, CheckInTime, checkOut);
            if (_attendanceLog.Result.Result == null)
            {
                EntityOptions options = new EntityOptions();
                Dictionary<string, object> Dict = new Dictionary<string, object>();


                // Identity with Id 0 and IsNewEntity marks an insert where the database assigns
                // attendancelogid. IsExcludeFromAudit keeps this row out of audit records.
                options = new EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = "galmeliohrms_attendancelogs",
                    PkColumn = "attendancelogid",
                    IsExcludeFromAudit = true,
                    Id = 0
                };
                // The dictionary keys become column values. The two "__" entries repeat the
                // new-entity flag and the zero id alongside the row data.
                Dict.Add("__IsNewEntity", true);
                Dict.Add("__Id", 0);
                Dict.Add("statusid", 1);
                Dict.Add("checkin", CheckInTime);
                Dict.Add("checkout", CheckOutTime);
                Dict.Add("totalminutes", totalMinutes);
                Dict.Add("Attendanceid", AttendanceId);
                Dict.Add("Attendancetypeid", _attendanceTypeId);
                ActionResponse response = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, options, Dict);
                // On failure the repository's message is returned under code "404", and the
                // success response below is never built.
                if (response.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as System.Dynamic.ExpandoObject;
            // PkValue comes from the provider object, not from the saved log.
            formAction_res.PkValue = defaultPKValue;

            ActionResponse<FormActionResponse> successResponse = ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
            return successResponse;
        }


        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Each call returns a new empty list.
                return new List<UniqueKey>();
            }
        }
    }
}
