using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Payments.Managers
{
  internal partial class PaymentManager : BaseManager, IPaymentManager, IManager
  {
  }
}
