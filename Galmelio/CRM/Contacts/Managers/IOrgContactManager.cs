/*
 * Declares asynchronous lookups for organization contacts: by id, by contact and organization
 * name, all of them, those of one organization, and the default one for an organization.
 */
using Unibase.Platform.Managers;
using Galmelio.CRM.Contacts.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;


namespace Galmelio.CRM.Contacts.Managers
{
    public interface IOrgContactManager : IManager
    {
        Task<SelectResponse<OrgContact>> GetOrgContactAsync(SelectRequest srequest, long OrgContactId);

        Task<SelectResponse<OrgContact>> GetOrgContactbycontactnameAsync(SelectRequest srequest, string OrgContactName, string OrganizationName);

        /// <summary>
        /// Overload with no id, which returns the whole list.
        /// </summary>
        Task<SelectResponse<List<OrgContact>>> GetOrgContactAsync(SelectRequest srequest);

        Task<SelectResponse<List<OrgContact>>> GetOrgContactsAsync(SelectRequest srequest, long OrgId);

        Task<SelectResponse<OrgContact>> GetDefaultOrgContactAsync(SelectRequest srequest, long OrgId);
    }
}
