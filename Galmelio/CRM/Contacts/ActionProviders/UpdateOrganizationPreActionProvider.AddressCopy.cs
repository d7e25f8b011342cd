/*
 * Fills the address and geolocation fields of the incoming model from an organization before the
 * action proceeds, changing the model in place. When the model carries an organization id, it
 * looks up that account and the first contact sharing the id. The contact's embedded organization
 * data wins when such a contact exists; otherwise the account record is used. The returned object
 * only ever holds an empty Common member.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using System.Threading;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Storage;
using Unibase.Platform.Core.Security;
using Galmelio.CRM.Accounts;
using Galmelio.CRM.Common;
using Unibase.Core;
using Galmelio.CRM.Contacts;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public partial class UpdateOrganizationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Results reach the caller through the mutated recordActionEx.Model, not through the
        /// returned object.
        /// </summary>
        public async Task<dynamic> Execute(ActorApplication actorApplication, RecordActionEx recordActionEx, CancellationToken cancellationToken)
        {
            dynamic result = new ExpandoObject();
            result.Common = new ExpandoObject();
            // Without an organization id, no lookups happen and the model is returned untouched.
            if (recordActionEx.Model.OrgId != null)
            {
                var client = new AccountPlugInClient(recordActionEx);

                // FirstOrDefault yields null when no account matches, which sends control past the
                // account branch.
                var orgModel = (await client.GetByAsync(new AccountsFilter() { Id = recordActionEx.Model.OrgId })).FirstOrDefault();
                var clientss = new ContactPlugInClient(recordActionEx);

                // Only the first contact returned by the search is used, so its order decides
                // which organization data is copied.
                var record = (await clientss.SearchByAsync(new ContactsFilter() { OrgId = recordActionEx.Model.OrgId }  )).FirstOrDefault();
                if (record == null && orgModel != null)
                {
                    // Reached only when no contact shares the organization, so the account record
                    // fetched above is the source; an id that names no account leaves the fields as they are.
                    recordActionEx.Model.Latitude = orgModel.Latitude;
                    recordActionEx.Model.Longitude = orgModel.Longitude;
                    recordActionEx.Model.HouseNo = orgModel.HouseNo;
                    recordActionEx.Model.Country = orgModel.Country;
                    recordActionEx.Model.Address = orgModel.Address;
                    recordActionEx.Model.City = orgModel.City;
                    recordActionEx.Model.Area = orgModel.Area;
                    recordActionEx.Model.AreaCode = orgModel.AreaCode;
                    recordActionEx.Model.State = orgModel.State;
                }
                else if (record != null) {

                    // The account fetched above is ignored here; the fields come from the
                    // organization data carried on the contact.
                    recordActionEx.Model.Latitude = record.OrgData.Latitude;
                    recordActionEx.Model.Longitude = record.OrgData.Longitude;
                    recordActionEx.Model.HouseNo = record.OrgData.HouseNo;
                    recordActionEx.Model.Country = record.OrgData.Country;
                    recordActionEx.Model.Address = record.OrgData.Address;
                    recordActionEx.Model.City = record.OrgData.City;
                    recordActionEx.Model.Area = record.OrgData.Area;
                    recordActionEx.Model.AreaCode = record.OrgData.AreaCode;
                    recordActionEx.Model.State = record.OrgData.State;
                }

            }
            // The empty Common object is returned whether or not any fields were copied.
            return result;
        }
    }
}
