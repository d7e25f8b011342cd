/*
 * Toggles the enabled state of one or more offer plans named in the submitted form, as a form
 * action. ExecuteAsync reads a '|'-separated list of plan ids from the "planid" field and loads
 * each plan through the resolved IOfferManager. A plan whose StatusId is 2 is set to Enabled, and
 * any other loaded plan is set to Disabled. Plans are handled one at a time, in list order.
 */
using Galmelio.Transact.Offers.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class PlanStatusChangePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.PlanStatusChangePreActionProvider";

        public string FormActionName => nameof(PlanStatusChangePreActionProvider);
        public string Description => nameof(PlanStatusChangePreActionProvider);

        public UniqueKey UniqueId => Actions.PlanStatusChangePreActionProvider;
        public int ActionType => 1;
        /// <summary>
        /// Each read builds a new list holding only this provider's own key.
        /// </summary>
        public List<UniqueKey> AppliedApps => new()
        {
            Actions.PlanStatusChangePreActionProvider
        };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var rowId = providerObject.IdValue;
            
            var reqObj = providerObject.RequestObject;
            var docs = providerObject.DocParametersList;

            var defaultId = providerObject.DefaultPKValue;
            var offMngr = DependencyConfig.Resolve<IOfferManager>();
            var selReq = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> reqDict = reqObj;

            // Without a "planid" field no plan is touched, but the same success response is still
            // returned.
            if (reqDict.ContainsKey("planid"))
            {
                var plan = reqDict["planid"].ToString();
                // Empty segments from leading, trailing or doubled separators are skipped below,
                // so "5||7|" processes ids 5 and then 7.
                var spl = plan.Split('|');
                foreach (dynamic pl in spl)
                {
                    if (pl != "")
                    {
                        // A non-numeric segment makes Convert.ToInt64 throw, which ends the loop
                        // and leaves later ids unprocessed.
                        var plid = Convert.ToInt64(pl);
                        var plObj = await offMngr.GetPlanAsync(selReq, plid);                      

                        // Ids whose plan lookup returns no result are skipped silently.
                        if (plObj.Result != null)
                        {
                            if (plObj.Result.StatusId == 2)
                            {
                                RowStatus status = RowStatus.Enabled;

                                await offMngr.ChangeOfferPlanStatusAsync(request, plid, status);
                            }
                            else
                            {
                                RowStatus status = RowStatus.Disabled;

                                await offMngr.ChangeOfferPlanStatusAsync(request, plid, status);
                            }
                        }
                    }                    
                }
               
            }

            // The response carries the form's default key value, not any plan id.
            var res = new FormActionResponse()
            {
                Obj = null,
                PkValue = defaultId
                
            };

            // Success is reported whatever number of plans actually changed.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Plan Status Changed Successfully", res);
        }
    }
}
