/*
 * Records geofence attendance for one user from a batch of GPS points posted as JSON. The save
 * action loads the geofences assigned to the user and takes the earliest point by tracking time.
 * For each geofence with a nonzero radius, it measures the distance from that point to the fence
 * centre. A point inside the radius counts as a check-in and one outside counts as a check-out;
 * each is written as a row in the attendance log table and copied onto the attendance row. Whether
 * a check-in or check-out is written depends on whether the latest log for that attendance still
 * has no checkout.
 */
using Galmelio.HRMS.Infos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.GPS.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using System.Text.Json;
using System.Net;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {
        [ActionMethod(ApiName = "saveattendancebygeofencing", AppName = "hrms", Description = "saving attendance", UniqueName = "galmelio_hrms_attendance_saveattendancebygeofencing", MethodName = "saveattendancebygeofencing", ModuleName = "attendence", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveAttendanceByGeoFencingAsync(ActionRequest aRequest, ExpandoObject obj)
        {
            var _gpsManager = DependencyConfig.Resolve<IGPSLocationManager>();
            var _formManager = DependencyConfig.Resolve<IFormManager>();

            var sRequest = SelectRequest.FromRequest(aRequest);

            var dictObj = (IDictionary<string, object>)obj;
            long userId = Convert.ToInt64(dictObj["UserId"].ToString());
            string locationJason = (dictObj["Locations"]).ToString();
            // Locations is a JSON array of UserLocations, and the whole batch is also what gets
            // logged on failure.
            var locations = JsonHelper.DeserializeJson<List<UserLocations>>(locationJason);
            var geoFencingEnabledLocations = await GetGeoFencingEnabledLocationsAsync(SelectRequest.FromRequest(aRequest), userId);
            // Sorting ascending and taking the first picks the earliest point, so with points at
            // 09:00 and 09:05 the 09:00 point is measured against every fence.
            UserLocations currentLocation = locations.OrderBy(x => x.TrackingTime).FirstOrDefault();


            string userName = currentLocation.UserName;
            // The identity store is queried only when the point carries no user name; if the user
            // is not found the name stays empty.
            if (string.IsNullOrEmpty(userName))
            {
                 var identityManager = DependencyConfig.Resolve<IIdentityManager>();
                var userInfo = await identityManager.GetUserAsync(SelectRequest.FromRequest(aRequest), userId);
                if (userInfo.Result != null)
                    userName = userInfo.Result.UserName;
            }

            // The form lookup serves only as an existence check, and its content is not read
            // further.
            var formInfo = await _formManager.GetFormAsync(sRequest, "Galmelio_Extension_HRMs_Regularization_App_Attendance_CreateForm");

            if (formInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("404", "Attendance form info doesn't exists");
            }

            for (int i = 0; i < geoFencingEnabledLocations.Result.Rows.Count; i++)
            {
                var geoFencingLocation = geoFencingEnabledLocations.Result.Rows[i];
                double givenRadius = Convert.ToDouble(geoFencingLocation["radius"]);
                long geoFencingId = Convert.ToInt64(geoFencingLocation["geofencingid"]);

                // A zero radius skips the fence entirely, so no attendance row is fetched for it.
                if (givenRadius == 0)
                {
                    continue;
                }
                var distance = await _gpsManager.GetDistanceAsync(currentLocation.Latitude, currentLocation.Longitude,
                    Convert.ToDouble(geoFencingLocation["latitude"]), Convert.ToDouble(geoFencingLocation["longitude"]));

                // The response's Result supplies the AttendanceId and TotalMinutes that the log
                // writes below depend on.
                var aInfo = await GetOrCreateAttendanceByContactAndGeofencingAsync(sRequest, userId, geoFencingId);

                // Failures are written to the API log with the serialized location batch. Only a
                // missing result skips the fence; a failure status that still carries a result
                // goes on to write logs.
                if (aInfo.Result == null || aInfo.Status == ResponseStatus.Failure)
                {
                    var _dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
                    var apiLogReq = new DataApiLog();
                    apiLogReq.ApiName = "Save Gps Locations";
                    apiLogReq.ApiTypeId = 1;
                    apiLogReq.ErrorCode = HttpStatusCode.ExpectationFailed.ToString();
                    apiLogReq.RefId = userId;
                    apiLogReq.RequestObject = JsonSerializer.Serialize(locations);
                    apiLogReq.ExceptionMessage = aInfo.Result == null ? "Failed to save attendance" : aInfo.Message;
                    await _dataApiManager.SaveApiLogItemAsync(aRequest, apiLogReq);
                    if (aInfo.Result == null)
                        continue;
                }

                // Only an exact distance of zero passes over the fence; any nonzero distance,
                // inside or outside the radius, leads to a log write.
                if (distance != 0)
                {
                    // The resolved address is kept on the location object, so later fences in the
                    // loop reuse it without another lookup.
                    if (string.IsNullOrEmpty(currentLocation.Address))
                    {
                        currentLocation.Address = await _gpsManager.GetAddressAsync(currentLocation.Latitude, currentLocation.Longitude);
                    }
                    // Row 0 is treated as the latest log for this attendance, and no rows means
                    // this will be the first log.
                    var aLog = await GetSingleAttendanceLogByAttendanceIdAsync(sRequest, aInfo.Result.AttendanceId);
                    bool isFirstLog = false;
                    bool isLastLogCheckIn = false;
                    bool isCheckIn = false;
                    long attendanceLogId = 0;

                    if (aLog == null || aLog.Rows.Count == 0)
                    {
                        isFirstLog = true;
                    }
                    else
                    {
                        var lastLog = Convert.ToDateTime(aLog.Rows[0]["checkout"]);
                        // A checkout equal to DateTime.MinValue is taken to mean the last log is
                        // still open, checked in but not yet out.
                        isLastLogCheckIn = lastLog == DateTime.MinValue ? true : false;
                        attendanceLogId = Convert.ToInt64(aLog.Rows[0]["attendancelogid"]);
                    }

                    // Distance and radius are compared directly; with a radius of 100, a distance
                    // of 80 is a check-in and 120 is a check-out.
                    if (distance <= givenRadius)
                        isCheckIn = true;


                    // With an existing log, the options point at that row for an update; with
                    // none, they insert a new row.
                    var options = new EntityOptions()
                    {
                        IsIdentity = true,
                        IsNewEntity = attendanceLogId == 0 ? true : false,
                        TableName = "galmeliohrms_attendancelogs",
                        PkColumn = "attendancelogid",
                        IsExcludeFromAudit = false,
                        Id = attendanceLogId
                    };

                    var parameters = new Dictionary<string, object>();
                    parameters.Add("attendanceid", aInfo.Result.AttendanceId);
                    // Only one of checkin or checkout is set per save, and both are stamped in
                    // UTC, while createddate uses local time.
                    if (isCheckIn)
                        parameters.Add("checkin", DateTime.UtcNow);
                    else
                        parameters.Add("checkout", DateTime.UtcNow);
                    parameters.Add("location", currentLocation.Address);
                    parameters.Add("lngid", currentLocation.Longitude);
                    parameters.Add("latid", currentLocation.Latitude);
                    parameters.Add("createddate", DateTime.Now);
                    parameters.Add("statusid", 1);

                    var result = new ActionResponse();
                    if (isCheckIn)
                    {
                        // A first check-in inserts a log and also stamps the attendance check-in.
                        // A later check-in inserts a new log only when the last one is closed, so
                        // repeated in-fence points do not open extra logs.
                        if (isFirstLog)
                        {
                            result = await _repository.SaveAsync(aRequest, options, parameters);
                            if (result.Status == ResponseStatus.Failure)
                                return ActionResponse.CreateErrorResponse("0", result.Message);

                            Update update = new Update("galmeliohrms_attendance")
                                .Value("checkin", DateTime.UtcNow)
                                .Where(Exp.Eq("attendanceid", aInfo.Result.AttendanceId));


                            var uResult = await _repository.ExecuteAsync(aRequest, update);
                        }
                        else
                        {
                            if (!isLastLogCheckIn)
                            {
                                // Forces an insert instead of overwriting the closed log the
                                // options were pointing at.
                                options.IsNewEntity = true;
                                options.Id = 0;
                                result = await _repository.SaveAsync(aRequest, options, parameters);
                            }
                        }
                    }
                    else
                    {
                        // A check-out only closes an open last log; with no log or an already
                        // closed one, nothing is written.
                        if (!isFirstLog)
                        {
                            if (isLastLogCheckIn)
                            {
                                var checkIn = Convert.ToDateTime(aLog.Rows[0]["checkin"]);
                                // Whole minutes since the open log's UTC check-in, truncated; a
                                // check-in at 09:00 and now 17:30 gives 510.
                                int logDuration = (int)(DateTime.UtcNow - checkIn).TotalMinutes;

                                parameters.Add("totalminutes", logDuration);

                                // Updates the open log in place, since the options still carry its
                                // id.
                                result = await _repository.SaveAsync(aRequest, options, parameters);
                                if (result.Status == ResponseStatus.Failure)
                                    return ActionResponse.CreateErrorResponse("0", result.Message);

                                var updateVal = new Dictionary<string, object>();
                                updateVal.Add("checkout", DateTime.UtcNow);
                                // The attendance total accumulates across logs, so a stored 120
                                // plus 510 gives 630.
                                updateVal.Add("totalminutes", aInfo.Result.TotalMinutes + logDuration);

                                Update update = new Update("galmeliohrms_attendance")
                                .Values(updateVal)
                                .Where(Exp.Eq("attendanceid", aInfo.Result.AttendanceId));


                                var uResult = await _repository.ExecuteAsync(aRequest, update);

                            }
                        }
                    }

                    // When no save ran, result.Result stays null and this check is passed over; a
                    // returned _Id of 0 is treated as a failed insert.
                    var saveRes = result.Result as IDictionary<string, object>;
                    if (saveRes != null)
                    {
                        if (saveRes.ContainsKey("_Id"))
                        {
                            if (Convert.ToInt64(saveRes["_Id"].ToString()) == 0)
                                return ActionResponse.CreateErrorResponse("0", "Failed to save attendance log");
                        }
                    }
                }
            }

            return ActionResponse.CreateSuccessResponse("Attendance saved for user location");
        }
        public async Task<SelectResponse<string>> GetAttendanceStatusAsync(SelectRequest sRequest, long AttendanceId, DateTime Date)
        {
            // A zero id returns an error before any query runs.
            if (AttendanceId == 0)
                return SelectResponse<string>.CreateErrorResponse("0", "AttendanceId Id can't be zero");

            var filterExp = Exp.Eq("al.createddate", Date);
            Select select = new Select("galmeliohrms_attendancelogs al")
                         .InnerJoin("galmeliohrms_attendancelogs al", Exp.EqColumns("a.attendanceid", "al.attendanceid"))
                         .Columns("a.attendanceid,al.attendancelogid")
                         .Where(Exp.Eq("al.createddate", Date))
                         .OrderBy("created", false).Top(1);

            var dt = await GetDataTableAsync(sRequest, select, select.GetParameters(SqlDialect.Default()));
            // Only the number of rows returned is reported, as the total count, with an empty
            // message and a null result.
            return SelectResponse<string>.CreateSuccessResponse("", null, dt.Rows.Count);
        }
        /// <summary>
        /// Returns one row per fence assigned to the user, with the radius and centre coordinates
        /// that the save action reads by column name.
        /// </summary>
        public async Task<SelectResponse<DataTable>> GetGeoFencingEnabledLocationsAsync(SelectRequest sRequest, long UserId)
        {
            // A zero user id gives an error response that carries no table.
            if (UserId == 0)
                return SelectResponse<DataTable>.CreateErrorResponse("0", "User Id can't be zero");

            Select select = new Select("galmeliohrms_geofencing gf")
                .InnerJoin("galmeliohrms_geofencingusers gfu", Exp.EqColumns("gf.geofencingid", "gfu.geofencingid"))
                .Columns("gf.geofencingid,gf.branchid,gf.radius,gf.latitude,gf.longitude")
                .Where(Exp.Eq("gfu.userid", UserId));

            var dt = await GetDataTableAsync(sRequest, select, select.GetParameters(SqlDialect.Default()));
            return SelectResponse<DataTable>.CreateSuccessResponse("", dt, dt.Rows.Count);
        }
    }
}
