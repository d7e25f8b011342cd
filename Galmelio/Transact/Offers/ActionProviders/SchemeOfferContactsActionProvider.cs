/*
 * Handles a form "set" action for one offer contact by comparing submitted targets with the stored
 * record. The three target fields come from the request object, and the stored contact is loaded
 * by its offer contact id. If any actual, salesperson or customer target differs, the update
 * counter is incremented and each reduction is added to its running reduced total. These results
 * are written back into the same request object, which then becomes the response payload.
 */
using Galmelio.Transact.Offers.Managers;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System.Dynamic;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class SchemeOfferContactsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.SchemeOfferContactsActionProvider";
        public string FormActionName => "SchemeOfferContacts";
        public string Description => "SchemeOfferContacts ActionProvider";

        /// <summary>
        /// The action key is both this provider's id and its only applied app.
        /// </summary>
        public UniqueKey UniqueId => Actions.SchemeOfferContacts;
        public int ActionType => (int)RecordActionType.Set;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.SchemeOfferContacts };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var requestObj = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            var defaultPkValue = providerObject.DefaultPKValue;
            var selectRequest = SelectRequest.FromRequest(request);
            var offerManager = DependencyConfig.Resolve<IOfferManager>();

            // This is a view of the request object itself, so the keys set below change what the
            // caller passed in.
            IDictionary<string, dynamic> dataObj = requestObj;
            // Each lookup needs the key to be present with a non-null value, and Convert fails on
            // text that is not numeric.
            var offerid = dataObj["offerid"].ToString();
            var offercontactid = dataObj["offercontactid"].ToString();
            var offerContactId = Convert.ToInt64(offercontactid);
            var actualtargetValue = dataObj["actualtarget"].ToString();
            var actualtarget = Convert.ToDecimal(actualtargetValue);
            var salespersontargetValue = dataObj["salespersontarget"].ToString();
            var salespersontarget = Convert.ToDecimal(salespersontargetValue);
            var customertargetValue = dataObj["customertarget"].ToString();
            var customertarget = Convert.ToDecimal(customertargetValue);

            var result = await offerManager.GetOfferContactAsync(selectRequest, offerContactId);
            // If no contact is found, the request object is returned without counter or reduced
            // fields.
            if (result != null && result.Result != null)
            {
                var existingactualtarget = result.Result.actualtarget;
                var existingsalespersontarget = result.Result.salespersontarget;
                var existingcustomertarget = result.Result.customertarget;
                var reducedactualtarget = result.Result.reducedactualtarget;
                var reducedsalespersontarget = result.Result.reducedsalespersontarget;
                var reducedcustomertarget = result.Result.reducedcustomertarget;
                var existingupdatecount = result.Result.targetupdatecount;
                int targetupdatecount = Convert.ToInt32(existingupdatecount);
                // Unchanged targets still write back the stored counter and reduced totals.
                if ((existingactualtarget != actualtarget)
                    || (existingsalespersontarget != salespersontarget)
                    || (existingcustomertarget != customertarget))
                {
                    targetupdatecount = Convert.ToInt32(existingupdatecount + 1);
                    // The reduction grows when a target is lowered and shrinks when it is raised;
                    // for example, stored 100, new 80 and reduced 5 gives 25, while new 120 gives
                    // -15.
                    reducedactualtarget += existingactualtarget - actualtarget;
                    reducedsalespersontarget += existingsalespersontarget - salespersontarget;
                    reducedcustomertarget += existingcustomertarget - customertarget;
                }
                dataObj["targetupdatecount"] = targetupdatecount;
                dataObj["reducedcustomertarget"] = reducedcustomertarget;
                dataObj["reducedactualtarget"] = reducedactualtarget;
                dataObj["reducedsalespersontarget"] = reducedsalespersontarget;
            }
            var response = new FormActionResponse();
            // The cast yields null if the request object is not an ExpandoObject.
            response.Obj = dataObj as ExpandoObject;
            response.PkValue = defaultPkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response!);
        }
    }
}
