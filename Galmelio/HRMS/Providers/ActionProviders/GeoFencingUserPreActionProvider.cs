/*
 * Turns the geofence form's selection into a set of employee ids and makes the stored user rows
 * for that geofence match it. The applicablefor value picks the source: 3 gathers employees by
 * tag, 1 gathers them by department through their designation, and 2 takes the posted employee ids
 * as they are. The stored user ids are then compared with that set: rows for users no longer
 * chosen are deleted and rows for newly chosen users are inserted. Reads go through
 * GetDataTableAsync with one SelectRequest, while deletes and inserts go through the resolved
 * IRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using System.Data;
using DataTable = System.Data.DataTable;

using Unibase.Data.Expressions;
using System.Net.NetworkInformation;
using System.Net.Mail;
using Unibase.Platform.GPS;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Unibase.Platform.Keys;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Form action that syncs galmeliohrms_geofencingusers for one geofence with the employees
    /// picked on the form, inserting newly picked ones and deleting rows no longer picked.
    /// </summary>
    class GeoFencingUserPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "Geo Fencing User Pre Action";

        public string Description => "Geo Fencing User Pre Action";

        public UniqueKey UniqueId => Resources.Actions.GeoFencingUserPreActionProvider;

        public int ActionType => 1;

        /// <summary>
        /// Each get returns a new empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey>(); }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Built once from the incoming request and reused for every select below.
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = providerObject.RequestObject;
            var _repository = DependencyConfig.Resolve<IRepository>();

            //tags
            string tagIds = (dictObj["tagids"].ToString() != "0") ? dictObj["tagids"].ToString() : "";
            //departments
            string departmentIds = (dictObj["departmentids"].ToString() != "0") ? dictObj["departmentids"].ToString() : "";
            //employees
            string employeeIds = (dictObj["employeeids"].ToString() != "0") ? dictObj["employeeids"].ToString() : "";

            // The geofence id must be numeric text, or Convert.ToInt64 throws before any query
            // runs.
            long geoFencingId = Convert.ToInt64(dictObj["geofencingid"].ToString());
            // Only 1, 2 and 3 fill the selection; any other value leaves it empty, so every stored
            // user of this geofence ends up in the removal list and nothing is inserted.
            int appliedFor = Convert.ToInt32(dictObj["applicablefor"].ToString());

            List<long> totalSelectedEmployees = new List<long>();

            if (appliedFor == 3)
            {
                if (!string.IsNullOrEmpty(tagIds))
                {
                    // Ids arrive pipe-separated, for example "4|9"; an empty segment such as
                    // "4||9" makes Convert.ToInt64 throw.
                    string[] tagList = tagIds.Split(new char[] { '|' });

                    List<long> tags = tagList.Select(s => Convert.ToInt64(s)).ToList();

                    // Employees are matched through tag items whose refid is the employee id, so
                    // an employee carrying two of the chosen tags comes back twice until the
                    // Distinct call below.
                    var select = new Select("galmeliocrm_employees e ")
                                        .Columns("e.employeeid")
                                        .InnerJoin("unibasecmn_tagitems ti", Exp.EqColumns("e.employeeid", "ti.refid"))
                                        .Where(Exp.In("ti.tagid", tags));

                    var tagEmployees = await GetDataTableAsync(sRequest, select, select.GetParameters(SqlDialect.Default()));

                    if (tagEmployees != null && tagEmployees.Rows.Count > 0)
                    {
                        totalSelectedEmployees = totalSelectedEmployees.Concat(tagEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                    }
                }
            } else if (appliedFor == 1)
            {
                if (!string.IsNullOrEmpty(departmentIds))
                {
                    // Splitting on the string "|" with StringSplitOptions.None keeps empty
                    // segments, exactly as the char split does.
                    string[] DptList = departmentIds.Split(new string[] { "|" }
                                , StringSplitOptions.None);

                    var Dpts = DptList.Select(s => Convert.ToInt64(s)).ToList();

                    // Employees have no department column here; they are reached through their
                    // designation's departmentid.
                    var select = new Select("galmeliocrm_employees e ")
                            .Columns("e.employeeid")
                            .InnerJoin("galmeliocrm_designations d", Exp.EqColumns("e.designationid", "d.designationid"))
                            .Where(Exp.In("d.departmentid", Dpts));

                    var dEmployees = await GetDataTableAsync(sRequest, select, select.GetParameters(SqlDialect.Default()));

                    if (dEmployees != null && dEmployees.Rows.Count > 0)
                    {
                        totalSelectedEmployees = totalSelectedEmployees.Concat(dEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                    }
                }
            } else if (appliedFor == 2)
            {
                if (!string.IsNullOrEmpty(employeeIds))
                {
                    string[] empList = employeeIds.Split(new char[] { '|' });

                    // Posted employee ids are used without a lookup against the employees table.
                    totalSelectedEmployees = totalSelectedEmployees.Concat(empList.Select(s => Convert.ToInt64(s))).ToList();
                }
            }

            // Loads the users currently stored for this geofence so the selection can be diffed
            // against them.
            var sel = (new Select("galmeliohrms_geofencingusers gu")
                        .Columns("gu.userid")
                      .Where("gu.geofencingid", geoFencingId)
                      );

            var dbusers = await GetDataTableAsync(sRequest, sel, sel.GetParameters(SqlDialect.Default()));
            List<long> DbList = new List<long>();
            if (dbusers != null && dbusers.Rows.Count>0)
                DbList = (dbusers.AsEnumerable().Select(row => Convert.ToInt64(row["userid"]))).ToList();

            // Example: selected {1,2,2,3} becomes {1,2,3}; with stored {2,4}, existing is {2},
            // removable is {4} and final is {1,3}.
            totalSelectedEmployees = totalSelectedEmployees.Distinct().ToList();
            // Contains on lists makes each comparison a linear scan, so the cost grows with stored
            // count times selected count.
            var existingList = DbList.Where(x => totalSelectedEmployees.Contains(x)).ToList();
            var removableList = DbList.Where(x => !(totalSelectedEmployees.Contains(x))).ToList();
            var finalList = totalSelectedEmployees.Where(x => !existingList.Contains(x)).ToList();



            if (removableList != null && removableList.Count > 0)
            {
                for (int j = 0; j < removableList.Count; j++)
                {
                    EntityOptions opts = new EntityOptions();
                    // DeleteAsync needs the primary key, so the row id is looked up by user and
                    // geofence.
                    var select = new Select("galmeliohrms_geofencingusers gu")
                        .Columns("gu.geofencinguserid")
                        .Where(Exp.Eq("userid", removableList[j]))
                        .Where("gu.geofencingid", geoFencingId);

                    var geofencinguserid = await GetDataTableAsync(sRequest, select, select.GetParameters(SqlDialect.Default()));
                    // Only the first matching row's key is used, so a second stored row for the
                    // same user and geofence stays until a later run.
                    opts = new EntityOptions()
                    {
                        TableName = "galmeliohrms_geofencingusers",
                        PkColumn = "geofencinguserid",
                        Id = Convert.ToInt64((geofencinguserid.Rows[0]["geofencinguserid"]).ToString())
                    };

                    // The delete result is not read and the loop moves on to the next user either
                    // way.
                    var dResult = await _repository.DeleteAsync(request, opts);
                }

            }

            if (finalList.Count > 0)
            {
                for (int i = 0; i < finalList.Count; i++)
                {
                       

                        EntityOptions options = new EntityOptions();
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        var user = finalList[i];
                         // IsIdentity with Id 0 leaves the new key to the database, and the row is
                         // kept out of the audit trail.
                         options = new EntityOptions()
                         {
                             
                             IsIdentity = true,
                             IsNewEntity = true,
                             TableName = "galmeliohrms_geofencingusers",
                             PkColumn = "geofencinguserid",
                             IsExcludeFromAudit = true,
                             Id = 0 
                         };
                        // Each row links one user id to the geofence being saved.
                        parameters.Add("userid", finalList[i]);
                        parameters.Add("geofencingid", geoFencingId);

                        var response = await _repository.SaveAsync(request, options, parameters);
                        // The first failed insert ends the action with an error, but earlier
                        // deletions and inserts have already been saved.
                        if (response.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);
                        }
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            // The as cast gives null when the request object is not an ExpandoObject.
            formAction_res.Obj = dictObj as ExpandoObject;
            // The geofence id is returned as the form's primary key value.
            formAction_res.PkValue = geoFencingId;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }


    }
}
