/*
 * Handles attendance approval and regularization records: it approves or rejects attendance edits,
 * deletes log rows, reads an employee's logs for the current UTC day, saves regularization
 * approvals and lists them over a date range. Each write method opens a transaction on the
 * incoming ActionRequest and derives a SelectRequest from it for reads. It commits only when
 * StartedLocal shows the transaction was opened here, so an outer caller's transaction keeps
 * control. On its rejection path, AttendanceApprovalUpdateAsync calls
 * GetAttendanceLogByAttendanceIdAsync and DeleteAttendanceLogAsync, keeping the attendance row and
 * its log rows in step on times, minutes and status.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Galmelio.CRM.Contacts.Managers;

using Galmelio.HRMS.Infos;
using Galmelio.HRMS.Leaves.Requests;

namespace Galmelio.HRMS.Managers
{
    /// <summary>
    ///  AttendenceManager Async Methods
    /// </summary>
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {

        /// <summary>
        /// Applies an approval decision to one attendance record. When approved, the requested
        /// check-in and check-out overwrite the attendance row and its newest log row. Otherwise,
        /// if more than one log exists, the newest log is deleted and the attendance row is rebuilt
        /// from the remaining logs. A rejection with one log or none writes nothing, yet the same
        /// success response is returned.
        /// </summary>
        public async Task<ActionResponse> AttendanceApprovalUpdateAsync(ActionRequest request, AttendanceRequest obj)
        {
            using var requestTrans = await request.BeginTransactionAsync();

            var srequest = SelectRequest.FromRequest(request);

            long Employeeid = obj.EmployeeId;

            long Attendanceid = obj.AttendanceId;

            IContactManager EmpManager =  Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();

            // The employee must exist, because Result is read without a null check.
            var Response = await EmpManager.GetEmployeeAsync(srequest, Employeeid);

            string Employeecode = Response.Result.Code;

            var CheckIn = Convert.ToDateTime(obj.CheckIn);

            var CheckOut = Convert.ToDateTime(obj.CheckOut);

            // Minutes are built from the span's hour and minute parts; for example, check-in 09:15
            // and check-out 17:45 give 8h30m, so TotalMinutes = 8*60+30 = 510.
            TimeSpan Duration = CheckOut - CheckIn; 
            var TotalHours = Duration.Hours;
            var TotalMinutes = Duration.Minutes;
            TotalMinutes = ((TotalHours * 60) + TotalMinutes);

            // Both branches below keep statusid at 1.
            var statusId = 1;

            // Picks the newest log row for this attendance by createddate descending with LIMIT 1;
            // the id also goes into the parameter list.
            var select = "select  * from galmeliohrms_attendancelogs where attendanceid= '" + Attendanceid.ToString() + "'order by createddate DESC LIMIT 1";

            List<Parameter> param = new()
            {
                new Parameter("attendanceid", Attendanceid)
            };

            DataTable ConfirmDt = await GetDataTableAsync(srequest, select, param);

            // Rows[0] requires at least one log row, so an attendance with no logs throws here
            // before anything is written.
            var Attendancelogid = ConfirmDt.Rows[0]["attendancelogid"];

            if (obj.IsApproved == true)
            {

                statusId = 1;

                var parameters = new Dictionary<string, object>();
                var Update = new Update("Galmeliohrms_Attendance");

                parameters.Add("Checkin", CheckIn);
                parameters.Add("Checkout", CheckOut);
                parameters.Add("totalminutes", TotalMinutes);
                parameters.Add("statusid", statusId);

                // Only the attendance row with this id is rewritten.
                Update.Values(parameters).Where(Exp.Eq("attendanceid", Attendanceid));

                var ds = await _repository.ExecuteAsync(request, Update);

                var parameters1 = new Dictionary<string, object>();
                var Update1 = new Update("galmeliohrms_attendancelogs");

                parameters1.Add("Checkin", CheckIn);
                parameters1.Add("Checkout", CheckOut);
                parameters1.Add("totalminutes", TotalMinutes);
                parameters1.Add("statusid", statusId);

                // Only the newest log row found above is updated, not every log of the attendance.
                Update1.Values(parameters1).Where(Exp.Eq("attendancelogid", Attendancelogid));

                var da = await _repository.ExecuteAsync(request, Update1);

                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
            }
            else
            {

                 // The list comes back newest first, but only its count is used here.
                 var attlog = await GetAttendanceLogByAttendanceIdAsync(srequest, Attendanceid);

                // With a single log, this branch is skipped, so the rejection changes neither the
                // attendance nor its log.
                if(attlog.Result.Count > 1)
                {

                    var Attendancelogids = Convert.ToInt64(Attendancelogid.ToString());

                    // Removes the newest log, located by the earlier query, before the remaining
                    // logs are aggregated.
                    var delete = await DeleteAttendanceLogAsync(request, Attendancelogids);

                    // Aggregates the remaining logs; for example, logs 09:00–12:00 and 13:00–18:00
                    // give check-in 09:00 and check-out 18:00, so 540 minutes are stored,
                    // including the gap between them.
                    var select1 = "select Min(checkin) as checkin,max(checkout) as checkout from galmeliohrms_attendancelogs where attendanceid = "  +Attendanceid.ToString();

                    List<Parameter> param1 = new()
                    {
                         new Parameter("attendanceid", Attendanceid)
                    };

                    DataTable ConfirmDt1 = await GetDataTableAsync(srequest, select1, param1);

                    if(ConfirmDt1 != null)
                    {
                        // The count check above guarantees at least one log remains, so these
                        // aggregates come from real rows.
                        var logCheckIn = ConfirmDt1.Rows[0]["checkin"];
                        var logCheckOut = ConfirmDt1.Rows[0]["checkout"];
                        
                        var oldCheckIn = Convert.ToDateTime(logCheckIn);
                        var oldCheckOut = Convert.ToDateTime(logCheckOut);

                        TimeSpan oldDuration = oldCheckOut - oldCheckIn;
                        var oldTotalHours = oldDuration.Hours;
                        var oldTotalMinutes = oldDuration.Minutes;
                        oldTotalMinutes = ((oldTotalHours * 60) + oldTotalMinutes); 

                        var parameters = new Dictionary<string, object>();
                        var Update = new Update("Galmeliohrms_Attendance");

                        parameters.Add("Checkin", oldCheckIn);
                        parameters.Add("Checkout", oldCheckOut);
                        parameters.Add("totalminutes", oldTotalMinutes);
                        parameters.Add("statusid", statusId);

                        Update.Values(parameters).Where(Exp.Eq("attendanceid", Attendanceid));

                        var ds = await _repository.ExecuteAsync(request, Update);

                        var parameters1 = new Dictionary<string, object>();
                        var Update1 = new Update("Galmeliohrms_Attendancelogs");

                        parameters1.Add("statusid", statusId);

                        // Unlike the approval branch, this sets statusid on every log of the
                        // attendance.
                        Update1.Values(parameters1).Where(Exp.Eq("attendanceid", Attendanceid));

                        var data = await _repository.ExecuteAsync(request, Update1);

                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();

                    }

                }

            }

              return ActionResponse.CreateSuccessResponse(" saved successfully", null);

        }

        /// <summary>
        /// Deletes one log row by its primary key. It runs on a new ActionRequest that carries only
        /// the caller's Identity. An id of 0 skips the delete but still reports success.
        /// </summary>
        public async Task<ActionResponse> DeleteAttendanceLogAsync(ActionRequest request, long AttendanceLogid)
        {

            if (AttendanceLogid != 0)
            {
                var arequest = new ActionRequest { Identity = request.Identity };
                var entityoptions = new EntityOptions()
                {
                    TableName = "galmeliohrms_attendancelogs",
                    PkColumn = "attendancelogid",
                    Id = AttendanceLogid,
                };
                await _repository.DeleteAsync(arequest, entityoptions);
            }

            return ActionResponse.CreateSuccessResponse("deleted successfully", null);

        }

        /// <summary>
        /// Returns every log for the attendance, newest first. The condition is ANDed onto any
        /// filter already on the request, and the passed request is modified in place.
        /// </summary>
        public async Task<SelectResponse<List<AttendanceCheckinDetails>>> GetAttendanceLogByAttendanceIdAsync(SelectRequest request, long Attendanceid)
         {
             var Date = DateTime.UtcNow.Date;

             var exp = request.Filter();
             exp &= Exp.Eq(AttendanceCheckinDetails.Property.AttendanceId.ToString(), Attendanceid);
             request.Filter(exp);
             request.SortBy(new SortList { new Sort(Infos.Attendance.Property.CreatedDate.ToString(), SortOrder.Descending) });
             var lastRecord = await GetListAsync<AttendanceCheckinDetails>(request);

             return lastRecord;
         }

        /// <summary>
        /// Finds today's newest log for an employee whose check-out is recorded, where today means
        /// the UTC date. If none matches, it returns a response whose Result is null.
        /// </summary>
        [SelectMethod(ApiName = " Get  AttendanceLog  ", ParamName1 = "employeeid", AppName = "Hrms", Description = " GetAttendanceLog ", UniqueName = "Galmelio_hrms_Attendence_GetAttendanceLog", MethodName = "GetAttendanceLog", ModuleName = "attendence", PackageName = "galmelio")]
        public async Task<SelectResponse<AttendanceCheckinDetails>> GetAttendanceLogAsync(SelectRequest request, long EmployeeId)
         {
             var _checkInDate = DateTimeHelper.ToDate(DateTime.UtcNow);
             var _checkOutDate = DateTimeHelper.GetMinDate();
             var exp = request.Filter();
             exp &= Exp.Eq(AttendanceCheckinDetails.Property.EmployeeId.ToString(), EmployeeId);
             // Rows whose CheckOutDate equals the minimum date are excluded, so only entries with
             // a recorded check-out qualify.
             exp &= !Exp.Eq(AttendanceCheckinDetails.Property.CheckOutDate.ToString(), _checkOutDate);
             exp &= Exp.Eq(AttendanceCheckinDetails.Property.CheckInDate.ToString(), _checkInDate);
             request.Filter(exp);
             request.SortBy(new SortList { new Sort(Infos.Attendance.Property.CreatedDate.ToString(), SortOrder.Descending) });
             var lastRecord = await GetSingleAsync<AttendanceCheckinDetails>(request);
             if (lastRecord.Result is not null)
             {
                 return lastRecord;
             }
             // A new response is built here, so any other fields set on lastRecord are not passed
             // back.
             return new SelectResponse<AttendanceCheckinDetails>()
             {
                 Result = null
             };
         }

        /// <summary>
        /// Same lookup as GetAttendanceLogAsync but without the check-out condition, so an entry
        /// still open today can be returned.
        /// </summary>
        [SelectMethod(ApiName = " Get  AttendanceLog lastRecord  ", ParamName1 = "employeeid", AppName = "Hrms", Description = " GetAttendanceLog lastRecord ", UniqueName = "Galmelio_hrms_Attendence_GetAttendanceLogLastRecord", MethodName = "GetAttendanceLogLastRecord", ModuleName = "attendence", PackageName = "galmelio")]
        public async Task<SelectResponse<AttendanceCheckinDetails>> GetAttendanceLogLastRecordAsync(SelectRequest request, long EmployeeId)
         {
             var _checkinDate = DateTimeHelper.ToDate(DateTime.UtcNow);
             var exp = request.Filter();
             exp &= Exp.Eq(AttendanceCheckinDetails.Property.EmployeeId.ToString(), EmployeeId);
             exp &= Exp.Eq(AttendanceCheckinDetails.Property.CheckInDate.ToString(), _checkinDate);
             request.Filter(exp);
             request.SortBy(new SortList { new Sort(Infos.Attendance.Property.CreatedDate.ToString(), SortOrder.Descending) });
             var lastRecord = await GetSingleAsync<AttendanceCheckinDetails>(request);

             return lastRecord;
         }

        /// <summary>
        /// Inserts a regularization approval when RegularizationapprovalId is 0 and updates the
        /// existing row otherwise. An insert sets statusid to 1 and links the attendance and the
        /// regularization (taken from RefId). An update rewrites only times, minutes, employee and
        /// description, leaving status and links as they were.
        /// </summary>
        public async Task<ActionResponse> SaveRegularizationApprovalAsync(ActionRequest request, AttendanceRequest obj)
        {
             
            using var requestTrans = await request.BeginTransactionAsync();

            var srequest = SelectRequest.FromRequest(request);

            var CheckIn = Convert.ToDateTime(obj.CheckIn);

            var CheckOut = Convert.ToDateTime(obj.CheckOut);

            TimeSpan Duration = CheckOut - CheckIn; 
            var TotalHours = Duration.Hours;
            var TotalMinutes = Duration.Minutes;
            // Same minute calculation as in approval: a 2h05m span gives 2*60+5 = 125.
            TotalMinutes = ((TotalHours * 60) + TotalMinutes);


            if (obj.RegularizationapprovalId == 0)
            {
                var options = new EntityOptions();
                var dict = new Dictionary<string, object>();
                // The options and the dictionary both mark a new entity with id 0, and IsIdentity
                // is set for the key column.
                options.Id = 0;
				options.IsNewEntity = true;
				dict.Add("__IsNewEntity", true);
				dict.Add("__Id", 0);
		        options.IsIdentity = true;
                options.PkColumn = "regularizationapprovalid";
                options.TableName = "galmeliohrms_regularizationapproval";
                dict.Add("statusid", 1);
                dict.Add("Checkin", CheckIn);
                dict.Add("Checkout", CheckOut);
                dict.Add("Totalminutes", TotalMinutes);
                dict.Add("Attendanceid", obj.AttendanceId);
                dict.Add("Employeeid", obj.EmployeeId);
                dict.Add("Regularizationid", obj.RefId);
                dict.Add("Description", obj.Description);

                var Result = await _repository.SaveAsync(request, options, dict);

                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
            }
            else
            {

                var parameters = new Dictionary<string, object>();
                var Update = new Update("galmeliohrms_regularizationapproval");

                parameters.Add("CheckIn",CheckIn);
                parameters.Add("CheckOut",CheckOut);
                parameters.Add("TotalMinutes",TotalMinutes);
                parameters.Add("Employeeid",obj.EmployeeId);
                parameters.Add("Description",obj.Description);

                // Only the row with the given approval id is updated; an id that matches no row
                // updates nothing, and success is still returned.
                Update.Values(parameters).Where(Exp.Eq("regularizationapprovalid", obj.RegularizationapprovalId));

                var ds = await _repository.ExecuteAsync(request, Update);

                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
            }

            return ActionResponse.CreateSuccessResponse(" saved successfully", null);
        }

        [SelectMethod(ApiName = "getregularizationcheckincheckoutdetails", ParamName1 = "employeeid", ParamName2 = "checkin" , ParamName3 = "checkout", AppName = "hrms", Description = "getregularizationcheckincheckoutdetails", UniqueName = "galmelio_hrms_regularization_getregularizationcheckincheckoutdetails", MethodName = "getregularizationcheckincheckoutdetails", ModuleName = "regularization", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Dictionary<string, object>>>> GetRegularizationCheckinCheckoutDetailsAsync(SelectRequest request, long EmployeeId, DateTime checkin, DateTime checkout)
        {
           // The added date column converts checkin from UTC to Asia/Kolkata before taking its
           // date, while the range filter applies date() to the stored values without that
           // conversion.
           var select = "select date(checkin  AT TIME ZONE 'UTC' at time zone 'Asia/Kolkata') as date,* from " +
            		"galmeliohrms_regularizationapproval where employeeid = '" + EmployeeId.ToString() + "' and (date(checkin) " +
            		"between '" + checkin.ToString() + "' and '" + checkout.ToString() + "'  or  date(checkout) " +
            		"  between '" + checkin.ToString() + "' and '" + checkout.ToString() + "')";        		
            
        	var options = new SelectOptions {DefaultSort = "regularizationapprovalid", Parameters = null, Query = select.ToString(), __TableName = ""};
            
            request.SortBy(new SortList { new Sort("regularizationapprovalid", SortOrder.Ascending) });
            
            SelectResponse<Json> data = await GetJsonAsync(request, "", options); 


            List<Dictionary<string, object>> result = new();

            // Null or empty JSON yields an empty list rather than null; TotalRecords is copied
            // from the JSON response either way.
            if (!string.IsNullOrEmpty(data.Result.Data))
                result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);

            return new SelectResponse<List<Dictionary<string, object>>>()
            {
                Result = result,
                TotalRecords = data.TotalRecords
            };
        }
    }
}
