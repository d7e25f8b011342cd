/*
 * Synchronizes a user's assigned branches with a pipe-delimited list of branch ids submitted on a
 * form. The private ExecuteAsync parses the ids and deletes the user's branch rows that are not in
 * the list. It then resets the contact's default branch when needed and inserts rows only for ids
 * not yet assigned. The public ExecuteAsync unwraps the provider object and delegates to it.
 * Afterwards the branchid and userid form fields are zeroed, and the form object is returned with
 * the default primary key.
 */
using Galmelio.CRM.Contacts.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using Select = Unibase.Data.Sql.Select;
namespace Galmelio.CRM.Companies.ActionProviders
{
    /// <summary>
    /// Form action provider keyed by Actions.BranchSettings; its name, description, controller
    /// class and action type are fixed values.
    /// </summary>
    public class BranchSettingPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.BranchSettingPreActionProvider";

        public string FormActionName => "BranchSettings";

        public string Description => "Branch Settings";

        public Unibase.Platform.Keys.UniqueKey UniqueId => Actions.BranchSettings;

        public int ActionType => 1;

        /// <summary>
        /// Expects obj to hold "branchid" and "userid" keys; a missing key throws from the
        /// dictionary indexer, and a non-numeric userid throws in Convert.ToInt64.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, ExpandoObject obj, long defaultPKValue)
        {
            var selRequest = SelectRequest.FromRequest(request);
            var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
            var _contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
            var conInfo = this.GetConnectionAsync(request);
            var formData = (IDictionary<string, object>)obj;
            var branchIds = formData["branchid"].ToString();
            var userid = formData["userid"].ToString();

            //check default branch is valid or not
            var defBranch = (await _contactManager.GetContactAsync(selRequest, Convert.ToInt64(userid))).Result.DefaultBranchId;

            // Turns "|3|7|" into ["3","7"]; an empty or all-pipe value such as "||" yields a
            // single empty string, which the check below turns into an error response.
            var tIds = branchIds.TrimStart('|').TrimEnd('|').Replace('|', ',').Split(',');

            //save branches
            if (tIds[0].ToString() != "")
            {
                Exp cExp = selRequest.Filter();
                // Matches the user's rows whose BranchId is not among the submitted ids, i.e.
                // branches that were unselected, added to any filter already on the request.
                cExp = cExp & !Exp.In("BranchId", tIds) & Exp.Eq("userid", Convert.ToInt64(userid));
                var sel = new Select("galmeliocrm_userbranches").AllColumns().Where(cExp);
                // Supplies the userid value plus one BranchId_i parameter per non-empty entry,
                // where i is the entry's position in tIds.
                var param = new System.Collections.Generic.List<Parameter>() { new Parameter("userid", Convert.ToInt64(userid)) };
                for (int i = 0; i < tIds.Length; i++)
                {
                    if (tIds[i].ToString() != "")
                        param.Add(new Parameter("@BranchId_" + i, Convert.ToInt64(tIds[i])));
                }
                var dtUpdatedIds = await this.GetDataTableAsync(selRequest, sel, param);
                var updatedIds = JsonHelper.ToJson(dtUpdatedIds);
                // Deletes stale rows one at a time by their userbranchid key; with submitted "3,7"
                // and stored rows for 3, 5 and 9, the rows for 5 and 9 are removed.
                for (int i = 0; i < updatedIds.Count; i++)
                {
                    var tableName = "galmeliocrm_userbranches";
                    var onColumn = "UserBranchId";
                    string sql = $"DELETE FROM {tableName} WHERE {onColumn}=@PkId";
                    param = new System.Collections.Generic.List<Parameter> { new Parameter("@PkId", updatedIds[i]["userbranchid"]) };
                    await _dbContext.ExecuteAsync(conInfo, sql, InstructionType.Text, param);
                }

                // Uses the non-short-circuit | so both conditions are always evaluated; the
                // default becomes the first chosen branch when the contact has none, exactly one
                // branch was chosen, or the current default is not among those chosen, e.g. "|7|"
                // sets default 7.
                if (defBranch == 0 | tIds.Length == 1 | Array.IndexOf(tIds, defBranch.ToString()) < 0)
                {
                    var updQuery = "update galmeliocrm_contacts set defaultbranchid=@DefaultBranchId where contactid=@ContactId";
                    var updParam = new System.Collections.Generic.List<Parameter>() { new Parameter("@DefaultBranchId", Convert.ToInt64(tIds[0])), new Parameter("@ContactId", Convert.ToInt64(userid)) };
                    await _dbContext.ExecuteAsync(this.GetConnectionAsync(request), updQuery, InstructionType.Text, updParam);
                }


                //now get last list of records, skip the branches already assigned
                cExp = Exp.Eq("userid", Convert.ToInt64(userid));
                // Reads the branch ids still assigned after the deletions, so that only ids not
                // yet stored get inserted below.
                sel = new Select().Columns("branchid").From("galmeliocrm_userbranches").Where(cExp);
                param = new System.Collections.Generic.List<Parameter>() { new Parameter("userid", Convert.ToInt64(userid)) };
                var ls = await this.GetDataTableAsync(selRequest, sel, param);
                var existed = JsonHelper.ToJson(ls);
                if (existed.Count > 0)
                {
                    // foreach keeps enumerating the array it started with, so rebuilding tIds
                    // inside the loop does not disturb the iteration; each match removes the first
                    // equal entry, e.g. stored 3 with submitted ["3","7"] leaves ["7"].
                    foreach (var c in tIds)
                    {
                        for (int l = 0; l < existed.Count; l++)
                        {
                            var bId = existed[l]["branchid"].ToString();
                            if (c == bId)
                            {
                                var index = Array.IndexOf(tIds, bId);
                                var tList = new System.Collections.Generic.List<string>(tIds);
                                tList.RemoveAt(index);
                                tIds = tList.ToArray();
                            }
                        }
                    }
                }

                if (tIds.Length != 0)
                {
                    foreach (var b in tIds)
                    {
                        if (b != "")
                        {
                            // Marks the row as a new entity with an identity key in
                            // galmeliocrm_userbranches, with Id 0 since the key is not known yet.
                            var eO = new EntityOptions
                            {
                                Id = 0,
                                IsIdentity = true,
                                IsNewEntity = true,
                                TableName = "galmeliocrm_userbranches",
                                PkColumn = "userbranchid",
                                IsExcludeFromAudit = false
                            };
                            // Declared dynamic, so the Add calls bind at run time to
                            // Dictionary.Add; the __Id and __IsNewEntity entries repeat the
                            // new-entity markers inside the data itself.
                            dynamic userbranchData = new System.Collections.Generic.Dictionary<string, object>();
                            userbranchData.Add("branchid", Convert.ToInt64(b));
                            userbranchData.Add("userid", Convert.ToInt64(userid));
                            userbranchData.Add("__Id", 0);
                            userbranchData.Add("__IsNewEntity", true);
                            userbranchData.Add("statusid", 0);
                            await BaseManager._repository.SaveAsync(request, eO, userbranchData);
                        }
                    }
                }
            }
            else
            {
                // Reached when no branch id was submitted; no rows are deleted, inserted or
                // updated in that case.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Please select atleast one Branch");
            }
            // Zeroes the branch and user fields on the returned form object as long values, once
            // the branch rows have been saved.
            if (((IDictionary<string, object>)obj).ContainsKey("branchid"))
            {
                ((IDictionary<string, object>)obj)["branchid"] = 0L;
            }
            if (((IDictionary<string, object>)obj).ContainsKey("userid"))
            {
                ((IDictionary<string, object>)obj)["userid"] = 0L;
            }
            FormActionResponse formActionResponse = new FormActionResponse();
            formActionResponse.Obj = ((IDictionary<string, Object>)obj) as ExpandoObject;
            // Passes the caller's default primary key through unchanged.
            formActionResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
                                        FormActionProviderObject providerObject)
        {
            // Interface entry point: takes the request object and default key from providerObject
            // and delegates to the private overload.
            return await ExecuteAsync(request, providerObject.RequestObject, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// Builds a new list on each read, containing only Actions.Customers.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps
        {
            get
            {
                return new List<Unibase.Platform.Keys.UniqueKey>()
                {
                  Actions.Customers
                };
            }
        }
    }
}
