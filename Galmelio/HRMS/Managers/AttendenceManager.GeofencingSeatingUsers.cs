/*
 * Adds an employee to a geofenced area by inserting a membership row and then appending the
 * employee's id and display name to the area's pipe-delimited member lists. Reads go through a
 * SelectRequest built from the incoming request, and writes go through _repository.SaveAsync.
 * Either failed save returns an error response coded "404" with the repository's message. On
 * success an empty FormActionResponse is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Text.Json;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.GPS;
using Unibase.Data.Sql;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager    {

        /// <summary>
        /// Adds one employee to a geofenced area in two saves: a new galmeliohrms_geofencingusers
        /// row, then the area's delimited member lists. The second save runs only if the first
        /// succeeds, but the two are not undone together.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> AddGeofencingSeatingUsers(Request request, dynamic obj)
        {
            SelectRequest selectRequest = SelectRequest.FromRequest(request);


            // Values arrive untyped, so each is turned into text before parsing; text that is not
            // a valid integer makes Convert.ToInt64 throw.
            var employeeId = Convert.ToInt64(Convert.ToString(obj["employeeid"]));
            var geofencingId = Convert.ToInt64(Convert.ToString(obj["geofencingid"]));
            var employeeName = obj["employeename"].ToString();
            EntityOptions entityOptions = new EntityOptions();
            Dictionary< string, object> dictionary= new Dictionary<string, object>();
            // Id 0 with IsNewEntity set makes this an insert, and the identity column supplies
            // geofencinguserid.
            entityOptions = new EntityOptions()
            {
                IsIdentity = true,
                IsNewEntity = true,
                TableName = "galmeliohrms_geofencingusers",
                PkColumn = "geofencinguserid",
                IsExcludeFromAudit = true,
                Id = 0
            };
            dictionary.Add("userid", employeeId);
            dictionary.Add("geofencingid", geofencingId);
            ActionResponse actionResponse = await _repository.SaveAsync(request, entityOptions, dictionary);
            if (actionResponse.Status == ResponseStatus.Failure)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", actionResponse.Message);
            }

            // The stored lists are read back so the new member can be appended rather than
            // replacing existing members.
            var select = new Select("galmeliohrms_geofencing").Columns("employeeids", "employeeids_text").Where("geofencingid", geofencingId);
            var record = await GetDataTableAsync(selectRequest, select, select.GetParameters(SqlDialect.Default()));

            string employeeIds;
            string employeeIds_text;
            if (record != null && record.Rows.Count > 0)
            {
                // With employeeids "5|7" and employee 9 this gives "5|7|9". A null or empty stored
                // value yields "|9".
                employeeIds = record.Rows[0]["employeeids"].ToString() + "|" + Convert.ToString(employeeId);
                employeeIds_text = record.Rows[0]["employeeids_text"].ToString() + "|" + employeeName;
            }
            else
            {
                // When no area row matches, the lists start as "9|" with the delimiter after the
                // id. This is the reverse of the append branch.
                employeeIds = Convert.ToString(employeeId) + "|";
                employeeIds_text = employeeName + "|";
            }
            Dictionary<string, object> fields = new Dictionary<string, object>();
            // IsNewEntity false with Id set to geofencingId makes this an update of the existing
            // area row.
            entityOptions = new EntityOptions()
            {
                IsIdentity = true,
                IsNewEntity = false,
                TableName = "galmeliohrms_geofencing",
                PkColumn = "geofencingid",
                IsExcludeFromAudit = true,
                Id = geofencingId
            };
            fields.Add("employeeids", employeeIds);
            fields.Add("employeeids_text", employeeIds_text);
            fields.Add("geofencingid", geofencingId);

            ActionResponse actionResponse1 = await _repository.SaveAsync(request, entityOptions, fields);
            if (actionResponse1.Status == ResponseStatus.Failure)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", actionResponse1.Message);
            }

            // The success payload carries no data.
            var formActionResponse = new FormActionResponse();
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);
        }

    }
}
