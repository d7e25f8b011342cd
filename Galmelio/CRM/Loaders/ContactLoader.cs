using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Loaders
{
    /// <summary>
    /// The contact and contact-person managers for a request, as the container registers them.
    /// </summary>
    public static class ContactLoader
    {
        public static IContactManager ContactManager(BaseRequest request) => DependencyConfig.Resolve<IContactManager>();

        public static IOrgContactManager OrgContactManager(BaseRequest request) => DependencyConfig.Resolve<IOrgContactManager>();
    }
}
