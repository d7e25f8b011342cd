/*
 * Tags an organization with the current user's first tag group and creates a default address for
 * it in the city named in the saved request. The public ExecuteAsync unpacks the provider object
 * and passes it to the private overload. That overload reads "RequestObj" from the expando,
 * resolves the form, tag and city managers, and loads the address form, the tag groups and the
 * city. It returns error code "1" as soon as any lookup or save fails. Tagging runs before the
 * address save, so a failed address save returns an error after the tag has already been saved.
 */
using Galmelio.CRM.Places.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Dependency = Unibase.Dependency.DependencyConfig;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class OrganizationAddressActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // Identifies the provider by its assembly-qualified type name, so moving or
                // renaming the class changes this value.
                return GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "OrganizationAddress";
            }
        }

        public string Description
        {
            get
            {
                return "Organization Address ActionProvider";
            }
        }

        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get
            {
                return Actions.OrganizationAddress;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// The incoming defaultPKValue is overwritten with the organization id before it is used,
        /// so its value never reaches the response.
        /// </summary>
        async private Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var requestObj = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> result = obj;
            // Both the "DocParameters" and "RequestObj" keys must exist in the expando, because
            // the dictionary indexer throws KeyNotFoundException when a key is missing.
            List<DocParameter> docPara = result["DocParameters"];
            IDictionary<string, dynamic> saveObj = result["RequestObj"] as IDictionary<string, dynamic>;
            // Ids are parsed from ToString, so a value of "42" or 42 both give 42. A null value
            // throws, and non-numeric text throws FormatException.
            var orgId = Convert.ToInt64(saveObj["organizationid"].ToString());
            var cityId = Convert.ToInt64(saveObj["supcityid"].ToString());
            IFormManager formManager = Dependency.Resolve<IFormManager>();
            ITagManager tagManagerr = Dependency.Resolve<ITagManager>();
            ICityManager _cityManager = Dependency.Resolve<ICityManager>();

            string formName = "Galmelio_Platform_Customers_Create_CreateAddress";
            var formResponse = await formManager.GetFormAsync(requestObj, formName);
            var tagGroupResponse = await tagManagerr.GetTagGroupsByCurrentUserAsync(requestObj, "");
            var cityInfo = await _cityManager.GetCityByIdAsync(requestObj, cityId);
            // All three lookups finish before any check runs, and the tag group check comes first,
            // so its message wins when several lookups fail.
            if (tagGroupResponse.Result == null || tagGroupResponse.Result.Count == 0)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Tag Group Not Found");
            if (formResponse.Result == null)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Create Address Form Not Found");
            if (cityInfo.Result == null)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City Not Found");

            if (tagGroupResponse.Result != null && tagGroupResponse.Result.Count > 0)
            {
                // Only the first tag group returned is applied to the organization.
                var tagResponse = await tagManagerr.SaveGroupWiseTagAsync(request, tagGroupResponse.Result[0].TagGroupId, Convert.ToInt64(orgId.ToString()));
                if (tagResponse.Status == ResponseStatus.Failure)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", tagResponse.Message);
            }
            // The id-like fields are set to the string "0", while contactid and cityid carry the
            // parsed long values.
            IDictionary<string, object> entity = new ExpandoObject();
            entity.Add("cityid_addresscity", "0");
            entity.Add("gstindetailid_gstinno", "0");
            entity.Add("contactid", orgId);
            entity.Add("addressnameid", "0");
            entity.Add("assignedportalid", "0");
            entity.Add("routeindex", "0");
            entity.Add("routeid", "0");
            entity.Add("defaulttransporterid", "0");
            entity.Add("contactaddressid", "0");
            entity.Add("addressdetailid", "0");
            entity.Add("sprl_contactaddressid", "0");
            // The address is named after the looked-up city, and its two address lines get fixed
            // text.
            entity.Add("addressname", cityInfo.Result.CityName);
            entity.Add("addressline1", "Default 1");
            entity.Add("addressline2", "Default 2");
            entity.Add("cityid", cityId);
            entity.Add("landmark", "");
            entity.Add("gstindetailid", "0");
            entity.Add("zipcode", "");
            entity.Add("iscashcustomer", "false");
            entity.Add("addrlatd", "");
            entity.Add("addrlgtd", "");

            // Saves against the FormId of the loaded Create Address form, and a failure message is
            // passed straight back.
            var response = await formManager.SaveDynamicFormAsync(request, formResponse.Result.FormId, entity as ExpandoObject, null, 0L, true);
            if (response.Status == ResponseStatus.Failure)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", response.Message);
            // The organization id becomes PkValue, and the caller's expando is returned as Obj
            // without changes.
            defaultPKValue = orgId;
            FormActionResponse formActionResponse = new FormActionResponse();
            formActionResponse.Obj = obj;
            formActionResponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Forwards every field of the provider object to the private overload.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps
        {
            get
            {
                // A new single-item list holding only the Customers key is built on each read.
                return new List<Unibase.Platform.Keys.UniqueKey>() { Actions.Customers };
            }
        }
    }
}
