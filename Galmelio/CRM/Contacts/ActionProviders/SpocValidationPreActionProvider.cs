/*
 * Rejects saving an organization contact whose name matches another contact of the same
 * organization. ExecuteAsync loads the submitted contact by id to find its organization, then
 * scans all of that organization's contacts. It compares names after trimming and lowercasing, and
 * skips the entry whose id equals the submitted id. On success the form data is returned
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class SpocValidationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region [IActionProvider Members]

        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "Spoc Validations";
        public string Description => "Spoc Validations";

        public UniqueKey UniqueId => Actions.SpocValidations;

        public int ActionType => 1;

        #endregion
        /// <summary>
        /// Both success and failure come from this single method; no data is written here.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            object IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = (IDictionary<string, object>)obj;

            SelectRequest srequest = SelectRequest.FromRequest(request);

            // Both "contactname" and "contactid" must be present in the request object, and
            // contactid must parse as a long.
            string contactname = dictObj["contactname"].ToString();
            long Contactid = Convert.ToInt64(dictObj["contactid"].ToString());
            string organizationname = "";
            IOrgContactManager orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
            // If no contact exists with this id, no organization is found and the duplicate scan
            // is skipped, so the save succeeds.
            var organizationdata = await orgContactManager.GetOrgContactAsync(srequest, Contactid);
            if (orgContactManager != null && organizationdata.Result != null)
            {
                organizationname = organizationdata.Result.OrganizationName;
                // Lists every contact of the looked-up organization, which the loop filters again
                // by organization name.
                var orgContactData = await orgContactManager.GetOrgContactsAsync(srequest, organizationdata.Result.OrganizationId);
                if (orgContactData.Result!=null)
                {
                    foreach (var orginfo in orgContactData.Result)
                    {
                        // Names such as " Ana " and "ana" count as equal. Blank stored names never
                        // match, and the record whose OrgContactId equals the submitted contactid
                        // is excluded, so re-saving a contact under its own name passes.
                        if ((organizationname == orginfo.OrganizationName) && (!String.IsNullOrWhiteSpace(orginfo.ContactName)) && (orginfo.ContactName.Trim().ToLower() == contactname.Trim().ToLower()) 
                            && (orginfo.OrgContactId != Contactid))
                        {
                            // The error uses code "404" and names the stored contact and its
                            // organization.
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("404", orginfo.ContactName + " Already Exists for Organization : " + orginfo.OrganizationName);
                        }
                    }
                }    
            }

            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = (ExpandoObject)dictObj;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);        }

        /// <summary>
        /// Restricts where this provider applies to the Actions.SpocValidations key, the same key
        /// used for UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.SpocValidations }; 

     
    }
}
