/*
 * Registers the Tally voucher, ledger and item manager implementations against their interfaces so
 * the container can resolve them.
 */
using Galmelio.Integrations.Tally.Managers;
using Unibase.Dependency;

namespace Galmelio.Integrations.Tally
{
    class TallyDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IVoucherManager, VoucherManager>();
            container.RegisterType<ILedgerManager, LedgerManager>();
            container.RegisterType<IItemManager, ItemManager>();
        }
    }
}
