/*
 * Reads org contact records through the base manager's single-row and list queries. Most lookups
 * narrow a query by adding an equality condition to the filter already on the select request and
 * storing it back on that request. The attributes publish two of the lookups as select methods.
 * GetDefaultOrgContactAsync combines three sources: it loads the organization to find its default
 * contact id, and takes phone and email from the contact manager's lookup by that id. It then
 * places them on the org contact row with the same id.
 */
using Galmelio.CRM.Contacts.Entities;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Platform.Data;
using System;
using System.Collections.Concurrent;


namespace Galmelio.CRM.Contacts.Managers
{
    /// <summary>
    /// Orgcontact Manager
    /// </summary>
   internal  class OrgContactManager : BaseManager, IOrgContactManager
    {
        #region Methods

        [SelectMethod(ModuleName = "orgcontacts", PackageName = "galmelio", AppName = "crm", MethodName = "getorgcontact", Description = "getorgcontact", UniqueName = "galmelio_crm_orgcontacts_getorgcontact", ApiName = "getorgcontact", ParamName1 = "orgcontactid")]
        public async Task<SelectResponse<OrgContact>> GetOrgContactAsync(SelectRequest srequest, long OrgContactId)
        {
            // Adds the id condition with AND, so any filter the caller already set still applies,
            // and the combined filter stays on srequest.
            var exp = srequest.Filter();
            exp = exp & Exp.Eq(OrgContact.Property.OrgContactId.ToString(), OrgContactId);
            srequest.Filter(exp);
            SelectResponse<OrgContact> info = await GetSingleAsync<OrgContact>(srequest);
            return info;
        }

        [SelectMethod(ModuleName = "orgcontacts", PackageName = "galmelio", AppName = "crm", MethodName = "getorgcontactbyorgcontactname", Description = "getorgcontactbyorgcontactname", UniqueName = "galmelio_crm_orgcontacts_getorgcontactbyorgcontactname", ApiName = "getorgcontactbycontactname", ParamName1 = "orgcontactname", ParamName2 = "organizationame")]
        public async Task<SelectResponse<OrgContact>> GetOrgContactbycontactnameAsync(SelectRequest srequest, string OrgContactName, string OrganizationName)
        {
            // Clears the incoming filter first, so unlike the other lookups the caller's
            // conditions are dropped.
            srequest.Filter(null);
            var exp = srequest.Filter();
            // With a contact name, both names must match. With an empty or null contact name,
            // OrganizationName is matched against ContactName, so ("", "B") finds rows whose
            // ContactName is "B".
            if (!string.IsNullOrEmpty(OrgContactName))
            {
                exp = exp & Exp.Eq(OrgContact.Property.ContactName.ToString(), OrgContactName);
                exp = exp & Exp.Eq(OrgContact.Property.OrganizationName.ToString(), OrganizationName);
            }
            else
            {
                exp = exp & Exp.Eq(OrgContact.Property.ContactName.ToString(), OrganizationName);
            }
            srequest.Filter(exp);
            SelectResponse<OrgContact> info = await GetSingleAsync<OrgContact>(srequest);
            return info;
        }
        #endregion

        
     /// <summary>
     /// Adds no condition of its own and lists whatever the request's current filter selects.
     /// </summary>
     public async Task<SelectResponse<List<OrgContact>>> GetOrgContactAsync(SelectRequest srequest)
        {
            var info = await GetListAsync<OrgContact>(srequest);

            return info;
        }

        public async Task<SelectResponse<List<OrgContact>>> GetOrgContactsAsync(SelectRequest srequest, long OrgId)
        {
            var exp = srequest.Filter();
            // Returns every org contact whose OrgId equals the given id, combined with the
            // caller's filter.
            exp = exp & Exp.Eq(OrgContact.Property.OrgId.ToString(), OrgId);
            srequest.Filter(exp);
            SelectResponse<List<OrgContact>> info = await GetListAsync<OrgContact>(srequest);

            return info;
        }

        public async Task<SelectResponse<OrgContact>> GetDefaultOrgContactAsync(SelectRequest srequest, long OrgId)
        {
            IOrganizationManager orgManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();
            IContactManager contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
           
            var orgInfo = await orgManager.GetOrganizationByIdAsync(srequest, OrgId);
            Galmelio.CRM.Contacts.Infos.OrgContact spocdetails = new Galmelio.CRM.Contacts.Infos.OrgContact();
            // Start empty, so when the contact lookup finds nothing the returned row gets empty
            // phone and email instead of its stored values.
            string phonenumber="";
            string email="";
            // If the organization is not found, the response carries a new empty OrgContact rather
            // than null.
            if (orgInfo.Result != null)
            {
                long defaultspocid= orgInfo.Result.DefaultOrgContactId;

                // The default org contact id is passed to the contact manager's user-id lookup and
                // is also used below as OrgContactId.
                var contactInfo = await contactManager.GetContactByUseridAsync(srequest, defaultspocid);

                if(contactInfo.Result!=null)
                {
                     phonenumber = contactInfo.Result.PhoneNumber;
                     email = contactInfo.Result.EmailAddress;
                }

                // Added after the organization and contact lookups have already run with this
                // request, so those lookups don't see this condition. The condition then remains
                // on srequest.
                var exp = srequest.Filter();
                exp = exp & Exp.Eq(OrgContact.Property.OrgContactId.ToString(), defaultspocid);
                srequest.Filter(exp);

                var spocInfo = await GetSingleAsync<Galmelio.CRM.Contacts.Infos.OrgContact>(srequest);
                if(spocInfo.Result!=null)
                {
                    spocInfo.Result.PhoneNumber = phonenumber;
                    spocInfo.Result.EmailAddress = email;
                }
                // Becomes null when no org contact row matches, even though the organization
                // exists.
                spocdetails = spocInfo.Result;
            }

            // A new response object, so only Result is carried over and not the status or message
            // of the inner query.
            SelectResponse<OrgContact> result = new SelectResponse<OrgContact>
            {
                Result = spocdetails,
            };

            return result;
        }
    }
}
