/*
 * Maps the IWalletManager interface to the WalletManager class in the container passed to
 * BuildContainer.
 */
using Unibase.Dependency;

namespace Galmelio.Transact.Wallets
{
    class WalletsDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<Managers.IWalletManager, Managers.WalletManager>();
        }
    }
}
