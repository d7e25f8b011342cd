/*
 * Maps the contact, organization, organization-contact, address, city and contact-product manager
 * interfaces to their implementations when the Unibase dependency container is built, so consumers
 * resolve these managers through their interfaces.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Unibase.Dependency;

namespace Galmelio.CRM.Contacts
{
    class ContactsDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IContactManager, ContactManager>();
            container.RegisterType<IOrganizationManager, OrganizationManager>();
            container.RegisterType<IOrgContactManager, OrgContactManager>();
            // The full namespace makes this registration use the address manager from
            // Places.Managers.
            container.RegisterType<IAddressManager, Galmelio.CRM.Places.Managers.AddressManager>();
            container.RegisterType<ICityManager, CityManager>();
            container.RegisterType<IContactProductManager, ContactProductManager>();
        }
    }
}
