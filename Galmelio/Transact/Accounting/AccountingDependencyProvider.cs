/*
 * Registers the accounting managers with the dependency container. Each ledger, payment-term and
 * voucher interface is mapped to its concrete manager class, so callers resolve them by interface.
 */
using Galmelio.Transact.Accounting.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Accounting
{
    internal class AccountingDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<ILedgerManager, LedgerManager>();
            container.RegisterType<IPaymentTermManager, PaymentTermManager>();
            container.RegisterType<IVoucherManager, VoucherManager>();
        }
    }
}
