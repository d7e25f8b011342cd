/*
 * Registers EstimateManager as the implementation of IEstimateManager in the Unibase container
 * passed to BuildContainer, the provider's only registration.
 */
using Unibase.Dependency;

namespace Galmelio.Transact.Estimates
{
    class EstimatesDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            // EstimateManager
            container.RegisterType<Galmelio.Transact.Estimates.Managers.IEstimateManager, Managers.EstimateManager>();
        }
    }
}
