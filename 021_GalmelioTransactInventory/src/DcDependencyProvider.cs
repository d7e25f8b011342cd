using Galmelio.Transact.Inventory.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Inventory
{
    /// <summary>
    /// Registers IDcManager alone while InventoryDependencyProvider (which also registers
    /// ItemManager) is out of the build; drop this file when that provider comes in.
    /// </summary>
    class DcDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IDcManager, DcManager>();
        }
    }
}
