/*
 * When a leave type is saved, this links it to each designation picked on the form and gives each
 * employee holding one of those designations an applicable-leave row for it. Values come from the
 * galmeliohrms_leaveapplicable doc parameter. The pipe-separated designation list drives two
 * passes: first a check-then-insert of link rows, then an employee query by designation with a
 * check-then-insert per employee. Each new employee row is seeded with the accrual day count found
 * through the leave type's policy. The request object goes back unchanged in a success response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using System.Dynamic;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Keys;
using Unibase.Core.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM.Entities;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Entities;
using Unibase.Platform.Forms.Requests;
using Unibase.Data;
using Unibase.Data.Sql;
using Galmelio.HRMS.Managers;
using Unibase.Data.Expressions;
using Galmelio.HRMS.Entities;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider that the forms platform looks up by UniqueId and FormActionName; the
    /// work happens in ExecuteAsync, with inserts going through the inherited _repository.
    /// </summary>
    internal class LeaveTypeActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return GetType().AssemblyQualifiedName; } }
        public string FormActionName { get { return "LeaveTypes"; } }
        public string Description { get { return "LeaveTypes ActionProvider"; } }
        public UniqueKey UniqueId { get { return Resources.Actions.LeaveType; } }
        public int ActionType { get { return 2; } }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var pkColumn = providerObject.IdValue;
            var respObj = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            // The only provider value carried into the response, where it is returned unchanged as
            // PkValue.
            var pkValue = providerObject.DefaultPKValue;

            var r = SelectRequest.FromRequest(request);
            IAppManager _InstalledApp = DependencyConfig.Resolve<IAppManager>();

            // The request object is handled as a dictionary whose "DocParameters" entry holds the
            // doc parameter list and whose "RequestObj" entry holds the submitted form values.
            IDictionary<string, dynamic> reqObj = respObj;
            List<DocParameter> dcList = reqObj["DocParameters"];
            var reqValues = reqObj["RequestObj"] as IDictionary<string, dynamic>;

            // Find returns null when no galmeliohrms_leaveapplicable parameter is present, and the
            // Parameters access below then throws, so the form must always send that document.
            var LeaveApplicable = dcList.Find(x => x.DocType.ToLower() == "galmeliohrms_leaveapplicable");

            // The matched doc parameter's values are read through this dictionary: "__Id",
            // "leavetypeid" and "designations".
            dynamic objVals = (IDictionary<string, dynamic>)LeaveApplicable.Parameters;
            dynamic objectId = 0, desigId = 0, leavetypeid = 0;
            string idesig = "";

            var ins = await _InstalledApp.GetInstalledAppAsync(r, "Galmelio_Extension_Hrm_LeaveTypes_App_LeaveTypes");
            objectId = ins.Result.InstalledAppId;

            desigId = Convert.ChangeType(objVals["__Id"], Type.GetType(LeaveApplicable.Pk_DatatypeUniqueKey));
            // The leave type id goes through its string form to a long, so "4" and 4 both become
            // 4L, and a non-numeric value throws before anything is saved.
            leavetypeid = Convert.ChangeType(objVals["leavetypeid"].ToString(), Type.GetType("System.Int64"));

            IFollowerManager _followerManager = DependencyConfig.Resolve<IFollowerManager>();
            ILeaveManager _leaveManager = DependencyConfig.Resolve<ILeaveManager>();
            // The presence check is made on the submitted form values, while the designation list
            // itself is read from the leave-applicable parameters.
            if (reqValues.ContainsKey("designations"))
            {
                idesig = objVals["designations"].ToString();

                // An empty list or "0" means no designations were chosen, so no links or employee
                // rows are written.
                if (!string.IsNullOrEmpty(idesig) && idesig != "0")
                {

                    // For "12|5" this yields ["12","5"], and each entry is handled as one
                    // designation id.
                    var Iids = idesig.ToLower().Split('|');
                    ILeaveManager _service = DependencyConfig.Resolve<ILeaveManager>();
                    if (Iids.Length > 0)
                    {
                        // Empty segments, such as the trailing one in "3|7|", are skipped here
                        // before the entry goes through Convert.ToInt64.
                        foreach (var _Id in Iids)
                        {
                            if (_Id == "")
                            {
                                continue;
                            }
                            var designid = Convert.ToInt64(_Id);
                            // Looks for an existing link of this designation to this leave type,
                            // so saving the form again does not add duplicate links.
                            Exp exp = Exp.Eq("designationid", designid) & Exp.Eq("leavetypeid", leavetypeid);
                            var newSelect = new Select()
                        .AllColumns()
                        .From("galmeliohrms_leavetypedesignations")
                        .Where(exp);

                            var newParams = new List<Parameter>();
                            newParams.Add(new Parameter($"designationid", designid));
                            newParams.Add(new Parameter($"leavetypeid", leavetypeid));

                            DataTable dt = await GetDataTableAsync(r, newSelect, newParams);
                            // No link found, so a new row is inserted.
                            if (dt.Rows.Count == 0)
                            {
                                 EntityOptions _entityOptions = new EntityOptions();
                                var p1 = new Dictionary<string, dynamic>();

                                // Id 0 with IsNewEntity and IsIdentity makes the save an insert
                                // whose key leavetypedesignationid is assigned by the table, and
                                // the "__IsNewEntity" and "__Id" entries mirror these flags in the
                                // value dictionary.
                                _entityOptions.Id = 0;
                                _entityOptions.IsNewEntity = true;
                                p1.Add("__IsNewEntity", true);
                                p1.Add("__Id", 0);
                                _entityOptions.IsIdentity = true;
                                _entityOptions.PkColumn = "leavetypedesignationid";
                                _entityOptions.TableName = "galmeliohrms_leavetypedesignations";
                                p1.Add("statusid", 1);
                                p1.Add("designationid", designid);
                                p1.Add("leavetypeid", leavetypeid);

                                var response = await _repository.SaveAsync(request, _entityOptions, p1);

                                p1 = null;
                                _entityOptions = null;
                                response = null;

                            }
                            exp = null;
                            newSelect = null;
                            newParams = null;
                            dt = null;
                        }

                        // Rebuilds the id list without empty segments for the employee query;
                        // "12|5|" gives [12, 5].
                        var desigIds = new List<long>();
                        for (int i = 0; i < Iids.Length; i++)
                        {
                            if (Iids[i].ToString() != "")
                            {
                                desigIds.Add(Convert.ToInt64(Iids[i]));
                            }
                        }

                        var exp1 = Exp.In("e.designationid", desigIds);
                        var newSelect1 = new Select()
                            .AllColumns()
                            .From("galmeliocrm_employees e")
                            .Where(exp1); ;
                        // This query is passed as SQL text with parameters produced for the
                        // default dialect, rather than as a Select object like the link lookup.
                        String qry = newSelect1.ToString();
                        var newParams1 = newSelect1.GetParameters(SqlDialect.Default());
                        DataTable dtemployees = await GetDataTableAsync(r, qry, newParams1);
                        // The employee rows are turned into JSON so the loop below can index each
                        // row by column name.
                        var dtJson = JsonHelper.ToJson(dtemployees);
                        var noOfDays = 0;
                        // The accrual days come from joining the leave type through its leave
                        // policies to their policy accruals.
                        var exp2 = Exp.Eq("lt.leavetypeid", Convert.ToInt64(leavetypeid));

                        var newSelect2 = new Select()
                            .From("galmeliohrms_leavetypes lt")
                            .Columns("pa.noofdays")
                            .InnerJoin("galmeliohrms_leavepolicies lp", Exp.EqColumns("lt.leavetypeid", "lp.leavetypeid"))
                            .InnerJoin("galmeliohrms_policyaccurals pa", Exp.EqColumns("pa.leavepolicyid", "lp.leavepolicyid"))
                            .Where(exp2);

                        var qry2 = newSelect2.ToString();
                        var newParams2 = newSelect2.GetParameters(SqlDialect.Default());
                        var dt11 = await GetDataTableAsync(r, qry2, newParams2);
                        // Only the first joined row is read, so with several policies or accruals
                        // the first row returned decides; with none, noOfDays stays 0 and
                        // employees get a leave count of 0.
                        if (dt11.Rows.Count > 0)
                        {
                            noOfDays = Convert.ToInt32(dt11.Rows[0]["noofdays"].ToString());
                        }

                        // As with the designation links, an applicable-leave row is inserted only
                        // for an employee not already holding this leave type.
                        for (int i = 0; i < dtJson.Count; i++)
                        {
                            // The raw JSON value is what gets saved as employeeid, while the
                            // converted empId is used for the existing-row lookup.
                            var employeeid = dtJson[i]["employeeid"];

                            var empId = Convert.ToInt64(employeeid.ToString());
                            Exp expEmp = Exp.Eq("employeeid", empId) & Exp.Eq("leavetypeid", leavetypeid);
                            var empSelect = new Select()
                                .AllColumns()
                                .From("galmeliohrms_employeeapplicableleaves")
                                .Where(expEmp);
                            var empParams = new List<Parameter>();
                            empParams.Add(new Parameter($"employeeid", empId));
                            empParams.Add(new Parameter($"leavetypeid", leavetypeid));
                            DataTable dtExisting = await GetDataTableAsync(r, empSelect, empParams);
                            // This employee already has this leave type, so the existing row and
                            // its leave count are kept.
                            if (dtExisting.Rows.Count > 0)
                            {
                                continue;
                            }

                            EntityOptions _entityOptions = new EntityOptions();
                            var p2 = new Dictionary<string, dynamic>();

                            // Same insert setup as for the designation links, with
                            // applicableleaveid as the identity key and the accrual days stored as
                            // leavecount.
                            _entityOptions.Id = 0;
                            _entityOptions.IsNewEntity = true;
                            p2.Add("__IsNewEntity", true);
                            p2.Add("__Id", 0);
                            _entityOptions.IsIdentity = true;
                            _entityOptions.PkColumn = "applicableleaveid";
                            _entityOptions.TableName = "galmeliohrms_employeeapplicableleaves";
                            p2.Add("statusid", 1);
                            p2.Add("employeeid", employeeid);
                            p2.Add("leavetypeid", leavetypeid);
                            p2.Add("leavecount", noOfDays);

                            var response = await _repository.SaveAsync(request, _entityOptions, p2);

                            p2 = null;
                            _entityOptions = null;
                            response = null;
                        }
                        desigIds = null;
                        exp1 = null;
                        newSelect1 = null;
                        qry = null;
                        newParams1 = null;
                        dtemployees = null;
                        dtJson = null;
                        exp2 = null;
                        newSelect2 = null;
                        qry2 = null;
                        newParams2 = null;
                        dt11 = null;
                    }
                }
            }


            // Response
            var frmr = new FormActionResponse();
            // The request object is echoed back as an ExpandoObject; if it is some other
            // dictionary type, Obj is null.
            frmr.Obj = reqObj as ExpandoObject;
            frmr.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", frmr);

        }

        /// <summary>
        /// A new empty list is returned on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>(); } }
    }
}
