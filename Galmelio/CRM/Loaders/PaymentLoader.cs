using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Payments.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Loaders
{
    /// <summary>
    /// The payment, ledger and voucher managers for a request, as the container registers them.
    /// </summary>
    public static class PaymentLoader
    {
        public static IPaymentManager PaymentManager(BaseRequest request) => DependencyConfig.Resolve<IPaymentManager>();

        public static ILedgerManager LedgerManager(BaseRequest request) => DependencyConfig.Resolve<ILedgerManager>();

        public static IVoucherManager VoucherManager(BaseRequest request) => DependencyConfig.Resolve<IVoucherManager>();
    }
}
