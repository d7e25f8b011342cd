/*
 * Maps IVisitorManager to VisitorManager so container lookups, such as the template provider's,
 * get a concrete manager.
 */
using Unibase.Dependency;
using Galmelio.CRM.Visitors.Managers;

namespace Galmelio.CRM.Visitors
{
    class VisitorsDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IVisitorManager, VisitorManager>();
        }
    }
}
