/*
 * Deactivates a plan after a form posts. It takes the plan id from the submitted document
 * parameters and checks through the offer manager that the plan exists. It then sets the plan's
 * StatusId to 2 and sends the request object back to the form with the default primary key. A
 * success response is returned whether or not a plan was found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Offers.ActionProviders
{
    public class PlanDeactivatePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.PlanDeactivatePostActionProvider";

        public string FormActionName => "PlanDeactivatePostActionProvider";

        public string Description => "Plan De-activate PostActionProvider";
        public UniqueKey UniqueId => Actions.PlanDeactivate;
        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
           Actions.PlanDeactivate,
        };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var sRequest = SelectRequest.FromRequest(request);

            var offermanager = DependencyConfig.Resolve<IOfferManager>();
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            IDictionary<string, object> dictObj = obj;
            // The dynamic request object must carry a DocParameters list. Its entry with DocType
            // galmeliotransact_plans supplies planid, which Convert.ToInt64 accepts as either a
            // string or a number. If no entry matches, Find returns null and the indexer throws.
            List<DocParameter> docParameters = obj.DocParameters;
            DocParameter planinfo = docParameters.Find(x => x.DocType == "galmeliotransact_plans");
            long planId = Convert.ToInt64(planinfo.Parameters["planid"]);

            var res = await offermanager.GetPlanAsync(sRequest, planId);
            Plan Plandata = res.Result;
            var Statusid = 2;
            // The update runs only when the plan lookup returns data, so an unknown id changes
            // nothing and still reaches the success response.
            if (Plandata != null)
            {
                Update sql = new Update("GalmelioTransact_Plans").Value("StatusId", Statusid).Where(Exp.Eq("PlanId", planId));
                // The Update object goes to the shared repository together with the request,
                // instead of being turned into SQL text and parameters by hand.
                await Unibase.Platform.Managers.BaseManager._repository.ExecuteScalarAsync(request, sql);
            }
            var returnresponse = new FormActionResponse();
            // The as cast leaves Obj null when the request object is not an ExpandoObject. PkValue
            // comes from the provider object, not from planId.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }
    }
}
