/*
 * Registers GSTManager as the implementation of IGSTManager whenever the container is built.
 */
using Galmelio.Integrations.GST.Managers;
using Unibase.Dependency;

namespace Galmelio.Integration.GST
{
    internal class GSTDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IGSTManager, GSTManager>();
        }
    }
}
