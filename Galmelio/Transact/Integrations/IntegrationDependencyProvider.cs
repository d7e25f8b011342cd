/*
 * Maps integration manager interfaces to their concrete classes in the Unibase container,
 * including IEwayBillManager, which the e-way bill template provider resolves through
 * DependencyConfig.
 */
using Galmelio.Transact.Integrations.EwayBill.Managers;
using Galmelio.Transact.Integrations.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Integrations
{
    class IntegrationDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            // The template provider's async methods rely on this mapping to obtain an
            // EwayBillManager.
            container.RegisterType<IEwayBillManager, EwayBillManager>();
            container.RegisterType<IVoucherManager, VoucherManager>();
            container.RegisterType<ILedgerManager, LedgerManager>();
            container.RegisterType<IItemManager, ItemManager>();
            container.RegisterType<IEInvoiceManager,EInvoiceManager >();
        }
    }
}
