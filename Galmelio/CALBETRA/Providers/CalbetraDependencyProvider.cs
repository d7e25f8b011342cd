using CALBETRA.Managers;
using Unibase.Dependency;

namespace Galmelio.CALBETRA.Providers
{
    /// <summary>
    /// Registers the CALBETRA managers so the startup provider can resolve them.
    /// </summary>
    class CalbetraDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IContactManager, ContactManager>();
        }
    }
}
