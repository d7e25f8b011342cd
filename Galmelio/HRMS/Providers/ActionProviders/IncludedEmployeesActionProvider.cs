/*
 * Adds employees to a default attendance group when the action runs. ExecuteAsync reads the group
 * id and a pipe-separated list of designation ids from the "galmeliohrms_defaultattendgroups"
 * document parameters. For each designation, it queries employees in that designation whose stage
 * status has refstatusid 3 or 4. It then saves one new row per employee into
 * "galmeliohrms_defaultattendees". The properties return the fixed metadata for the action.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Apps.Requests;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class IncludedEmployeesActionProvider : BaseFormActionProvider,IFormActionProvider
    {
        public string ControllerClass {
            get
            {
                // This is the assembly-qualified name of the runtime type, so a subclass would
                // report its own name.
                return this.GetType().AssemblyQualifiedName;
            }
        }
        public string FormActionName {
            get
            {
                return "IncludedEmployees";
            }
        }
        public string Description
        {
            get
            {
                return "IncludedEmployees ActionProvider";
            }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.IncludedEmployees;
            }
        }
        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Requires dictObj to hold a List&lt;DocParameter&gt; under "DocParameters" and a
        /// dictionary under "RequestObj". Find returns null when no parameter has the group doc
        /// type, and reading Parameters then throws.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject; // request object
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var srequest = SelectRequest.FromRequest(request);
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            var dictObj = (IDictionary<string, object>)obj;
            var docParameters = (List<DocParameter>)dictObj["DocParameters"];
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            var IncludedEmployeesInfo = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_defaultattendgroups");
            var parameters = IncludedEmployeesInfo.Parameters;
            object AttendGroupId = 0;
            // The value goes through its string form into Int64, so "15" becomes 15L and a
            // non-numeric value throws FormatException.
            AttendGroupId = Convert.ChangeType(parameters["attendgroupid"].ToString(), Type.GetType("System.Int64"));
            string Designations = "";

            var designationId = parameters["designations"].ToString();
            // The key is looked up on requestObj, but the value is read from the document
            // parameters.
            if (requestObj.ContainsKey("designations"))
            {
                Designations = parameters["designations"].ToString();
                // An empty list or "0" inserts nothing, and the action still returns success.
                if (Designations != null && Designations != "" && Designations != "0")
                {
                    // For example, "4|9" gives ["4","9"], and one query and one set of inserts run
                    // for each id.
                    string[] DesignationIds = Designations.ToLower().Split('|');
                    if (DesignationIds.Length > 0)
                    {
                        foreach (string Id in DesignationIds)
                        {

                            var Designation = Convert.ToInt64(Id);
                            
                            var exp = Exp.Eq("designationid", Convert.ToInt64(Designation));
                            var select = new Select().AllColumns().From("galmeliocrm_employees e")
                                .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
                                .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid")).Where(exp);
                            // The request's filter is ANDed with the status restriction and
                            // written back to srequest. So the next designation's pass starts from
                            // the already extended filter.
                            exp = srequest.Filter();

                            exp &= Exp.In("ss.refstatusid", new int[] { 3, 4 });

                            srequest.Filter(exp);

                            string selectquery = select.Where(exp).ToString();

                            var dbcontext = DependencyConfig.Resolve<IDbContext>();

                            // The SQL text and its bound parameters both come from the same
                            // Select. The query runs on the connection that GetConnection picks
                            // for srequest.
                            var dt = await dbcontext.GetTableAsync(this.GetConnection(srequest), selectquery, Unibase.Data.Enums.InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                            if (dt.Rows.Count > 0)
                            {

                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    var employee = dt.Rows[i]["employeeid"];

                                    // Id 0 with IsNewEntity and IsIdentity makes SaveAsync insert
                                    // a row whose attendeeid key is generated. The "__IsNewEntity"
                                    // and "__Id" entries repeat those settings inside the saved
                                    // values.
                                    var options = new EntityOptions();
                                    Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
                                    options.Id = 0;
                                    options.IsNewEntity = true;
                                    dict.Add("__IsNewEntity", true);
                                    dict.Add("__Id", 0);
                                    options.IsIdentity = true;
                                    options.PkColumn = "attendeeid";
                                    options.TableName = "galmeliohrms_defaultattendees";
                                    // Each inserted attendee gets statusid 1 and the group id read
                                    // from the parameters.
                                    dict.Add("statusid", 1);
                                    dict.Add("employeeid", employee);
                                    dict.Add("attendgroupid", AttendGroupId);
                                    var Result = await _repository.SaveAsync(request, options, dict);
                                }
                            }
                        }
                    }
                }
            }
            var formAction_res = new FormActionResponse();
            // The response carries back the incoming request object and the default key value. The
            // as cast yields null if the object is not an ExpandoObject.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }             

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list is built on each read.
                return new List<UniqueKey>();
            }
        }
    }
}
