/*
 * Maps the lead manager interface to its implementation when the Unibase dependency container is
 * built.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Leads.Managers;
using Unibase.Dependency;

namespace Galmelio.CRM.Leads
{
    class LeadDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<ILeadManager, LeadManager>();
        }
    }
}
