/*
 * Prepares a customer form's tag data before it is saved. It finds the organization by global CIN
 * or by CIN. When the form's contactid is "0", it sets contactid to that organization's id and
 * collects the organization's existing tags as names and short codes. These existing names are put
 * in front of the names from the submitted tag groups. The combined string is written into the
 * first group of the TagControl JSON, and the changed form object is returned with the default
 * primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class CustomerTagsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "Customer Tags";
        public string Description => "Update Customer Tags";
        public UniqueKey UniqueId => Actions.CustomerTags;
        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, dynamic IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // The indexer is used for "globalcin" and "cin", so both keys must exist in the form
            // object; it throws if either is missing.
            var objdict = obj as IDictionary<string, dynamic>;
            var selectRequest = SelectRequest.FromRequest(request);
            var globalCIN = objdict["globalcin"].ToString();
            var CIN = objdict["cin"].ToString();

            var contactManager = DependencyConfig.Resolve<IContactManager>();
            var tagManager = DependencyConfig.Resolve<ITagManager>();
            var tagsResponse = await tagManager.GetTagsAsync(selectRequest);

            var organizationResponse = new SelectResponse<Organization>();

            // If both identifiers are set, the global CIN is used, so this branch gives the same
            // result as the next one. If both are "" or "0", organizationResponse stays a new,
            // unfilled response.
            if ((globalCIN != "" && globalCIN != "0") && (CIN != "" && CIN != "0"))
            {
                organizationResponse = await contactManager.GetOrganizationByGlobalCINAsync(selectRequest, globalCIN);
            }
            else if (globalCIN != "" && globalCIN != "0")
            {
                organizationResponse = await contactManager.GetOrganizationByGlobalCINAsync(selectRequest, globalCIN);
            }
            else if (CIN != "" && CIN != "0")
            {
                organizationResponse = await contactManager.GetOrganizationByCINAsync(selectRequest, CIN);
            }

            string TagNames = "";

            if (objdict.ContainsKey("TagControl"))
            {
                // Only a form whose contactid is "0" is linked to the found organization and gets
                // that organization's existing tags.
                if (objdict.ContainsKey("contactid") && objdict["contactid"].ToString() == "0")
                {
                    if (organizationResponse.Result != null)
                    {
                        objdict["contactid"] = organizationResponse.Result.OrganizationId;
                        var tagItemsResponse = await tagManager.GetTagItemsByRefIdAsync(selectRequest, organizationResponse.Result.OrganizationId);

                        // Each tag item is matched to the full tag list by TagId, and items with
                        // no matching tag are skipped. A tag "VIP" with short code "V" adds
                        // "VIP-V|".
                        foreach (var item in tagItemsResponse.Result)
                        {
                            var getTag = tagsResponse.Result.Find(x => x.TagId == item.TagId);
                            if (getTag == null)
                                continue;
                            TagNames += getTag.TagName + "-" + getTag.ShortCode + "|";
                        }
                    }
                }

                // The value stays "[]" when the submitted JSON is exactly "[]".
                string result = "[]";

                var json = objdict["TagControl"].ToString();

                if (json != "[]")
                {
                    // The JSON is read twice: as typed groups to collect each group's TagNames,
                    // and as dictionaries so the first group can be written back with its other
                    // fields kept.
                    var tagObject = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<GroupWiseTag>>(json);
                    List<Dictionary<string, dynamic>> tagObjects = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Dictionary<string, dynamic>>>(json);
                    foreach (var a in tagObject)
                    {
                        TagNames += a.TagNames;
                    }
                    // Only the first group is kept in the output. For example, existing "VIP-V|"
                    // plus groups with "A-1|" and "B-2|" gives "VIP-V|A-1|B-2|".
                    tagObjects[0]["TagNames"] = TagNames;
                    string tagGroupJson = System.Text.Json.JsonSerializer.Serialize(tagObjects[0]);
                    result = "[" + tagGroupJson + "]";
                }

                objdict["TagControl"] = result;
            }

            var actionResult = new FormActionResponse
            {
                Obj = objdict as ExpandoObject,
                PkValue = defaultPKValue
            };

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", actionResult);
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Public entry point; it unpacks the provider object into the private overload.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
        /// <summary>
        /// The action applies to the Customers app.
        /// </summary>
        public List<UniqueKey> AppliedApps => new()
        {
            Actions.Customers
        };
    }
}
