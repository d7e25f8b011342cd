/*
 * Registers PriceListManager as the type the container supplies when code asks it for an
 * IPriceListManager.
 */
using Unibase.Dependency;
using Galmelio.Transact.PriceLists.Managers;
namespace Galmelio.Transact.PriceLists
{
    /// <summary>
    /// Dependency register for type mapping
    /// </summary>
    class PriceListsDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IPriceListManager, PriceListManager>();
        }
    }
}
