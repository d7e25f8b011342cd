/*
 * Runs after a contact form is saved and does three things in order. It adds a follower entry
 * whose record id and user id are both the saved key, refreshes the price-code rules for that
 * contact, and gives the contact a branch if it has none. The branch step runs only when the
 * company manager returns no branches for the contact. It picks a branch id by query, inserts a
 * galmeliocrm_userbranches row, then sets defaultbranchid on the galmeliocrm_contacts row. The
 * first failing step returns a 404 error response, and success returns the request object with the
 * saved key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Security.Principal;
using Galmelio.Transact.Automation.Managers;
using System.Data;
using Unibase.Platform.Apps.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class AlremexSystemsCustomerPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public override bool isOptional { get { return true; } }

        public string ControllerClass { get { return "Unibase.Platform.Providers.ActionProviders.AlremexSystemsCustomerPostActionProvider"; } }

        public string FormActionName { get { return "AlremexSystemsCustomerPostAction"; } }

        public string Description { get { return " "; } }

        public int ActionType => 2;

        public UniqueKey UniqueId => Actions.AlremexSystemsCustomerPostActionProvider;

        /// <summary>
        /// Returns a new empty list on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey> {  }; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Kept for the final response. Because of the `as` cast there, Obj is null when this
            // dictionary is not an ExpandoObject.
            IDictionary<string, object> dictObj = providerObject.RequestObject;
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            IFollowerManager _followerManager = DependencyConfig.Resolve<IFollowerManager>();
            Galmelio.CRM.Companies.Managers.ICompanyManager _companyManager = DependencyConfig.Resolve<Galmelio.CRM.Companies.Managers.ICompanyManager>();
            Follower followerObj = new Follower()
            {
                FollowerId = 0,
                FollowId = providerObject.DefaultPKValue,//record id 
                UserId = providerObject.DefaultPKValue//user id
            };
            // The result of adding the follower is not checked, so the run goes on whatever it
            // returns.
            await _followerManager.AddFollowerAsync(request, followerObj);

            IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            await _ruleManager.RefreshPriceCodeRuleByContactAndLobAsync(request, providerObject.DefaultPKValue, 0);
            var userBranchInfo = await _companyManager.GetUserBranchesAsync(sRequest, providerObject.DefaultPKValue);

            // Only a contact with no branch rows gets a default branch. A contact that already has
            // one skips straight to the success response.
            if (userBranchInfo.Result.Count == 0)
            {
                // Joins addresses to branches where contactaddressid equals branchid, sorts
                // ascending and keeps one row. For example, if ids 5 and 9 both match, branch 5 is
                // chosen.
                var selectQuery = new Select("galmeliocrm_contactaddress ca").
                    InnerJoin("galmeliocrm_branches b", Exp.EqColumns("ca.contactaddressid", "b.branchid")).
                    OrderBy("contactaddressid", true).Columns(new string[] { "contactaddressid" }).Top(1);
                var Dtl = await GetDataTableAsync(sRequest, selectQuery, selectQuery.GetParameters(SqlDialect.Default()));
                // An empty or missing result stops the action before anything is written.
                if (Dtl == null || Dtl.Rows.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "default branch info doesn't exists");
                }
                long branchId = Convert.ToInt64(Dtl.Rows[0]["contactaddressid"]);

                // Marks an insert into galmeliocrm_userbranches with an identity key, so Id stays
                // 0 and the key is produced on save.
                var opts = new EntityOptions()
                {
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = "galmeliocrm_userbranches",
                    PkColumn = "userbranchid",
                    IsExcludeFromAudit = false,
                    Id = 0,
                };
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("userid", providerObject.DefaultPKValue);
                parameters.Add("branchid", branchId);

                // The link row is written first, and the contact's default branch is only updated
                // if this insert does not report an error.
                var response1 = await _repository.SaveAsync(request, opts, parameters);
                if (response1.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response1.Message);
                }

                // Sets the chosen branch as the contact's default, matching on contactid equal to
                // the saved key.
                var updateQry = new Update("galmeliocrm_contacts")
                        .Value("defaultbranchid", branchId)
                        .Where(Exp.Eq("contactid", providerObject.DefaultPKValue));

                response1 = await _repository.ExecuteAsync(request, updateQry);
                if (response1.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response1.Message);
                }
            }
            // Echoes the submitted form data back together with the saved primary key.
            FormActionResponse returnObj = new FormActionResponse() { Obj = dictObj as ExpandoObject, PkValue = providerObject.DefaultPKValue };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("200", returnObj);
        }
    }
}
