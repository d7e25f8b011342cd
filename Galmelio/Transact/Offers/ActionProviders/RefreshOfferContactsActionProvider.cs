/*
 * Refreshes the contacts of one offer and, when the offer's group has the "Tab Scheme" incentive
 * type, also runs the manager's tab scheme data step. ExecuteAsync reads the offer id and the
 * included and excluded tag strings from the nested request object, passes them to the resolved
 * IOfferManager, then goes from offer to offer group to decide whether the extra step runs. A
 * non-OK manager response stops the run and returns error code "1". On success the incoming
 * request object is returned with the default primary key value.
 */
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using System.Dynamic;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class RefreshOfferContactsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Objects.Providers.ActionProviders.RefreshOfferContactsActionProvider"; }
        }

        public string FormActionName
        {
            get { return "RefreshOfferContacts"; }
        }

        public string Description
        {
            get { return "RefreshOfferContacts ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.RefreshOfferContacts; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey> { Actions.RefreshOfferContacts }; }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);

            IDictionary<string, dynamic> dictObj = obj;
            List<DocParameter> docParameters = dictObj["DocParameters"];

            // "RequestObj" must be in the request dictionary. Its fields are read through the
            // ExpandoObject's dictionary view, so a missing key throws instead of returning null.
            ExpandoObject obj1 = dictObj["RequestObj"];
            var req = obj1 as IDictionary<string, object>;

            // Each key must exist with a non-null value, or the indexer or ToString throws.
            // Convert.ToInt64 turns "42" into 42 and throws on text that is not a number.
            string data = req["offerid"].ToString();
            long offerid = Convert.ToInt64(data);
            string IncludedTags = req["includedtags"].ToString();
            string ExcludedTags = req["excludedtags"].ToString();

            var offerManager = DependencyConfig.Resolve<IOfferManager>();

            // The refresh runs before any lookup and is not undone. An error returned after this
            // point still leaves the contacts refreshed.
            var response = await offerManager.RefreshContactsAsync(request, offerid, IncludedTags, ExcludedTags);
            if (response.Status != ResponseStatus.OK)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", response.Message);

            SelectResponse<Offer> Offergroup = await offerManager.GetOfferGroupByOfferIdAsync(srequest, offerid);

            long offergroupid = Offergroup.Result.OfferGroupId;

            SelectResponse<OfferGroup> offergroupresult = await offerManager.GetOfferGroupAsync(srequest, offergroupid);

            string incentivename = offergroupresult.Result.IncentiveTypeName;

            //check for incentivetype of offergroup
            if (incentivename == "Tab Scheme")
            {
            ActionResponse tabscheme = await offerManager.TabSchemeDataAsync(request, offerid);
            if (tabscheme.Status != ResponseStatus.OK)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", tabscheme.Message);
            }

            // The success message is taken from the refresh response, not from the tab scheme
            // call.
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse(response.Message, returnresponse);
        }

    }
}
