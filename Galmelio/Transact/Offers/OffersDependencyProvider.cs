/*
 * Wires the offers code into the Unibase container so that requests for IOfferManager resolve to
 * OfferManager.
 */
using Galmelio.Transact.Offers.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Offers
{
    internal class OffersDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IOfferManager, OfferManager>();
        }
    }
}
