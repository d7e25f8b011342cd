/*
 * Fills in an attendance form's request object before the form action completes. It first settles
 * the employee: a zero employee id is looked up from the employee code, and an empty code is
 * filled in from the employee id. Using the check-in date, it then copies the id of any existing
 * attendance record into the object. If the employee has no approved leave that day and is not
 * marked present, it sets islop to true. The object is always returned in a success response with
 * the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Forms;
using System.Dynamic;
using Galmelio.CRM.Contacts;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.HRMS.Managers;
using Unibase.Dependency;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider whose properties identify the action and whose ExecuteAsync changes the
    /// submitted object in place.
    /// </summary>
    internal class AttendanceAbsenteesActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "Attendance Absentees";
            }
        }

        public string Description
        {
            get
            {
                return "Attendance Absentees";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Galmelio.HRMS.Resources.Actions.AttendanceAbsentees;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            #region "Code to get Form object"

            // Starts as the form's own id and is replaced by the existing attendance record's id
            // when one is found for that date.
            dynamic attendanceId = providerObject.IdValue;
            IDictionary<string, dynamic> obj = providerObject.RequestObject;
            List<DocParameter> docParameterList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            #endregion

            SelectRequest selectRequest = SelectRequest.FromRequest(request);

            if (obj != null)
            {

                // Conversion throws if the key is absent or its text is not numeric.
                var employeeid = Convert.ToInt64(obj["employeeid"].ToString());
                var empcode = obj["empcode"].ToString();

                // Employee id 0 with code "E1" runs a query on galmeliocrm_employees for code
                // "E1". The first row's employeeid is written back into the object.
                if (employeeid == 0)
                {
                    var ReportingManager = new Select().AllColumns().From("galmeliocrm_employees").Where("code", empcode);
                    List<Parameter> parameters = new List<Parameter>();
                    parameters.Add(new Parameter("code", empcode));
                    dynamic  RepManager = await GetDataTableAsync(selectRequest, ReportingManager, parameters);
                    if (RepManager.Rows.Count > 0)
                    {
                        // If no row matches, employeeid stays 0, and the later lookups run with 0.
                        employeeid = RepManager.Rows[0]["employeeid"];
                        obj["employeeid"] = employeeid;
                    }

                   
                }

                if (empcode == "")
                {
                    // Assumes the returned result is non-null.
                    var employee = await DependencyConfig.Resolve<IContactManager>().GetEmployeeAsync(selectRequest, employeeid);
                    obj["empcode"] = employee.Result.Code;
                }
                    
                
                var checkin = obj["checkin"].ToString();
                // Parsed with Convert.ToDateTime; this one date drives both the attendance lookup
                // and the leave lookup.
                DateTime date = Convert.ToDateTime(checkin);


                var Data = await DependencyConfig.Resolve<IAttendenceManager>().GetAttendanceAsync(selectRequest, employeeid, date);

                bool isPresent = false;

                // A null result leaves isPresent false and attendanceid untouched.
                if (Data.Result != null)
                {
                    attendanceId = Data.Result.AttendanceId;
                    obj["attendanceid"] = attendanceId;

                    isPresent = Data.Result.IsPresent;
                }



                var roster = await DependencyConfig.Resolve<ILeaveManager>().GetApprovedLeaveByEmployeeidAndDateAsync(selectRequest, employeeid, date);



                // Only no approved leave together with not present sets the flag. Otherwise islop
                // keeps whatever value was submitted.
                if (roster.Result.Count == 0 && !isPresent)
                {
                    obj["islop"] = true;



                }
            
               
            }



            FormActionResponse response = new FormActionResponse();
            // The `as` cast yields null unless the object really is an ExpandoObject.
            response.Obj = obj as ExpandoObject;
            response.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);

        }

        /// <summary>
        /// Returns a new empty list on every access.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
