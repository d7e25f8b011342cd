/*
 * Assigns leave policies and a shift to an employee when a document's stage changes. The async
 * changed handler loads the new stage and the employee, found by the version guid. If the new
 * stage's RefStatusId is one of four listed ids, it adds a user leave row for each leave type of
 * each applicable policy the employee lacks, then adds the first applicable shift unless the
 * employee already has it. Reads go through manager lookups and a direct select. Writes go through
 * the inherited `_repository.SaveAsync`, all sharing one SelectRequest built from the incoming
 * ActionRequest. The synchronous changed hook always reports success, and both changing hooks
 * return null.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using System.Threading.Tasks;
using System;
using Unibase.Platform.Keys;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using Unibase.Data.Sql;
using System.Linq;
using Galmelio.HRMS.Managers;
namespace Galmelio.HRMS.Providers.ActionProviders
{
    class EmployeeShiftAndLeavePolicyAssignActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        /// <summary>
        /// Built from the runtime type, so a subclass would report its own assembly-qualified name.
        /// </summary>
        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "Assign Shift and Leave Policy";
        public string Description => "assigned Shift and Leave Policy For newly created employees";
        /// <summary>
        /// The enum value is exposed as its integer.
        /// </summary>
        public int ActionType => (int)DocPropertyActionType.DocProperyAction;

        public UniqueKey UniqueId => Resources.Actions.EmployeeShiftandLeavePolicyAssign;
        /// <summary>
        /// Returns a success response whatever the request and ids are; the resolved managers do
        /// not affect the result.
        /// </summary>
        public ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId)
        {


            var stageManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
            var ContactManager = DependencyConfig.Resolve<Unibase.Platform.Common.Managers.IUserManager>();

            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return null;
        }


        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an
        /// IDocPropertyActionProvider reference.
        /// </summary>
        async Task<ActionResponse> IDocPropertyActionProvider.OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await Task.Delay(0);
            var stageManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
            var leaveManager = DependencyConfig.Resolve<ILeaveManager>();
            var AttendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
            var ContactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
            // One SelectRequest is built here and reused by every lookup and select below.
            SelectRequest srequest = SelectRequest.FromRequest(request);

            int probationstatus = 4, onboardstatus = 3, qualifystatus = 2,_preSelectionstatus = 1;
            var newStageInfo = await stageManager.GetStageAsync(srequest, obj.NewId);
            var oldStageInfo = await stageManager.GetStageAsync(srequest, obj.OldId);
            var employeeinfo = await ContactManager.GetEmployeeByGuidAsync(srequest, obj.Versionguid.ToString());
            // Only the new stage decides the path. For example, RefStatusId 3 runs both leave and
            // shift assignment, while 5 skips both and still returns success.
            if (newStageInfo.Result != null && (newStageInfo.Result.RefStatusId == probationstatus || newStageInfo.Result.RefStatusId == onboardstatus || newStageInfo.Result.RefStatusId == qualifystatus || newStageInfo.Result.RefStatusId == _preSelectionstatus))
            {
                //////Assign leave policy


                var leavePolicyInfo = await leaveManager.getUserApplicableLeavePolicyAsync(srequest, employeeinfo.Result.EmployeeId);
                //////////End getting the information of employee whether allemployees is checked or not

                if (leavePolicyInfo.Result.Count > 0)
                {

                    // Each applicable policy row gives `leavepolicyid` and `allemployees` as
                    // strings; a value that does not parse makes Convert throw.
                    for (int k = 0; k < leavePolicyInfo.Result.Count; k++)
                    {


                        var user = leavePolicyInfo.Result[k];

                        long leavepolicyid = Convert.ToInt64(user["leavepolicyid"].ToString());
                        bool AllEmployees = Convert.ToBoolean(user["allemployees"].ToString());

                        //////Get Starting date as current Year
                        var current_year = DateTime.Now.Year;

                        //////END Get Starting date as Current Year

                        //////Getting Data of Leave Policy Leave Type to get leave 
                        var pselect = new Select("galmeliohrms_policyleavetypes").Columns("leavetypeid", "days")
                            .Where("leavePolicyid", leavepolicyid);
                        // GetDataTableAsync comes from the base class and returns the policy's
                        // leave types with their day counts.
                        var policyleavetypes = await GetDataTableAsync(srequest, pselect, pselect.GetParameters(SqlDialect.Default()));
                        //////END Getting Data of Leave Policy Leave Type to get leave 
                        bool allowed = false;
                        //////If Allowed for All Employees
                        if (AllEmployees && newStageInfo.Result.RefStatusId == qualifystatus)
                        {
                            // Leaves the default false, so this policy's leave types are skipped
                            // for this employee.
                            allowed = false;
                        }
                        else
                        {
                            allowed = true;

                        }



                        if (policyleavetypes.Rows.Count > 0 && allowed == true)
                        {
                            // The loop runs Count + 1 times; the check below ignores the last
                            // pass, so only real rows are read.
                            for (int j = 0; j <= policyleavetypes.Rows.Count; j++)
                            {
                                if (j < policyleavetypes.Rows.Count)
                                {

                                    //////Extract leave Type & Available Leaves 
                                    long leavetypeid = Convert.ToInt64(policyleavetypes.Rows[j]["leavetypeid"].ToString());
                                    // `days` becomes both total and available leaves, so
                                    // fractional values such as 1.5 are kept.
                                    decimal totaldays = Convert.ToDecimal(policyleavetypes.Rows[j]["days"].ToString());
                                    ////////END Extract leave Type & Available Leaves 

                                    ////////Creation of Dictionary to save in repository
                                    EntityOptions options = new EntityOptions();
                                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                                    // If this lookup returns any row for the employee and leave
                                    // type, nothing is written, so running the action again adds
                                    // no duplicate.
                                    var userleaveinfo = await leaveManager.GetEmployeeLeavesAsync(srequest, employeeinfo.Result.EmployeeId, leavetypeid);
                                    if (userleaveinfo.Result.Count == 0)
                                    {
                                        // Options describe an insert of a new identity row into
                                        // the user leaves table, keyed by `userleaveid` and left
                                        // out of auditing.
                                        options = new EntityOptions()
                                        {
                                            IsIdentity = true,
                                            IsNewEntity = true,
                                            TableName = "galmeliohrms_userleaves",
                                            PkColumn = "userleaveid",
                                            IsExcludeFromAudit = true,
                                            Id = 0
                                        };
                                        // The `__IsNewEntity` and `__Id` entries repeat the
                                        // new-entity flags inside the saved values.
                                        parameters.Add("__IsNewEntity", true);
                                        parameters.Add("__Id", 0);
                                        parameters.Add("statusid", 1);
                                        parameters.Add("userid", employeeinfo.Result.EmployeeId);
                                        parameters.Add("leavepolicyid", leavepolicyid);
                                        parameters.Add("leavetypeid", leavetypeid);
                                        parameters.Add("totalleaves", totaldays);
                                        // Both counts start equal. For example, a policy line of
                                        // 12 days stores 12 total and 12 available for the current
                                        // local calendar year.
                                        parameters.Add("availableleaves", totaldays);
                                        parameters.Add("applicableyear", current_year);
                                        var response = await _repository.SaveAsync(request, options, parameters);
                                        if (response.Status == ResponseStatus.Failure)
                                        {
                                            // A failed save ends the whole action with code "404"
                                            // and the repository's message. Rows already saved
                                            // stay, and shift assignment is skipped.
                                            return ActionResponse.CreateErrorResponse("404", response.Message);
                                        }
                                    }
                                    ////////END Creation of Dictionary to save in repository

                                }

                            }
                        }


                    }
                }

                //////END Assign leave Policy

                ////START geting user applicable shifts and applying on employees
                var Shifts = await AttendenceManager.getUserApplicableShiftsAsync(srequest, employeeinfo.Result.EmployeeId);
                // Only the first applicable shift row is used, even when several are returned.
                if (Shifts.Result.Count > 0)
                {
                    long ShiftId = Convert.ToInt64(Shifts.Result[0]["shiftid"].ToString());
                    EntityOptions options = new EntityOptions();
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    // The existing-assignment check covers this shift and employee pair only.
                    var Employeeshift = AttendenceManager.getEmployeeShift(srequest, ShiftId, employeeinfo.Result.EmployeeId);
                    if (Employeeshift.Result.Result.Rows.Count == 0)
                    {
                        // Options are filled one property at a time for an identity insert into
                        // the employee shifts table, keyed by `employeeshiftid`.
                        options.Id = 0;
                        options.IsNewEntity = true;
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                        options.IsIdentity = true;
                        options.PkColumn = "employeeshiftid";
                        options.TableName = "galmeliohrms_employeeshifts";
                        dict.Add("statusid", 1);
                        dict.Add("employeeid", employeeinfo.Result.EmployeeId);
                        dict.Add("shiftid", ShiftId);
                        // The save result is not checked, so the method reports success whether or
                        // not this insert succeeds.
                        ActionResponse Result = await _repository.SaveAsync(request, options, dict);

                    }
                }

            }
            ///////END geting user applicable shifts and applying on employees

            return ActionResponse.CreateSuccessResponse("Success");
        }
        /// <summary>
        /// Finishes at once and returns null for every input.
        /// </summary>
        async Task<ActionResponse> IDocPropertyActionProvider.OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            await Task.Delay(0);
            return null;
        }





    }
}
