/*
 * Records employee attendance activity and geofence membership through the repository and table
 * queries. saveGetGeofences lists geofences whose achieved flag is 0. saveEmployeeAttendence
 * merges an incoming activity into the current user's per-day aggregate row, then marks the
 * matching top-level schedule activity as achieved. saveEmployeeLocation inserts a geofence-user
 * link row, then appends the employee's id and name to the geofence's pipe-joined lists. Every
 * failed save returns an error response with code "404" at once, so the writes after it in the
 * same call are not made.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Entities;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using Galmelio.Transact;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using System.Text.Json;

using System.Net.Http.Headers;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {

        /// <summary>
        /// Returns the id, name and employee-name text of every geofence row with achieved = 0,
        /// inside an anonymous object that has an empty Message and sits under Result.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> saveGetGeofences(string obj)
        {
            var request = SelectRequest.FromRequest(this.Request);
            var records = await this.GetDataTableAsync(new Select("galmeliohrms_geofencing")
                                .Columns("geofencingid", "geofencingname", "employeeids_text")
                                .Where("achieved", 0), request.SqlDialect);

            var result = new
            {
                Message = string.Empty,
                Data = records
            };

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", new FormActionResponse { Result = result });


        }
        /// <summary>
        /// obj is the activity JSON whose "type" value decides whether it is merged; scheduleid and
        /// scheduleinfo drive the schedule update that follows the aggregate save.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> saveEmployeeAttendence(string obj, string obj2, Int64 scheduleid, string scheduleinfo)
        {

            var attends = JsonHelper.ToJObject(obj);
            var checkin = JsonHelper.ToJObject(obj2);

            var request = SelectRequest.FromRequest(this.Request);
            // Keeps one aggregate row per user per day, matched on today's UTC date, so a call
            // just after midnight UTC finds no row and starts a new one.
            var records = await this.GetDataTableAsync(new Select("galmeliohrms_aggregates")
                        .Columns("aggregateid", "activities")
                        .Where("userid", request.UserID)
                        .Where("aggregatedate", DateTime.UtcNow.Date), request.SqlDialect);
            if (records.Count == 0)
            {
                // With no row for today, a new one is inserted (Id 0 with IsNewEntity) holding the
                // raw incoming text and the date as yyyy-MM-dd; the in/out duplicate checks below
                // are not applied on this path.
                var entityRequest = new Unibase.Platform.Data.EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = "galmeliohrms_aggregates",
                    PkColumn = "aggregateid",
                    IsExcludeFromAudit = true,
                    Id = 0
                };
                var fields = new Dictionary<string, Object>();

                fields.Add("userid", request.UserID);
                fields.Add("activities", obj);
                fields.Add("aggregatedate", DateTime.UtcNow.Date.ToString("yyyy-MM-dd"));

                var response = await _repository.SaveAsync(request, entityRequest, fields);


                if (response.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);

                }
            }
            else
            {
                // Stored activities are parsed as a JSON array; an empty string is read as "[]" so
                // parsing still succeeds.
                var oldobj = JsonHelper.ToJArray((records[0]["activities"] as string).Length == 0 ? "[]" : records[0]["activities"].ToString());


                // The incoming "type" is compared against the stored entries' "activity" key. A
                // check-in is appended only when no stored entry is "attendencein", so a second
                // check-in on the same day is ignored.
                if (attends["type"].ToString() == "attendencein")
                {
                    bool exists = false;
                    foreach (var oldobject in oldobj)
                    {

                        if (oldobject["activity"].ToString() == "attendencein")
                        {
                            exists = true; break;
                        }

                    }
                    if (exists == false) { oldobj.Add(attends); }


                }
                else if (attends["type"].ToString() == "attendenceout")
                {
                    // A check-out is appended only when a stored check-in exists and no stored
                    // check-out does. Example: stored [{activity: attendencein}] plus an out
                    // request, the inner scan finds no attendenceout, so the request is appended;
                    // a later out request finds one and is skipped.
                    bool exists = false;
                    foreach (var oldobject in oldobj)
                    {

                        if (oldobject["activity"].ToString() == "attendencein")
                        {
                            foreach (var oldobject2 in oldobj)
                            {
                                if (oldobject2["activity"].ToString() == "attendenceout")
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            if (exists == false) { oldobj.Add(attends); }

                        }

                    }

                }
                else
                {
                    // Any other activity type is appended with no checks.
                    oldobj.Add(attends);
                }
                // Both branches update the existing row by its aggregateid and write the merged
                // array back as JSON text.
                if (records[0]["activities"].ToString() == "[]")
                {
                    var entityRequest = new Unibase.Platform.Data.EntityOptions
                    {
                        IsIdentity = true,
                        IsNewEntity = false,
                        TableName = "galmeliohrms_aggregates",
                        PkColumn = "aggregateid",
                        IsExcludeFromAudit = true,
                        Id = Convert.ToInt64(records[0]["aggregateid"])
                    };
                    var fields = new Dictionary<string, Object>();



                    fields.Add("activities", oldobj.ToString());


                    var response = await _repository.SaveAsync(request, entityRequest, fields);

                    if (response.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);

                    }

                }
                else
                {
                    var entityRequest = new Unibase.Platform.Data.EntityOptions
                    {
                        IsIdentity = true,
                        IsNewEntity = false,
                        TableName = "galmeliohrms_aggregates",
                        PkColumn = "aggregateid",
                        IsExcludeFromAudit = true,
                        Id = Convert.ToInt64(records[0]["aggregateid"])
                    };
                    var fields = new Dictionary<string, Object>();


                    fields.Add("activities", oldobj.ToString());


                    var response = await _repository.SaveAsync(request, entityRequest, fields);

                    if (response.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);

                    }

                }

            }

            // Once the aggregate is stored, the schedule's top-level activity (schedulechildid 0)
            // is looked up. If there is no such row, nothing is updated and the call still
            // succeeds.
            var selectrequest = new Select("galmeliohrms_scheduleactivity")
            .Columns("achieved", "values");


            selectrequest.Where(new FilterBuilder("and")
                .Filter("scheduleid", scheduleid)
                .Filter("schedulechildid", 0)
                .End());
            var oldscheduledata = await GetDataTableAsync(selectrequest, SqlDialect.Default());
            if (oldscheduledata.Count > 0)
            {
                // The update is keyed on scheduleid as primary key, so the child id plays no part
                // in which row is written. The row is flagged achieved and its values are replaced
                // with scheduleinfo.
                var entityRequest2 = new Unibase.Platform.Data.EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = false,
                    TableName = "galmeliohrms_scheduleactivity",
                    PkColumn = "scheduleid",
                    IsExcludeFromAudit = true,
                    Id = scheduleid
                };

                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("achieved", true);
                fields.Add("values", scheduleinfo);
                var response = await _repository.SaveAsync(request, entityRequest2, fields);
                if (response.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);
                }

            }

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", new FormActionResponse());




        }

        /// <summary>
        /// obj must support indexing by employeeid, geofencingid and employeename. The ids are
        /// converted through their string form, so a non-numeric value throws FormatException
        /// before anything is saved.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> saveEmployeeLocation(dynamic obj, SelectRequest request)
        {
            // selectRequest is used only for the geofence query; both saves pass the original
            // request.
            var selectRequest = SelectRequest.FromRequest(request);
            var data = obj;
            var userid = Convert.ToInt64(data["employeeid"].ToString());
            var geofencingid = Convert.ToInt64(data["geofencingid"].ToString());
            var employeename = data["employeename"].ToString();

            EntityOptions options= new EntityOptions();
            Dictionary<string, Object> changes = new Dictionary<string, Object>();

            // First write: a new link row joining the user to the geofence.
            options = new EntityOptions
            {
                IsIdentity = true,
                IsNewEntity = true,
                TableName = "galmeliohrms_geofencingusers",
                PkColumn = "geofencinguserid",
                IsExcludeFromAudit = true,
                Id = 0
            };




            changes.Add("userid", userid);
            changes.Add("geofencingid", geofencingid);


            var response = await _repository.SaveAsync(request, options, changes);

            if (response.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);

            }

            var select = new Select("galmeliohrms_geofencing")
                        .Columns("employeeids", "employeeids_text")
                        .Where("geofencingid", geofencingid);

            var records = await this.GetDataTableAsync(selectRequest, select, select.GetParameters(SqlDialect.Default()));

            string oldids;
            string oldname;
            // An existing list is extended with a leading pipe, so employeeids "5" and user 7 give
            // "5|7", and names are handled the same way. With no geofence row, the id and name get
            // a trailing pipe instead, e.g. "7|".
            if (records != null && records.Rows.Count > 0)
            {
                oldids = records.Rows[0]["employeeids"].ToString() + "|" + Convert.ToString(userid);
                oldname = records.Rows[0]["employeeids_text"].ToString() + "|" + employeename;
            }
            else
            {
                oldids = Convert.ToString(userid) + "|";
                oldname = employeename + "|";
            }

            var fields = new Dictionary<string, Object>();

            // Second write updates the geofence row with the extended lists. If it fails, the link
            // row saved above stays in place, because no step here removes it.
            options = new EntityOptions
            {
                IsIdentity = true,
                IsNewEntity = false,
                TableName = "galmeliohrms_geofencing",
                PkColumn = "geofencingid",
                IsExcludeFromAudit = true,
                Id = geofencingid
            };

            fields.Add("employeeids", oldids);
            fields.Add("employeeids_text", oldname);
            fields.Add("geofencingid", geofencingid);

            var response1 = await _repository.SaveAsync(request, options, fields);


            if (response1.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response1.Message);

            }

            var result = new FormActionResponse();
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", result);





        }
    }
}
