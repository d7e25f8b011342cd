/*
 * Checks a form's list of included offer contacts before saving, and rejects the submission if any
 * listed organization already has a contact record for its offer. The "includedcontacts" value is
 * parsed from JSON into dynamic records, and the offer manager looks up each record that carries
 * an organization id. A single match gives an error response; otherwise the request object comes
 * back as a success.
 */
using System.Dynamic;
using Galmelio.Transact.Offers.Managers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class OfferContactsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.OfferContactsPreActionProvider";

        public string FormActionName => "OfferContacts PreActionProvider";

        public string Description => "OfferContacts PreActionProvider";

        public UniqueKey UniqueId => Actions.OfferContactsPreActionProvider;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new() { Actions.OfferContactsPreActionProvider };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var pkValue = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParamaters = providerObject.DocParametersList;
            var defaultpkvalue = providerObject.DefaultPKValue;

            var manager = DependencyConfig.Resolve<IOfferManager>();
            var selectRequest = SelectRequest.FromRequest(request);
            string IncludedContactsvalues = "";
            IDictionary<string, dynamic> resultobject = requestObject;


            // The entry is read as a string and parsed as a JSON array, so each element becomes an
            // ExpandoObject whose fields are read by key.
            List<ExpandoObject> Includedcontacts = (List<ExpandoObject>)JsonHelper.DeserializeJson(resultobject["includedcontacts"].ToString(), typeof(List<ExpandoObject>));
            for (int i = 0; i < Includedcontacts.Count; i++)
            {
                IDictionary<string, dynamic> singleobject = Includedcontacts[i];
                // Records without "organizationid" are skipped, but any record with it must also
                // carry "offerid", because both are converted from their string form to 64-bit
                // integers.
                if (singleobject.ContainsKey("organizationid"))
                {
                    var orgid = Convert.ToInt64(singleobject["organizationid"].ToString());
                    var offerid = Convert.ToInt64(singleobject["offerid"].ToString());
                    var result = await manager.GetOfferContactAsync(selectRequest, orgid, offerid);
                    if (result.Result != null)
                    {
                        // Only the last matching organization id is kept, and the value only
                        // serves as a flag that a duplicate exists.
                        IncludedContactsvalues = orgid.ToString();
                    }
                }
               
            }
            if (IncludedContactsvalues != "")
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Offer Contact Already Added");
            }
            else
            {
                FormActionResponse response = new FormActionResponse();

                // The request object is returned unchanged, and the default primary key, not
                // IdValue, becomes the response key.
                response.Obj = resultobject as ExpandoObject;
                response.PkValue = defaultpkvalue;

                return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
            }
        }

    }
}
