/*
 * Registers PaymentManager with the dependency container so that resolving IPaymentManager, as the
 * pre-action provider does, yields it.
 */
using Galmelio.Transact.Payments.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Payments
{
    class PaymentsDependecyProvider : IDependencyProvider
  {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IPaymentManager, PaymentManager>(); 
        }
    }
}
