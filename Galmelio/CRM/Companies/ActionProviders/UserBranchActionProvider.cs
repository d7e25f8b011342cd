/*
 * Handles a form action for a branch record inside one request transaction. The branch id and its
 * new-entity flag come from the branch entry in the request's DocParameters. When that branch is
 * new and is the only row in the branches table, every contact whose id matches an employee id
 * gets it as default branch. When the branch is new and the caller is an admin, a user-branch row
 * linking the caller to the branch is inserted. The public ExecuteAsync unwraps the provider
 * object and delegates to the private overload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Data.Expressions;
namespace Galmelio.CRM.Companies.ActionProviders 
{ 
    public class UserBranchActionProvider : BaseFormActionProvider, IFormActionProvider
    { 
        #region "Plugin Properties & Methods" 

        public string ControllerClass => "Unibase.CRM.Providers.ActionProviders.UserBranchActionProvider";

        public string FormActionName => "User Branch";

        public string Description => "User Branch ActionProvider";

         
        public UniqueKey UniqueId => Actions.UserBranch;
     
        public int ActionType => 2;
     
        private readonly string tbl_galmeliocrm_branches = "galmeliocrm_branches";
        private readonly string branchid = "branchid";
        private readonly string tbl_galmeliocrm_employees = "galmeliocrm_employees";
        private readonly string employeeid = "employeeid";
        private readonly string tbl_galmeliocrm_contacts = "galmeliocrm_contacts";
        private readonly string defaultbranchid = "defaultbranchid";
        private readonly string contactid = "contactid";
        private readonly string tbl_galmeliocrm_userbranches = "galmeliocrm_userbranches";
        private readonly string userbranchid = "userbranchid";
        /// <summary>
        /// Expects obj to hold a "DocParameters" list containing an entry whose DocType is the
        /// branches table name, with "branchid" and "__IsNewEntity" parameters.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, System.Dynamic.ExpandoObject obj, long defaultPKValue)
        {

            // The commit at the end runs only when this transaction was started here, so a
            // transaction opened by an outer caller is left for that caller to commit.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var srequest = SelectRequest.FromRequest(request);
                IDictionary<string, dynamic> dictobj = obj;

                List<DocParameter> docParameters = dictobj["DocParameters"];
                var branchinfo = docParameters.Find(x => x.DocType == tbl_galmeliocrm_branches);
                var branchId = Convert.ToInt64(((IDictionary<string, object>)branchinfo.Parameters)[branchid]);
                var branchEntity = Convert.ToBoolean(((IDictionary<string, object>)branchinfo.Parameters)["__IsNewEntity"]);
                // No filter is applied, so the row count is the total number of branches in the
                // table.
                var select = new Select().AllColumns()
                .From(tbl_galmeliocrm_branches);
                List<Parameter> param = new List<Parameter>();

                var dt = await GetDataTableAsync(srequest, select, param);
                // Both conditions must hold: saving the first branch gives a count of 1 and runs
                // the update, while a second new branch gives 2 and skips it.
                if (dt.Rows.Count == 1 & branchEntity)
                {
                    // Subquery of all employee ids, used to select contacts whose contactid equals
                    // an employee id.
                    var employees = new Select(tbl_galmeliocrm_employees)
                    .Columns(employeeid);
                    var update = new Update(tbl_galmeliocrm_contacts);
                    var contactParameter = new Dictionary<string, object>
                    {
                        { defaultbranchid, branchId }
                    };
                    update.Values(contactParameter)
                    .Where(Exp.In(contactid, employees));
                    ActionResponse response = await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, update);
                }
                if (branchEntity && request.Identity.IsAdmin)
                {
                    // Describes an insert into the user-branches table with an identity key; Id 0
                    // and "__Id" 0 mark a record that does not exist yet.
                    EntityOptions options = new EntityOptions();
                    options.IsNewEntity = true;
                    options.IsIdentity = true;
                    options.PkColumn = userbranchid;
                    options.Id = 0;
                    options.TableName = tbl_galmeliocrm_userbranches;
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("__IsNewEntity", true);
                    dic.Add("__Id", 0);
                    var status = 1;
                    dic.Add("statusid", status);
                    dic.Add("branchid", branchId);
                    // The row links the branch to the user making the request.
                    dic.Add("userid", request.Identity.UserId);
                    var result = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, options, dic);
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                // The request object is returned as received, together with the caller's default
                // primary key value.
                FormActionResponse Returnresponse = new FormActionResponse();
                Returnresponse.Obj = dictobj as System.Dynamic.ExpandoObject;
                Returnresponse.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
            }
        }


        /// <summary>
        /// Passes the request object and the default primary key from the provider object to the
        /// private overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.RequestObject, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// Returns a new empty list on every access.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        #endregion
    }
}
