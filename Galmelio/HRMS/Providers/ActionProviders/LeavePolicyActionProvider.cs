/*
 * Applies a policy leave-type entry's saved day count and leave type to the user leave rows
 * already created under that policy. ExecuteAsync reads the "galmeliohrms_policyleavetypes" doc
 * parameter. For an existing entry (non-zero __Id), it loads the galmeliohrms_userleaves rows that
 * still carry the entry's previous leave type. It rewrites their totals and available balances
 * through the repository when the day count differs, then retypes them with a parameterised SQL
 * update. New entries skip all of this, and the request object is always returned as the success
 * payload.
 */
using Galmelio.HRMS.Managers;
using static Galmelio.HRMS.Resources;
using System.Dynamic;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Data;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider whose identity comes from Actions.LeavePolicy; all of its work happens
    /// in ExecuteAsync.
    /// </summary>
    class LeavePolicyActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "Leave Policy";

        public string Description => "Leave Policy";
        public UniqueKey UniqueId { get { return Actions.LeavePolicy; } }
        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;


            var srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = (IDictionary<String, Object>)obj;
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

            // DocParameters holds one entry per document type submitted with the form; only the
            // policy leave-type entry is used.
            List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];
            // If no entry has this type, Find returns null and reading Parameters on the next line
            // throws.
            DocParameter leavepolicyInfo = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_policyleavetypes");
            IDictionary<string, object> parameters = leavepolicyInfo.Parameters;
            string totaldays = parameters["days"].ToString();
            // leavetypeid and newleavetypeid start from the same submitted value; leavetypeid may
            // later be replaced by the stored old type, while newleavetypeid keeps the submitted
            // one for the retype step.
            long leavetypeid = Convert.ToInt64(parameters["leavetypeid"].ToString());
            long newleavetypeid = Convert.ToInt64(parameters["leavetypeid"].ToString());
            long leavepolicyid = Convert.ToInt64(parameters["leavepolicyid"].ToString());
            long oldleavetypeid = 0;
            // __Id is converted to the runtime type named by Pk_DatatypeUniqueKey, then back to
            // long for the zero check.
            var pkValue = Convert.ChangeType(parameters["__Id"], Type.GetType(leavepolicyInfo.Pk_DatatypeUniqueKey));
            ILeaveManager Leavemanager = DependencyConfig.Resolve<ILeaveManager>();
            // A zero id means the entry is being created, so no existing user leaves are touched.
            if (Convert.ToInt64(pkValue) != 0)
            {
                oldleavetypeid = Convert.ToInt64(requestObj["oldleavetypeid"].ToString());
                // After this step leavetypeid always equals oldleavetypeid, so the query finds
                // rows still stored under the pre-edit type.
                if (leavetypeid != oldleavetypeid)
                {
                    leavetypeid = oldleavetypeid;
                }
                Exp exp3 = Exp.Eq("leavepolicyid", leavepolicyid);
                exp3 &= Exp.Eq("leavetypeid", leavetypeid);
                Select select_sql3 = new Select()
                     .AllColumns()
                     .From("galmeliohrms_userleaves")
                     .Where(exp3);
                string sql3 = select_sql3.ToString();
                var param3 = select_sql3.GetParameters(Unibase.Data.Sql.SqlDialect.Default());
                DataTable dt = await GetDataTableAsync(srequest, sql3, param3);

                // If no user leaves exist for the policy and old type, neither the balance rewrite
                // nor the retype runs.
                if (dt.Rows.Count > 0)
                {
                    decimal totalleaves = Convert.ToDecimal(dt.Rows[0]["totalleaves"].ToString());
                    // Only the first row's totalleaves is compared; if it already equals the new
                    // day count, no row is rewritten.
                    if (Convert.ToDecimal(totaldays) != totalleaves)
                    {
                        for (int i = 0;i<dt.Rows.Count; i++)
                        {

                            long userleaveid = Convert.ToInt64(dt.Rows[i]["userleaveid"].ToString());
                            decimal availableleaves = Convert.ToDecimal(dt.Rows[i]["availableleaves"].ToString());
                            decimal usedleaves = Convert.ToDecimal(dt.Rows[i]["usedleaves"].ToString());
                            // Example: new total 12 with 3 used gives 9 available; with 0 used it
                            // gives 12, the same as 12 minus 0.
                            if (usedleaves == 0m)
                            {
                                availableleaves = Convert.ToDecimal(totaldays);
                            }
                            else
                            {
                                availableleaves = Convert.ToDecimal(totaldays) - usedleaves;
                            }
                            // Each row is saved as an update keyed by its identity column
                            // userleaveid, so it does not depend on the row's leave type.
                            var options = new EntityOptions();
                            var dict = new Dictionary<string, object>();
                            options.Id = userleaveid;
                            options.IsNewEntity = false;
                            dict.Add("__IsNewEntity", false);
                            dict.Add("__Id", userleaveid);
                            options.IsIdentity = true;
                            options.PkColumn = "userleaveid";
                            options.TableName = "galmeliohrms_userleaves";
                            dict.Add("statusid", 1);

                            dict.Add("totalleaves", Convert.ToDecimal(totaldays));
                            dict.Add("availableleaves", availableleaves);
                            var Result = await _repository.SaveAsync(request, options, dict);
                        }
                    }
                    // Retypes every matching row in one statement, keyed by policy and old type,
                    // after any balance rewrite has finished.
                    if (newleavetypeid != oldleavetypeid)
                    {
                        List<Unibase.Data.Parameter> userParameters = new List<Unibase.Data.Parameter>();
                        string sql1 = "update galmeliohrms_userleaves set leavetypeid =@newleavetypeid where leavepolicyid =@leavepolicyid and leavetypeid=@oldleavetypeid";

                        var connection1 = GetConnectionAsync(srequest);
                        userParameters.Add(new Unibase.Data.Parameter("@newleavetypeid", newleavetypeid));
                        userParameters.Add(new Unibase.Data.Parameter("@leavepolicyid", leavepolicyid));
                        userParameters.Add(new Unibase.Data.Parameter("@oldleavetypeid", oldleavetypeid));
                        await _dbContext.ExecuteAsync(connection1, sql1, Unibase.Data.Enums.InstructionType.Sql, userParameters);
                    }
                }

            }

            // The response carries the incoming request object and the default primary key, not
            // any id produced by the saves above.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { };
    }
}
