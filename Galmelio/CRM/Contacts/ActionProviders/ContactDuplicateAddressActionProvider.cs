/*
 * Checks a contact address form before it is saved and rejects it when the same contact already
 * has an address with the same name. The public ExecuteAsync unpacks the provider object into the
 * private overload. That overload reads addressname, contactaddressid and contactid from the
 * submitted expando, adds conditions to the request's own filter, and fetches any matching rows as
 * JSON. A contactaddressid of "0" marks a new address, so any match fails. Otherwise the row being
 * edited is left out, so saving an address under its own unchanged name still passes.
 */
using Galmelio.CRM.Places.Infos;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class ContactDuplicateAddressActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Uses the runtime type, so a subclass reports its own assembly-qualified name rather than
        /// this class's.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "Dupliacte Address";
        public string Description => "Duplicate Address Validation";
        public UniqueKey UniqueId => Actions.Address_Duplicate;
        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            object IdValue,
            ExpandoObject obj,
            List<DocParameter> docParametersList,
            long defaultPKValue)
        {
            // Viewing the expando as a dictionary allows lookup by field name; a missing key
            // throws KeyNotFoundException, and a null value makes ToString throw.
            IDictionary<string, object> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);
            string AddressName = dictObj["addressname"].ToString();
            string AddressId = dictObj["contactaddressid"].ToString();
            // This is a text comparison, so only the exact string "0" selects the new-address
            // branch.
            if (AddressId == "0")
            {
                long ContactId = Convert.ToInt64(dictObj["contactid"].ToString());

                Select select = new Select()
                    .Columns("lower(addressname) as addressname", "contactaddressid", "contactid")
                    .From("galmeliocrm_contactaddress");
                // The new conditions are ANDed onto whatever filter the incoming request already
                // carries, so that filter also narrows the duplicate search.
                Exp exp = srequest.Filter();
                // The submitted name is lowercased before the comparison, so "Home" is compared as
                // "home"; the select projects lower(addressname) under the same column name.
                exp &= Exp.Eq(Address.Property.AddressName.ToString(), AddressName.ToLower());
                exp &= Exp.Eq(Address.Property.ContactId.ToString(), ContactId);
                srequest.Filter(exp);
                var options = new SelectOptions
                {
                    Query = select.ToString(),
                    DefaultSort = "contactaddressid",
                };
                // Only the row count is read afterwards, so this ordering does not change the
                // outcome.
                srequest.SortBy(new SortList
                {
                        new Sort("contactaddressid", SortOrder.Asc)
                    });
                var data = await GetJsonAsync(srequest, "", options);

                var result = new List<Dictionary<string, object>>();
                // A null or empty payload leaves result as an empty list, which counts as no
                // duplicate.
                if (!string.IsNullOrEmpty(data.Result.Data))
                {
                    result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
                }
                if (result.Count > 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "AddressName Already Exists");
                }
            }
            else
            {
                long ContactId = Convert.ToInt64(dictObj["contactid"].ToString());

                Select select = new Select()
                    .Columns("lower(addressname) as addressname", "contactaddressid", "contactid")
                    .From("galmeliocrm_contactaddress");
                Exp exp = srequest.Filter();
                exp &= Exp.Eq(Address.Property.AddressName.ToString(), AddressName.ToLower());
                exp &= Exp.Eq(Address.Property.ContactId.ToString(), ContactId);
                // This excludes the row being edited: editing address 42 named "home" for contact
                // 7 only matches other rows of contact 7 named "home" whose id is not 42.
                exp &= !Exp.Eq(Address.Property.ContactAddressId.ToString(), Convert.ToInt64(AddressId));
                srequest.Filter(exp);
                var options = new SelectOptions
                {
                    Query = select.ToString(),
                    DefaultSort = "contactaddressid",
                };
                srequest.SortBy(new SortList
                {
                        new Sort("contactaddressid", SortOrder.Asc)
                    });
                var data = await GetJsonAsync(srequest, "", options);

                var result = new List<Dictionary<string, object>>();
                if (!string.IsNullOrEmpty(data.Result.Data))
                {
                    result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
                }
                if (result.Count > 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "AddressName Already Exist");
                }
            }
            // On success the submitted object is passed back together with the default primary key
            // value.
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        /// <summary>
        /// The interface entry point forwards every field of the provider object to the private
        /// overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
            FormActionProviderObject providerObject)
            => await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
            Actions.Address_Duplicate
        };
    }
}
