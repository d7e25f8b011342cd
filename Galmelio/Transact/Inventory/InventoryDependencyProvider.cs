/*
 * Registers the inventory managers with the dependency container, so requests for IDcManager and
 * IItemManager resolve to their concrete classes.
 */
using Galmelio.Transact.Inventory.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Inventory
{
   
        class InventoryDependencyProvider : IDependencyProvider
        {
            public void BuildContainer(IUnibaseContainer container)
            {
                container.RegisterType<IDcManager, DcManager>();
                container.RegisterType<IItemManager, ItemManager>();
            }
         }
    
}
