using SPRL.Managers;
using Unibase.Dependency;

namespace SPRL
{
    /// <summary>Registers the SPRL managers the loyalty points scan resolves.</summary>
    internal class SprlDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IContactManager, ContactManager>();
        }
    }
}
