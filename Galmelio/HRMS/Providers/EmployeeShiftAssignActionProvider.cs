/*
 * Runs as a form action that assigns a shift to an employee after the form is submitted.
 * ExecuteAsync reads the employee id from the "RequestObj" dictionary inside the request object
 * and asks the attendance manager for the employee's applicable shifts. It then inserts one
 * employeeshifts row using the first shift returned. Whether or not a row is inserted, it returns
 * a success response that echoes the incoming request object and the default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.HRMS.Managers;
using Unibase.Dependency;

namespace Galmelio.HRMS.Providers
{
    internal class EmployeeShiftAssignActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        #region PROPERTIES

        /// <summary>
        /// Gets the controller class.
        /// </summary>
        /// <value>
        /// The controller class.
        /// </value>
        public string ControllerClass
        {
            get
            {
                // The assembly-qualified name identifies this exact class, including its assembly.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        /// <value>
        /// The name of the action.
        /// </value>
        public string FormActionName
        {
             get
            {
                return "EmployeeShiftAssign ActionProvider";
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get
            {
                return "EmployeeShiftAssignActionProvider";
            }
        }

        /// <summary>
        /// Gets the unique id.
        /// </summary>
        /// <value>
        /// The unique id.
        /// </value>
        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.EmployeeShiftAssign;
            }
        }

       

        /// <summary>
        /// Gets the type of the action.
        /// </summary>
        /// <value>
        /// The type of the action.
        /// </value>
        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="providerObject">The provider object.</param>
        /// <returns></returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject expandoObj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            await Task.Delay(0);

            var srequest = SelectRequest.FromRequest(request);
            var appmanager = DependencyConfig.Resolve<IAppManager>();

            var _attendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
            IDictionary<string, dynamic> dictObj = expandoObj;
            List<DocParameter> docParameters = dictObj["DocParameters"];
            // The "as" cast gives null when RequestObj is not a string-keyed dictionary, and the
            // key lookups below then throw.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            // The designationid, branchid and employeeid keys must all be present and non-null. A
            // missing key throws KeyNotFoundException, and a non-numeric value throws
            // FormatException.
            var DesignationId = Convert.ChangeType(requestObj["designationid"].ToString(), Type.GetType("System.Int64"));
            var BranchId= Convert.ChangeType(requestObj["branchid"].ToString(), Type.GetType("System.Int64"));
            var EmployeeId = Convert.ToInt64(requestObj["employeeid"].ToString());
            var AttendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
            // Given employeeid "42" and shifts [{shiftid: 7}, {shiftid: 9}], the code inserts a
            // row with employeeid 42 and shiftid 7. Only the first shift is used.
            var Shifts = await AttendenceManager.getUserApplicableShiftsAsync(srequest, EmployeeId);
            // If no shift applies, nothing is saved and the method still reports success.
            if (Shifts.Result.Count > 0)
            {
                var ShiftId = Convert.ToInt64(Shifts.Result[0]["shiftid"].ToString());

                EntityOptions options = new EntityOptions();
                Dictionary<string, object> dict = new Dictionary<string, object>();

                // Id 0 together with IsNewEntity marks this as an insert. The same two flags are
                // repeated in the dictionary under __IsNewEntity and __Id.
                options.Id = 0;
                options.IsNewEntity = true;
                dict.Add("__IsNewEntity", true);
                dict.Add("__Id", (Object)0);
                // IsIdentity means employeeshiftid is not supplied in the dictionary.
                options.IsIdentity = true;
                options.PkColumn = "employeeshiftid";

                options.TableName = "galmeliohrms_employeeshifts";

                // New assignments are saved with statusid 1.
                dict.Add("statusid", 1);
                dict.Add("employeeid", EmployeeId);
                dict.Add("shiftid", ShiftId);

                var Result = await _repository.SaveAsync(request, options,(IDictionary<string, object>)dict);
            }
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            // Returns the form's default key, not the key of the employeeshifts row just inserted.
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        /// <summary>
        /// Applied Apps
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Each read returns a new empty list.
                return new List<UniqueKey>();
            }
        }

        #endregion

    }
}
