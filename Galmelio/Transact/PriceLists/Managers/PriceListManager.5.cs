using Unibase.Platform.Managers;

namespace Galmelio.Transact.PriceLists.Managers
{
    internal partial class PriceListManager : BaseManager, IPriceListManager
    {
    }
}
