/*
 * Runs after offer contacts are posted and tags customers automatically. It parses the included
 * contacts from the request and reads the offer's auto-assign tag. For each contact with an
 * organization id that has tag info, it asks the offer manager to save that tag for the customer.
 * It then returns the incoming request object and default primary key as a success response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Core.Helpers;
using Unibase.Platform.Forms.Providers;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Objects;
using Galmelio.Transact.Offers.Managers;

namespace Galmelio.Transact.Offers.ActionProviders
{
    /// <summary>
    /// Registered as a Post-verb form action under the Actions.OfferContactsPostActionProvider key,
    /// which is also the only entry in AppliedApps.
    /// </summary>
    public class OfferContactsPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Objects.Providers.ActionProviders.OfferContactsPostActionProvider"; }
        }

        public string FormActionName
        {
            get { return "OfferContacts PostActionProvider"; }
        }
        public string Description { get { return "OfferContacts PostActionProvider"; } }

        public UniqueKey UniqueId
        {
            get { return Actions.OfferContactsPostActionProvider; }
        }

        public int ActionType
        {
            get { return (int)Unibase.Platform.Objects.VerbValues.Post; }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.OfferContactsPostActionProvider };
            }
        }

        /// <summary>
        /// The response carries the provider object's request data and default key unchanged;
        /// tagging only has side effects through the manager.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic idvalue = providerObject.IdValue;
            var expandoObject = providerObject.RequestObject;
            List<DocParameter> docParamList = providerObject.DocParametersList;
            long pkValue = providerObject.DefaultPKValue;
			var OfferContactsManager = DependencyConfig.Resolve<IOfferManager>();
            var selectRequest = SelectRequest.FromRequest(request);
            var sqlCallText = "";
            var expandoObj = (IDictionary<string, dynamic>)expandoObject;
            // The posted form data sits under the "RequestObj" key, and its "includedcontacts"
            // entry holds the contacts as a JSON array string.
            var requestObj = expandoObj["RequestObj"];
            var dictionaryObject = requestObj as IDictionary<string, object>;
            var includedContacts = dictionaryObject["includedcontacts"].ToString();
            // An empty array skips all tagging and goes straight to the success response.
            var phones = JsonHelper.DeserializeJson<List<ExpandoObject>>(includedContacts);
            if (phones.Count > 0)
            {
                var expandoTagObj = (IDictionary<string, dynamic>)phones[0];
                // The offer id comes from the first contact only, so every contact in the batch is
                // tagged with that one offer's tag.
                var offerid = Convert.ToInt64(expandoTagObj["offerid"].ToString());
                var sqlTagText = "select " + @" autoassigntag" + " from " + "galmeliotransact_offers where offerid=" + offerid;
                var taggedSelect = new Select().FromQuery(sqlTagText).AllColumns();
                var taggedTask = await GetDataTableAsync(selectRequest, taggedSelect, null);
                // Reads the first row of the lookup; a value of 0 means the offer has no
                // auto-assign tag, and the loop is skipped.
                long dbvalue = Convert.ToInt64(taggedTask.Rows[0]["autoassigntag"]);
                if (dbvalue != 0)
                {
                    for (int i = 0; i < phones.Count; i++)
                    {
                        var expandoObj1 = (IDictionary<string, dynamic>)phones[i];
                        // Contacts without an "organizationid" entry are passed over.
                        if (expandoObj1.ContainsKey("organizationid"))
                        {
                            var segmentval = Convert.ToInt64(expandoObj1["organizationid"].ToString());
                            var task = await OfferContactsManager.GetTagInfoAsync(selectRequest, segmentval);
                            // The manager's result is turned back into JSON text and parsed into a
                            // list of row dictionaries describing the organization's tags.
                            var res = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(task.Result.ToString());
                            // An empty list means the organization has no tag info, so nothing is
                            // saved for that contact.
                            if (res.Count > 0)
                            {
                                if (res.Count > 0 && dbvalue != 0)
                                { 
                                    // Saves the offer's tag value for this organization, passing
                                    // along the tag rows just read.
                                    var taskStatus = await OfferContactsManager.SaveAutoassaigntagtocustomerAsync(request, dbvalue, segmentval, res);
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "customer have no segment tag or autoassaign  tag not updated in offers");

                                }
                            }
                        }
                    }
                }              
            }

            // The response is built the same way whether any tags were saved or not.
            var formActionResponse = new FormActionResponse();
            formActionResponse.Obj = expandoObj as ExpandoObject;
            formActionResponse.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);
           
        }
    }
}
