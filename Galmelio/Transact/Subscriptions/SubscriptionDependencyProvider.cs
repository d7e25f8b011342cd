/*
 * Maps the three subscription manager interfaces to their concrete classes when the container is
 * built, so resolving any of those interfaces yields that class.
 */
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Unibase.Dependency;

namespace Galmelio.Transact.Subscriptions
{
    class SubscriptionDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<ISubscriptionManager, Managers.SubscriptionManager>();
            container.RegisterType<ISubscriptionsUserManager, Managers.SubscriptionsUserManager>();
            container.RegisterType<ISubscriptionInvoicesManager, Managers.SubscriptionInvoicesManager>();

        }
    }
}
