/*
 * Checks a branch change for a user before the form's update goes on. It finds the user-branch
 * link for the user's current default branch, and if that link exists it rewrites the submitted
 * form object to point at the link, with the new branch as the default. The async path reads the
 * ids from the request object's dictionary view, builds an AND filter and loads one UserBranch
 * through the base provider's GetSingleAsync. If no link is found, the action ends with an error
 * that names the old branch. Otherwise it returns the changed object and the incoming default key
 * value.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using Unibase.Core;
using System.Dynamic;
using Unibase.Data.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Galmelio.CRM.Contacts;
using Galmelio.CRM.Companies.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class UpdateBranchPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return GetType().AssemblyQualifiedName; }
        }

        public string FormActionName
        {
            get { return "Update Branch Settings"; }
        }

        public string Description
        {
            get { return "Update Branch Pre Action Provider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.UpdateBranchPreActionProvider; }
        }

        public int ActionType
        {
            get { return 1; }
        }
        /// <summary>
        /// The synchronous variant returns the incoming object as a success response without
        /// changing it.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, 
            object IdValue,
            ExpandoObject obj,
            List<DocParameter> docParametersList, 
            ref long defaultPKValue)
        {
            IDictionary<string, object> dictObj = obj;
            var newRequestObj = SelectRequest.FromRequest(request);
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("success", dictObj as ExpandoObject);

        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = obj;

            // Each of these keys must be present, and the first three must hold numeric text; a
            // missing key or a non-numeric value throws before any query runs.
            var userid = Convert.ToInt64(dictObj["userid"].ToString());
            var OLDBranch = Convert.ToInt64(dictObj["defaultbranchid"].ToString());
            var NEWBranch = Convert.ToInt64(dictObj["branchid"].ToString());
            var oldBranchname = dictObj["defaultbranchid_branchname"].ToString();
            // setting filter 
            var exp = Exp.Eq("branchid", OLDBranch);
            // The conditions are joined with &, so a row matches only when it belongs to this user
            // and to the old branch.
            exp = exp & Exp.Eq(UserBranch.Property.UserId.ToString(), userid);
            exp = exp & Exp.Eq(UserBranch.Property.BranchId.ToString(), OLDBranch);

            srequest.Filter(exp);
            var result = await GetSingleAsync<UserBranch>(srequest);
            if (result.Result != null)
            {
                // The same ExpandoObject is changed in place and then returned, so these values go
                // back to the caller; with an old branch 3 and a new branch 7, defaultbranchid
                // leaves as 7.
                dictObj["userbranchid"] = result.Result.UserBranchId;
                dictObj["contactid"] = userid;
                dictObj["defaultbranchid"] = NEWBranch;
                dictObj["userid"] = userid;
            }
            else
            {
                // Nothing in the object has been changed when this error is returned.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", oldBranchname + "  is Invalid.");
            }
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", Returnresponse);
        }
        /// <summary>
        /// Each read builds a new empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();
            }
        }
    }
}
