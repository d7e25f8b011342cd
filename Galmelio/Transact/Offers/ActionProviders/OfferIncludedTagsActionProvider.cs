/*
 * Blocks a form action when the offer named in the request already has included tags, and
 * otherwise lets it through unchanged. The offer id is read from the "offerid" entry of the
 * request's RequestObj and passed to the offer manager. When the manager returns true, the action
 * gets error code "1". Otherwise it succeeds and hands back the request object with the default
 * primary key.
 */
using Galmelio.Transact.Offers.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class OfferIncludedTagsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.OfferIncludedTagsActionProvider";

        public string FormActionName => "OfferIncludedTagsActionProvider";

        public string Description => "Offer Included Tags Action Provider";

        public UniqueKey UniqueId => Actions.OfferIncludedTagsActionProvider;

        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.OfferIncludedTagsActionProvider };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = obj;
            IDictionary<string, object> req = (ExpandoObject)dictObj["RequestObj"];
            // The offerid value is turned into a string and read back as a string, so 15 becomes
            // "15". A missing "offerid" key or a null value throws here, before any lookup.
            string data = Convert.ChangeType(req["offerid"].ToString(), typeof(Object)).ToString();
            long offerid = Convert.ToInt64(data);
            IOfferManager offerManager = DependencyConfig.Resolve<IOfferManager>();
            var errorstatus = await offerManager.GetOfferIncludedTagsAsync(srequest, offerid);
            // A true result means the offer already has included tags, so the action is refused.
            if (errorstatus)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Offer Contact tags Already Added");
            }
            // Nothing is changed on success. The original request object and DefaultPKValue are
            // returned as they came in.
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }
    }
}
