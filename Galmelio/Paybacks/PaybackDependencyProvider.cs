/*
 * Tells the container to map ISchemeManager to SchemeManager.
 */
using Galmelio.Paybacks.Managers;
using Unibase.Dependency;

namespace Galmelio.Paybacks;
internal class PaybackDependencyProvider : IDependencyProvider
{
    public void BuildContainer(IUnibaseContainer container)
    {
        container.RegisterType<ISchemeManager, SchemeManager>();
    }
}
