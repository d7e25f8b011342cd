/*
 * Fills a branch form's contactid with a company id before the form is processed. When the
 * submitted companyid is "0", the company is looked up by exact name from companyid_companyname
 * and its CompanyId is used; otherwise the submitted id passes straight through. The public
 * ExecuteAsync unwraps the provider object and delegates to the private overload.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using System;

namespace Galmelio.CRM.Companies.ActionProviders
{
    public class BranchPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.BranchPreActionProvider";

        public string FormActionName => "Branch";

        public string Description => "Duplicate Branch Validation";
        public UniqueKey UniqueId => Actions.Branch;

        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, System.Dynamic.ExpandoObject obj, long defaultPKValue)
        {
            IDictionary<string, object> dictObj = obj;

            var srequest = SelectRequest.FromRequest(request);
            // The request object must hold a companyid key, or the dictionary indexer throws
            // KeyNotFoundException; companyid_companyname is likewise required when the id is "0".
            var companyId = dictObj["companyid"].ToString();

            if (companyId == "0")
            {
                var companyName = dictObj["companyid_companyname"].ToString();
                var expression = Exp.Eq(Company.Property.CompanyName.ToString(), companyName);
                srequest.Filter(expression);

                var info = await this.GetSingleAsync<Company>(srequest);

                // If no company matches, info.Result is null and companyId keeps its value.
                var id = info.Result?.CompanyId;

                // Example: companyid "0" with a name matching CompanyId 42 gives "42", which is
                // then written to contactid.
                companyId = id?.ToString() ?? companyId;
            }

            // The result goes to contactid, not companyid, so the submitted companyid value is
            // left as it was.
            dictObj["contactid"] = companyId;

            var Returnresponse = new FormActionResponse();

            Returnresponse.Obj = dictObj as System.Dynamic.ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.RequestObject, providerObject.DefaultPKValue);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Branch };
    }
}
