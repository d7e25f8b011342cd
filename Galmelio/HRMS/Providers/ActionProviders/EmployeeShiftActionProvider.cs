/*
 * Assigns one shift to a set of employees and removes that shift from everyone else. ExecuteAsync
 * reads the shift id, the department and branch lists and an applicability mode from the
 * "galmeliohrms_shifts" document parameters. In branch mode (applicablefor 2) it finds active
 * employees by default branch. In department mode (1) it goes from departments to designations to
 * active employees. Each employee found is recorded in empIdList and gets a
 * galmeliohrms_employeeshifts row if none exists yet for this shift. Afterwards, every row for the
 * shift whose employee is not in that list is deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.HRMS.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;


namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider registered under Resources.Actions.EmployeeShift. Its data access goes
    /// through the base class members _repository, GetDataTableAsync and GetConnectionAsync.
    /// </summary>
    internal class EmployeeShiftActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "EmployeeShift";

        public string Description => "EmployeeShift ActionProvider";

        public UniqueKey UniqueId => Resources.Actions.EmployeeShift;

        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var id = providerObject.IdValue;

            var reqObj = providerObject.RequestObject as ExpandoObject;

            var docParameters = providerObject.DocParametersList;

            var defaultPKValue = providerObject.DefaultPKValue;
            var req = SelectRequest.FromRequest(request);
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var attenMgr = DependencyConfig.Resolve<IAttendenceManager>();
            // The request object is read as a dictionary. It must hold a "DocParameters" list of
            // DocParameter and may hold "RequestObj". The parameters are taken from here rather
            // than from providerObject.DocParametersList.
            IDictionary<string, object> dObj = reqObj!;
            List<DocParameter> paramsList = (dynamic)dObj["DocParameters"];
            var RequestObj = dObj["RequestObj"] as IDictionary<string, object>;
            // The doc type is compared in lower case, so the casing of the incoming name does not
            // matter. If no entry matches, Find returns null and the next line throws.
            var employeeshift = paramsList.Find(x => x.DocType.ToLower() == "galmeliohrms_shifts");
            var _params = employeeshift.Parameters;
            dynamic employeeShift_shiftid = 0;
            var db = DependencyConfig.Resolve<IDbContext>();

            // The shift id arrives as an object and is converted through its string form to a
            // boxed Int64. A value such as "abc" throws a FormatException here. It is later used
            // both as a filter value and as the saved shiftid column.
            employeeShift_shiftid = System.Convert.ChangeType(_params["shiftid"].ToString(), System.Type.GetType("System.Int64"));
            var departments = _params["departments"].ToString();
            var branches = _params["branches"].ToString();
            // Only employees whose stage status has a refstatusid of 3 or 4 are selected in either
            // mode.
            int[] refStatusIds = new int[] { 4, 3 };
            var applicablefor = Convert.ToInt64(_params["applicablefor"].ToString());

            // Starts empty and is grown by Array.Resize before each batch of rows. tmpc is the
            // next free slot. The final list is what decides which existing assignments survive
            // the cleanup at the end.
            long[] empIdList = new long[0];
            int tmpc = 0;
            // Branch mode: the shift's department columns are reset to empty strings before
            // branch-based selection.
            if (applicablefor == 2)
            {
                if (!string.IsNullOrEmpty(departments) && departments != "0")
                {
                    string deptIdListText = "";
                    Dictionary<string, object> dickValColumn = new Dictionary<string, object>();
                    dickValColumn.Add("departments", deptIdListText);
                    dickValColumn.Add("departments_text", deptIdListText);
                    var updateQuery = new Update("galmeliohrms_shifts").Values(dickValColumn).Where(Exp.Eq("shiftid", employeeShift_shiftid));
                    await _repository.ExecuteAsync(request, updateQuery);
                }
                if (!string.IsNullOrEmpty(branches) && branches != "0")
                {
                    // The branch list is pipe-separated, so "3|5" becomes [3, 5]. Each part must
                    // parse as a long, otherwise Convert.ToInt64 throws.
                    string[] branchIdArray = (branches.ToLower()).Split('|');
                    if (branchIdArray.Length > 0)
                    {
                        var branchIdList = branchIdArray.Select(s => Convert.ToInt64(s)).ToList();
                        // Joins employees to user branches, contacts, stages and stage statuses.
                        // It keeps employees whose contact default branch is in the list and whose
                        // status is active. The user-branch join can return one employee more than
                        // once.
                        var _query = new Unibase.Data.Sql.Select("galmeliocrm_employees e ")
                            .InnerJoin("galmeliocrm_userbranches ub", Exp.EqColumns("e.employeeid", "ub.userid"))
                            .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "e.employeeid"))
                            .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
                            .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                            .Where(Exp.In("ss.refstatusid", (ICollection)refStatusIds))
                            .Where(Exp.In("c.defaultbranchid", (ICollection)branchIdList))
                            .Columns("e.employeeid");
                        var tmpEmpIdDt = await GetDataTableAsync(req, _query, _query.GetParameters(SqlDialect.Default()));
                        if (tmpEmpIdDt.Rows.Count > 0)
                        {
                            // Grows the array by the row count. For example, 2 slots already
                            // filled plus 3 new rows gives a length of 5, with writes going to
                            // indexes 2, 3 and 4.
                            Array.Resize(ref empIdList, empIdList.Length + tmpEmpIdDt.Rows.Count);
                            for (int index = 0; index < tmpEmpIdDt.Rows.Count; index++)
                            {
                                var tmpEmpId = Convert.ToInt64(tmpEmpIdDt.Rows[index]["employeeid"].ToString());
                                empIdList[tmpc] = tmpEmpId;
                                tmpc++;
                                // Looks up an existing assignment of this shift for the employee.
                                // It blocks on the task's Result instead of awaiting it.
                                var existingShift = attenMgr.getEmployeeShift(req, employeeShift_shiftid, tmpEmpId);
                                // Zero rows means the employee has no row for this shift yet, so a
                                // new one is inserted. Existing rows are left unchanged, which
                                // keeps repeated runs from duplicating assignments.
                                if (existingShift.Result.Result.Rows.Count == 0)
                                {
                                    // Insert options for an identity-keyed row. The
                                    // "__IsNewEntity" and "__Id" entries mirror IsNewEntity and Id
                                    // inside the column dictionary, and statusid is set to 1 on
                                    // every new row.
                                    EntityOptions employeeShiftOptions = new EntityOptions();
                                    Dictionary<string, object> dicEmployeeShiftColumnValues = new Dictionary<string, object>();
                                    employeeShiftOptions.Id = 0;
                                    employeeShiftOptions.IsNewEntity = true;
                                    dicEmployeeShiftColumnValues.Add("__IsNewEntity", true);
                                    dicEmployeeShiftColumnValues.Add("__Id", 0);
                                    employeeShiftOptions.IsIdentity = true;
                                    employeeShiftOptions.PkColumn = "employeeshiftid";
                                    employeeShiftOptions.TableName = "galmeliohrms_employeeshifts";
                                    dicEmployeeShiftColumnValues.Add("statusid", 1);
                                    dicEmployeeShiftColumnValues.Add("employeeid", tmpEmpId);
                                    dicEmployeeShiftColumnValues.Add("shiftid", employeeShift_shiftid);
                                    var empShiftResp = await _repository.SaveAsync(request, employeeShiftOptions, dicEmployeeShiftColumnValues);
                                }
                            }
                        }
                    }
                }
            }
            else if (applicablefor == 1)
            {
                if (!string.IsNullOrEmpty(branches) && branches != "0")
                {
                    string branchIdListText = "";
                    Dictionary<string, object> dickValColumn = new Dictionary<string, object>();
                    dickValColumn.Add("branches", branchIdListText);
                    dickValColumn.Add("branches_text", branchIdListText);
                    var updateQuery = new Update("galmeliohrms_shifts").Values(dickValColumn).Where(Exp.Eq("shiftid", employeeShift_shiftid));
                    await _repository.ExecuteAsync(request, updateQuery);
                }
                if (!string.IsNullOrEmpty(departments) && departments != "0")
                {
                    // The department list is pipe-separated like branches. Each id yields one
                    // designation query, so the cost grows with departments times designations.
                    string[] deptIdArray = (departments.ToLower()).Split('|');
                    if (deptIdArray.Length > 0)
                    {
                        foreach (string deptId in deptIdArray)
                        {
                            var deptIdLong = Convert.ToInt64(deptId);
                            Exp e = Exp.Eq("departmentid", Convert.ToInt64(deptIdLong));
                            var _query = new Unibase.Data.Sql.Select()
                                .AllColumns()
                                .From("galmeliocrm_designations")
                                .Where(e);
                            string _query_Text = _query.ToString();
                            // This query runs as raw SQL text with its generated parameters on a
                            // connection taken from the original request. The branch-mode query
                            // instead goes through GetDataTableAsync with req.
                            var tmpDesigDt = await db.GetTableAsync(GetConnectionAsync(request), _query_Text, InstructionType.Sql, _query.GetParameters(SqlDialect.Default()));
                            if (tmpDesigDt.Rows.Count > 0)
                            {
                                for (int index = 0; index < tmpDesigDt.Rows.Count; index++)
                                {
                                    var designationObj = tmpDesigDt.Rows[index]["designationid"];
                                    var designationIdLong = Convert.ToInt64(designationObj);
                                    Exp e2 = Exp.Eq("designationid", Convert.ToInt64(designationIdLong));
                                    var _query2 = new Unibase.Data.Sql.Select()
                                        .AllColumns()
                                        .From("galmeliocrm_employees e")
                                        .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
                                        .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                                        .Where(e2);
                                    // The active-status condition is ANDed onto req's current
                                    // filter and written back into req. Each later designation
                                    // iteration therefore starts from the filter already extended
                                    // by earlier ones. The combined filter is then added to the
                                    // employee query.
                                    var whereClause = req.Filter();
                                    whereClause &= Exp.In("ss.refstatusid", (ICollection)refStatusIds);
                                    req.Filter(whereClause);
                                    string _query_Text2 = _query2.Where(whereClause).ToString();
                                    var db2 = DependencyConfig.Resolve<IDbContext>();
                                    var tmpEmpIdDt = await db2.GetTableAsync(GetConnectionAsync(req), _query_Text2, InstructionType.Sql, _query2.GetParameters(SqlDialect.Default()));
                                    if (tmpEmpIdDt.Rows.Count > 0)
                                    {
                                        Array.Resize(ref empIdList, empIdList.Length + tmpEmpIdDt.Rows.Count);
                                        for (int childIndex = 0; childIndex < tmpEmpIdDt.Rows.Count; childIndex++)
                                        {
                                            var tmpEmpId = Convert.ToInt64(tmpEmpIdDt.Rows[childIndex]["employeeid"].ToString());
                                            empIdList[tmpc] = tmpEmpId;
                                            tmpc++;
                                            var existingShift = attenMgr.getEmployeeShift(req, employeeShift_shiftid, tmpEmpId);
                                            // In this mode the existence check reads TotalRecords
                                            // instead of a row count. Zero again leads to an
                                            // insert built exactly as in branch mode.
                                            if (existingShift.Result.TotalRecords == 0)
                                            {
                                                EntityOptions employeeShiftOptions = new EntityOptions();
                                                Dictionary<string, object> dicEmployeeShiftColumnValues = new Dictionary<string, object>();
                                                employeeShiftOptions.Id = 0;
                                                employeeShiftOptions.IsNewEntity = true;
                                                dicEmployeeShiftColumnValues.Add("__IsNewEntity", true);
                                                dicEmployeeShiftColumnValues.Add("__Id", 0);
                                                employeeShiftOptions.IsIdentity = true;
                                                employeeShiftOptions.PkColumn = "employeeshiftid";
                                                employeeShiftOptions.TableName = "galmeliohrms_employeeshifts";
                                                dicEmployeeShiftColumnValues.Add("statusid", 1);
                                                dicEmployeeShiftColumnValues.Add("employeeid", tmpEmpId);
                                                dicEmployeeShiftColumnValues.Add("shiftid", employeeShift_shiftid);
                                                var empShiftResp = await _repository.SaveAsync(request, employeeShiftOptions, dicEmployeeShiftColumnValues);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Cleanup only runs when at least one employee was collected. If no employees match,
            // or the mode is neither 1 nor 2, no existing assignment is removed.
            if (empIdList.Length > 0)
            {
                // Negated IN: this selects rows for this shift whose employee was not collected.
                // For example, shift 7 with rows for employees 10, 11 and 12, and a collected list
                // {10, 12}, leaves only the row for 11 to be deleted.
                Exp e3 = Exp.In("employeeid", (ICollection)empIdList);
                var _employeeShiftQuery = new Unibase.Data.Sql.Select("galmeliohrms_employeeshifts")
                    .Columns("employeeshiftid")
                    .Where(!e3)
                    .Where(Exp.Eq("shiftid", employeeShift_shiftid));
                var employeeIdText = await GetDataTableAsync(req, _employeeShiftQuery, _employeeShiftQuery.GetParameters(SqlDialect.Default()));
                if (employeeIdText.Rows.Count > 0)
                {
                    for (int count = 0; count < employeeIdText.Rows.Count; count++)
                    {
                        // Each returned employeeshiftid is deleted by primary key, one repository
                        // call per row.
                        long empId = employeeIdText.Rows[count]["employeeshiftid"];
                        EntityOptions empShiftdeleteOptions = new EntityOptions();
                        empShiftdeleteOptions = new EntityOptions { TableName = "galmeliohrms_employeeshifts", PkColumn = "employeeshiftid", Id = empId };
                        var entityresp = await _repository.DeleteAsync(request, empShiftdeleteOptions);
                    }
                }
            }
            // The response returns the incoming request object and the provider's default primary
            // key value unchanged. It reports success once every step above has completed without
            // throwing.
            var _actionResult = new FormActionResponse();
            _actionResult.Obj = dObj as ExpandoObject;
            _actionResult.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", _actionResult);

        }

        /// <summary>
        /// Returns a new empty list on each access, so the provider declares no applied apps.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
