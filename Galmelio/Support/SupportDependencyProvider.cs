/*
 * Registers SupportManager in the container as the type that resolves ISupportManager.
 */
using Galmelio.Support.Managers;
using Unibase.Dependency;

namespace Galmelio.Support
{
    class SupportDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<ISupportManager, SupportManager>();
        }
    }
}
