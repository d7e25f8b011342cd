/*
 * Checks a form request before an offer action goes ahead. It reads "offerid" from the request
 * object and parses it to a long. If the id is nonzero, it asks IOfferManager whether that offer
 * already has included tags, and if so it rejects the action with an error. Otherwise it returns a
 * success response that carries the request object and the default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.Transact.Offers.Managers;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class OfferPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.OfferPreActionProvider";

        public string FormActionName => "OfferPreActionProvider";

        public string Description => "Offer PreActionProvider";

        public UniqueKey UniqueId => Actions.OfferPreActionProvider;

        public int ActionType => 1;
        public List<UniqueKey> AppliedApps => new() { Actions.OfferPreActionProvider };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic _Id = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<DocParameter> list = providerObject.DocParametersList;
            long _idValue = providerObject.DefaultPKValue;
            IOfferManager offerManager = DependencyConfig.Resolve<IOfferManager>();
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            // The request object is an ExpandoObject; when the form sends none it is null
            // here and the key lookup below throws.
            IDictionary<string, object> objectlist = obj;
            // A request without an "offerid" key skips the tag check and falls through to the
            // success response.
            if (objectlist.ContainsKey("offerid"))
            {

                  // The value is turned into text and then parsed, so a boxed number and a numeric
                  // string both work; text that is not a whole number makes Convert.ToInt64 throw
                  // a FormatException.
                  var x =  ((dynamic)objectlist["offerid"]).ToString();
                    var offerid = Convert.ToInt64(x);
                    // An id of 0 skips the lookup, so only a nonzero id can block the action.
                    if (offerid != 0)
                    {
                        var isOfferIncludedTags = await offerManager.GetOfferIncludedTagsAsync(sRequest, offerid, false);
                        if (isOfferIncludedTags)
                        {
                          // Returning here ends the action with error code "1" and no
                          // FormActionResponse.
                          return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Tags Already exist");
                        }
                }

            }

            FormActionResponse response = new();
            // The incoming request object is passed back unchanged; the `as` cast yields null if
            // it is not an ExpandoObject.
            response.Obj = objectlist as ExpandoObject;
            // PkValue comes from the provider's DefaultPKValue, not from the offerid read above.
            response.PkValue = _idValue;


            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response); ;
        }
    }
}
